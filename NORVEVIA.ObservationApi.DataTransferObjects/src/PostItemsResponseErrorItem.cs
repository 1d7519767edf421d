/*
 * Reports an error for one posted item, found by ItemId, with a numeric code and an optional
 * message.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
	public class PostItemsResponseErrorItem
	{
		public string ItemId { get; set; }

		public int ErrorCode { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Message { get; set; }
	}
}
