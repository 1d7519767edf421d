/*
 * Bounds an integer property with an optional minimum and maximum; a null bound is left out of the
 * JSON.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class IntegerConstraints : PropertyConstraints
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MinValue { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxValue { get; set; }
    }
}
