/*
 * Pairs a TempId with a RealId for one property value in a post response; a null ETag is left out
 * of the JSON.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostPropertyValuesResponseIdMappingItem
    {
        [Required]
        public string TempId { get; set; }

        [Required]
        public string RealId { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
