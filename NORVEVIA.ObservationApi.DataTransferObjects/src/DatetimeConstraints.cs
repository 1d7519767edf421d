/*
 * Limits a date-time property to a precision, which must be present for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class DatetimeConstraints : PropertyConstraints
    {
        [Required]
        public DatetimePrecision Precision { get; set; }
    }
}
