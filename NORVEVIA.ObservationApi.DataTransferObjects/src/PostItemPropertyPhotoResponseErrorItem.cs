/*
 * Reports one error from a photo upload as a required numeric code and an optional message that is
 * left out of the JSON when null.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemPropertyPhotoResponseErrorItem
    {
        [Required]
        public int ErrorCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }
}
