/*
 * Abstract base for observation values, tied back to its PropertyValue by PropertyValueId; the
 * back reference itself is not serialized.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public abstract class Value
    {
        [Required]
        public string PropertyValueId { get; set; }

        [JsonIgnore]
        public virtual PropertyValue PropertyValue { get; set; }
    }
}
