/*
 * Carries a date and time observation value as a Value subtype.
 */
using System;

namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public class DatetimeValue : Value
    {
        public DateTime Datetime { get; set; }
    }
}
