/*
 * Wraps one decimal as a Value, with equality and hashing by numeric value and culture-independent
 * display text.
 */
using System.Globalization;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class DecimalValue : Value, IDbTable
    {
        public decimal Decimal { set; get; }

        public override string ToString()
        {
            return string.Format("DecimalValue: '{0}'", Decimal);
        }

        private bool Equals(DecimalValue other)
        {
            // Decimal equality is numeric, so 1.0 and 1.00 are equal despite their different
            // scale, and their hash codes agree.
            return Decimal.Equals(other.Decimal);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            if (obj.GetType() != GetType()) return false;

            return Equals((DecimalValue) obj);
        }

        public override int GetHashCode()
        {
            return Decimal.GetHashCode();
        }

        public override Value Clone()
        {
            return new DecimalValue
            {
                PropertyValueId = PropertyValueId,
                Decimal = Decimal
            };
        }

        public override string ToValueString()
        {
            // Invariant culture always uses a period separator, so 2.5 gives "2.5" and never
            // "2,5"; scale is kept, so 1.50 gives "1.50".
            return System.Convert.ToString(Decimal, CultureInfo.InvariantCulture);
        }
    }
}
