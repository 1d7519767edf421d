/*
 * Carries one item of a batch items post: its id and display text, an optional description and
 * barcode, a parent id and an ETag.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PostItemsRequestItem
    {
        [Required]
        public string ItemId { get; set; }
        
        [Required]
        public string DisplayValue { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Barcode { get; set; }

        /// <summary>
        /// Unlike Item.ParentItemId, this is Required, so validation rejects a null parent id here.
        /// </summary>
        [Required]
        public string ParentItemId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
