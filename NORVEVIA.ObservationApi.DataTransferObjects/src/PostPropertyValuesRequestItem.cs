/*
 * Carries one observed property value in a batch post. It is tied to an item, a property, an
 * observation round and a user, and has an observation time.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostPropertyValuesRequestItem
    {
        [Required]
        public string PropertyValueId { get; set; }

        [Required]
        public string ItemId { get; set; }

        [Required]
        public string PropertyId { get; set; }

        [Required]
        public string ObservationRoundId { get; set; }

        [Required]
        public string UserId { get; set; }

        [Required]
        public DateTime ObservationDateTime { get; set; }
        
        /// <summary>
        /// TypeNameHandling.Objects writes and reads a $type field, so the abstract Value is
        /// deserialized as its concrete subtype, such as IntegerValue. Unlike PropertyValue.Value,
        /// it is not marked Required.
        /// </summary>
        [JsonProperty(TypeNameHandling=TypeNameHandling.Objects)]
        public Value Value { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
