/*
 * Wraps one int as a Value, comparing, hashing and displaying it by that int alone.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class IntegerValue : Value, IDbTable
    {
        public int Integer { set; get; }

        public override string ToString()
        {
            return string.Format("IntegerValue: '{0}'", Integer);
        }

        private bool Equals(IntegerValue other)
        {
            return Integer == other.Integer;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            // Runtime types must match exactly, so an instance of a derived type is never equal to
            // this one.
            if (obj.GetType() != GetType()) return false;

            return Equals((IntegerValue) obj);
        }

        public override int GetHashCode()
        {
            // The int itself serves as the hash, so equal values always hash equally.
            return Integer;
        }

        public override Value Clone()
        {
            return new IntegerValue
            {
                PropertyValueId = PropertyValueId,
                Integer = Integer
            };
        }

        public override string ToValueString()
        {
            // Unlike DecimalValue, this formats with the current culture instead of the invariant
            // one.
            return System.Convert.ToString(Integer);
        }
    }
}
