/*
 * Limits a string property by an optional maximum length and a regular expression; a null limit is
 * left out of the JSON.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class StringConstraints : PropertyConstraints
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RegEx { get; set; }
    }
}
