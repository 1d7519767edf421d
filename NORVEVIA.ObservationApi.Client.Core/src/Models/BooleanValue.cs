/*
 * Wraps one bool as a Value, with equality and hashing based only on that bool, a Clone that
 * copies it, and a Yes/No display string.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class BooleanValue : Value, IDbTable
    {
        public bool Boolean { set; get; }

        public override string ToString()
        {
            return string.Format("BooleanValue: '{0}'", Boolean);
        }

        private bool Equals(BooleanValue other)
        {
            return Boolean.Equals(other.Boolean);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            // Runtime types must match exactly, so an instance of a derived type never equals this
            // one, even with the same Boolean.
            if (obj.GetType() != GetType()) return false;

            return Equals((BooleanValue) obj);
        }

        public override int GetHashCode()
        {
            return Boolean.GetHashCode();
        }

        public override Value Clone()
        {
            // The copy carries PropertyValueId too, although equality ignores it.
            return new BooleanValue {PropertyValueId = PropertyValueId, Boolean = Boolean};
        }

        public override string ToValueString()
        {
            return Boolean ? "Yes" : "No";
        }
    }
}
