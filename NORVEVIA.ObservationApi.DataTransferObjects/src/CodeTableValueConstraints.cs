/*
 * Limits a property to entries of the code table whose id is CodeTableId.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class CodeTableValueConstraints : PropertyConstraints
    {
        [Required]
        public string CodeTableId { get; set; }
    }
}
