/*
 * Wraps one string as a Value, compared ordinally and case-sensitively, with the raw string,
 * possibly null, as its display text.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class StringValue : Value, IDbTable
    {
        public string String { set; get; }

        public override string ToString()
        {
            return string.Format("StringValue: '{0}'", String);
        }

        private bool Equals(StringValue other)
        {
            // Static string.Equals treats two nulls as equal and avoids dereferencing a null
            // String.
            return string.Equals(String, other.String);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            if (obj.GetType() != GetType()) return false;

            return Equals((StringValue) obj);
        }

        public override int GetHashCode()
        {
            // Null hashes to 0, matching the rule that two null strings are equal.
            return String?.GetHashCode() ?? 0;
        }

        public override Value Clone()
        {
            return new StringValue {PropertyValueId = PropertyValueId, String = String};
        }

        public override string ToValueString()
        {
            return String;
        }
    }
}
