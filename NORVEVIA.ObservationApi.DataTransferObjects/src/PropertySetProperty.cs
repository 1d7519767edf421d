/*
 * Places one property in a property set at a Sequence position, with flags for read-only and for
 * whether photos are available. The constructor sets both flags to their declared default
 * constants, which match the DefaultValue attributes. So a flag that is missing from the JSON
 * deserializes to its default.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PropertySetProperty
    {
        public PropertySetProperty()
        {
            IsReadOnly = IsReadOnlyDefaultValue;
            PhotosAvailable = PhotosAvailableDefaultValue;
        }

        [Required]
        public string PropertySetId { get; set; }
        
        /// <summary>
        /// Navigation properties are ignored in JSON, so only PropertySetId and PropertyId link the
        /// row when serialized.
        /// </summary>
        [JsonIgnore]
        public virtual PropertySet PropertySet { get; set; }

        [Required]
        public string PropertyId { get; set; }

        [JsonIgnore]
        public Property Property { get; set; }

        [Required]
        public int Sequence { get; set; }

        public const bool IsReadOnlyDefaultValue = false;
        [DefaultValue(IsReadOnlyDefaultValue)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling=DefaultValueHandling.Ignore)]
        public bool IsReadOnly { get; set; }

        public const bool PhotosAvailableDefaultValue = true;
        /// <summary>
        /// With a default of true, only false is written: PhotosAvailable=false appears in the
        /// JSON, while true is left out.
        /// </summary>
        [DefaultValue(PhotosAvailableDefaultValue)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling=DefaultValueHandling.Ignore)]
        public bool PhotosAvailable { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
