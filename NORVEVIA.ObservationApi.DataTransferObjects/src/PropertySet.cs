/*
 * Groups properties into a set through PropertySetProperty links, each with a Sequence. The sheets
 * that use the set are kept out of the JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PropertySet
    {
        [Required]
        public string PropertySetId { get; set; }

        /// <summary>
        /// Required rejects null but accepts an empty collection.
        /// </summary>
        [Required]
        public Collection<PropertySetProperty> PropertySetProperties { get; set; }

        [JsonIgnore]
        public virtual ICollection<Sheet> Sheets { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
