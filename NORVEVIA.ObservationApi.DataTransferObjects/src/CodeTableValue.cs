/*
 * Describes one entry of a code table, linked to the table by CodeTableId, with a Sequence number
 * and the text shown for it.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class CodeTableValue
    {
        [Required]
        public string CodeTableValueId { get; set; }

        [Required]
        public string CodeTableId { get; set; }

        [Required]
        public int Sequence { get; set; }

        [Required]
        public string DisplayValue { get; set; }

		/// <summary>
		/// Left out of the JSON when null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
