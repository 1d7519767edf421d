/*
 * Groups extra key and value entries with an ETag; either field is left out of the JSON when null.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class ExtraInfo
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfoValue[] Values { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }        
    }
}
