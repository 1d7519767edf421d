/*
 * Decimal constraint for a property, with optional bounds and scale, whose ToString renders the
 * range as text in invariant culture.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class DecimalConstraints : PropertyConstraints, IDbTable {
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public int? Scale { get; set; }

        public override string ToString() {
            if (MinValue != null || MaxValue != null) {
                // Builds a fixed-point format with Scale zeros after the point, so Scale 2 gives
                // 0.00, while a null or zero Scale leaves "0.", which prints whole numbers.
                string format = "0.";
                for (int i = Scale ?? 0; i > 0; i--) {
                    format += "0";
                }

                // A missing lower bound prints as a star, so Max 5 with Scale 1 gives "* till
                // 5.0".
                if (MinValue == null) {
                    return "* till " + MaxValue.Value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (MaxValue == null) {
                    return (MinValue.Value.ToString(format, System.Globalization.CultureInfo.InvariantCulture)) + " till *";
                }
                return (MinValue.Value.ToString(format, System.Globalization.CultureInfo.InvariantCulture)) +
                    " till " +
                    (MaxValue.Value.ToString(format, System.Globalization.CultureInfo.InvariantCulture));
            } else {
                // With both bounds null the result is an empty string, the same as the base class.
                return String.Empty;
            }
        }
    }
}
