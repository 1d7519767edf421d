/*
 * Pairs a TempId with a RealId for one item in an items post response; a null ETag is left out of
 * the JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemsResponseIdMappingItem
    {
        [Required]
        public string TempId { get; set; }

        [Required]
        public string RealId { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
