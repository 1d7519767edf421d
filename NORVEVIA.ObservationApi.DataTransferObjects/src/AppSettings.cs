/*
 * Wraps an array of named settings; when the array is null, it is left out of the JSON.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;


namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class AppSettings
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public AppSetting[] Values { get; set; }
    }
}
