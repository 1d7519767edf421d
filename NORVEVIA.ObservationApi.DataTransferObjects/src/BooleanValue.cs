/*
 * Carries a true or false observation value as a Value subtype.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class BooleanValue : Value
    {
        [Required]
        public bool Boolean { get; set; }
    }
}
