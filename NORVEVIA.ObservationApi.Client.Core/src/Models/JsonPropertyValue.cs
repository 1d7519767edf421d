using Newtonsoft.Json;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    /// <summary>
    /// Bevat de waarde van een waarneming (<see cref="PropertyValue"/>) en de context (gebruiker en tijdstip)
    /// van de waarneming. Deze klasse wordt gebruikt bij het cachen van synchronisatie acties.
    /// </summary>
    public class JsonPropertyValue {
        public string UserId { get; set; }
        public DateTime ObservationDateTime { get; set; }
        /// <summary>
        /// The Value is stored together with its type name, so that the concrete Value subclass can
        /// be restored when the JSON is read back.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public Value Value { get; set; }
    }
}
