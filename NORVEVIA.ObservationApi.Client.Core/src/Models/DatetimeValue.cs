/*
 * Wraps one DateTime as a Value, comparing and hashing by that DateTime and displaying only its
 * date part.
 */
using System;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class DatetimeValue : Value, IDbTable
    {
        public DateTime Datetime { set; get; }

        public override string ToString()
        {
            return string.Format("DatetimeValue: '{0}'", Datetime);
        }

        private bool Equals(DatetimeValue other)
        {
            // DateTime.Equals compares ticks only, so values at the same tick count but with a
            // different Kind still count as equal.
            return Datetime.Equals(other.Datetime);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            if (obj.GetType() != GetType()) return false;

            return Equals((DatetimeValue) obj);
        }

        public override int GetHashCode()
        {
            return Datetime.GetHashCode();
        }

        public override Value Clone()
        {
            return new DatetimeValue
            {
                PropertyValueId = PropertyValueId,
                Datetime = Datetime
            };
        }

        public override string ToValueString()
        {
            // The time of day is dropped and the current culture's short date pattern is used, so
            // the text differs by locale.
            return Datetime.ToShortDateString();
        }
    }
}
