/*
 * Links a photo, by PhotoId, to one property of one item, optionally within an observation round.
 * The ETag is left out of the JSON when null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class ItemPropertyPhoto
    {
        [Required]
        public string ItemId { get; set; }

        /// <summary>
        /// JsonIgnore keeps this back reference out of the JSON, so only ItemId links the photo to
        /// its item.
        /// </summary>
        [JsonIgnore]
        public virtual Item Item { get; set; }

        [Required]
        public string PropertyId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ObservationRoundId { get; set; }
     
        [Required]
        public string PhotoId { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
