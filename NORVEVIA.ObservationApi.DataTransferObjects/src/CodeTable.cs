/*
 * Describes a named code table and its list of entries. Each entry points back to the table
 * through its own CodeTableId. A null ETag is left out of the JSON.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class CodeTable
    {
        [Required]
        public string CodeTableId { get; set; }

        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Required rejects a null collection but accepts an empty one.
        /// </summary>
        [Required]
        public Collection<CodeTableValue> Values { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ETag { get; set; }
    }
}
