/*
 * Integer range constraint for a property, whose ToString prints the bounds and shows a star for a
 * missing side.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public class IntegerConstraints : PropertyConstraints, IDbTable {
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }

        public override string ToString() {
            if (MinValue != null || MaxValue != null) {
                if (MinValue == null) {
                    return "* till " + MaxValue;
                }
                if (MaxValue == null) {
                    // This branch ends with a space, so Min 3 gives "3 till * ".
                    return MinValue + " till * ";
                }
                return MinValue + " till " + MaxValue;
            } else {
                // Both bounds null gives an empty string.
                return "";
            }
        }
    }
}
