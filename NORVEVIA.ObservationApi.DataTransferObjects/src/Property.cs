/*
 * Defines an observable property with its type, its optional constraints and its links to property
 * sets. The constructor sets the single-value flag from the shared default constant.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class Property
    {
        public Property()
        {
            IsSingleValueProperty = IsSingleValuePropertyDefaultValue;
        }

        [Required]
        public string PropertyId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string PropertyTypeId { get; set; }

        [JsonIgnore]
        public PropertyType PropertyType { get; set; }

        /// <summary>
        /// Serialized with a $type field, so the abstract PropertyConstraints comes back as its
        /// concrete subclass, such as StringConstraints; it is left out of the JSON when null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, TypeNameHandling=TypeNameHandling.Objects)]
        public PropertyConstraints Constraints { get; set; }

        [JsonIgnore]
        public virtual ICollection<PropertySetProperty> PropertySetProperties { get; set; }

        public const bool IsSingleValuePropertyDefaultValue = false;
        /// <summary>
        /// DefaultValueHandling.Ignore drops the flag from the JSON when it equals false. The
        /// constructor sets the same default, so a missing field reads back as false.
        /// </summary>
        [DefaultValue(IsSingleValuePropertyDefaultValue)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsSingleValueProperty { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
