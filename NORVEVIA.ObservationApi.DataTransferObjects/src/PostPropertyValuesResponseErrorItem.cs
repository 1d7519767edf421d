/*
 * Reports an error for one posted property value, found by PropertyValueId, with a numeric code
 * and an optional message.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
	public class PostPropertyValuesResponseErrorItem
	{
		public string PropertyValueId { get; set; }

		public int ErrorCode { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Message { get; set; }
	}
}
