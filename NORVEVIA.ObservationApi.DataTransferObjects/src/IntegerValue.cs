/*
 * Carries a whole-number observation value as a Value subtype.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class IntegerValue : Value
    {
        [Required]
        public int Integer { get; set; }
    }
}
