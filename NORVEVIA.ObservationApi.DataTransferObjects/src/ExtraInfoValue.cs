/*
 * Holds one extra info entry: a required key, a Sequence number, and an optional value that is
 * left out of the JSON when null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class ExtraInfoValue
    {
        [Required]
        public int Sequence { get; set; }

        [Required]
        public string Key { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }
}
