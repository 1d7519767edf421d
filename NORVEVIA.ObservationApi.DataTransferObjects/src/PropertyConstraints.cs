/*
 * Abstract base for the constraint types; each instance is tied to one property by PropertyId.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public abstract class PropertyConstraints
    {
        [Required]
        public string PropertyId { get; set; }
	}
}
