/*
 * Wraps the required array of property values in one property values post.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostPropertyValuesRequest
    {
        [Required]
        public PostPropertyValuesRequestItem[] Values { get; set; }
    }
}
