/*
 * Identifies an observation round that has an optional start and end time. A null time or a null
 * ETag is left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class ObservationRound
    {
        [Required]
        public string ObservationRoundId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartDateTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? EndDateTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
