/*
 * Records one observation: the value a user saw for one property of an item at a given time,
 * optionally within an observation round.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PropertyValue
    {
        [Required]
        public string PropertyValueId { get; set; }

        [Required]
        public string ItemId { get; set; }

        /// <summary>
        /// Not serialized; ItemId alone links the value to its item in the JSON.
        /// </summary>
        [JsonIgnore]
        public virtual Item Item { get; set; }

        [Required]
        public string PropertyId { get; set; }

        [Required]
        public DateTime ObservationDateTime { get; set; }
       
        [Required]
        public string UserId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ObservationRoundId { get; set; }

        /// <summary>
        /// Required, and serialized with a $type field, so the abstract Value round-trips as its
        /// concrete subtype, such as DecimalValue.
        /// </summary>
        [Required]
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public virtual Value Value { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
