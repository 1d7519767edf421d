/*
 * Bounds a decimal property with an optional minimum, maximum and scale. Each is nullable, and a
 * null limit is left out of the JSON.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class DecimalConstraints : PropertyConstraints
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MinValue { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MaxValue { get; set; }

        /// <summary>
        /// Null means no scale is set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Scale { get; set; }
    }
}
