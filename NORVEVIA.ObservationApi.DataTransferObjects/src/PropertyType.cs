/*
 * Names a property type by id; properties point to it through PropertyTypeId, and a null ETag is
 * left out of the JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class PropertyType
    {
		[Required]
        public string PropertyTypeId { get; set; }

        [Required]
        public string Name { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
	}
}
