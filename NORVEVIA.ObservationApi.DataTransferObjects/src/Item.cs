/*
 * Describes an item with its display text, its photos and its observed property values. An item
 * can point to a parent item through ParentItemId and can carry extra info. The optional text
 * fields, the parent id, the extra info and the ETag are left out of the JSON when null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class Item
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
        /// Both collections are marked Required, so a null collection fails validation while an
        /// empty one passes.
        /// </summary>
        [Required]
        public virtual ICollection<ItemPropertyPhoto> PropertyPhotos { get; set; }

        [Required]
        public virtual ICollection<PropertyValue> PropertyValues { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ParentItemId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfo ExtraInfo { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }


}
