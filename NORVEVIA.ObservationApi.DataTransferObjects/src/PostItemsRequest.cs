/*
 * Wraps the required array of items in one items post.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemsRequest
    {
        [Required]
        public PostItemsRequestItem[] Values { get; set; }
    }
}
