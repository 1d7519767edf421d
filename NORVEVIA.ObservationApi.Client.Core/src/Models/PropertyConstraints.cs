/*
 * Abstract base for the constraint records of each type, keyed by PropertyId, whose ToString
 * returns empty by default.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public abstract class PropertyConstraints {
        public string PropertyId { get; set; }

        public override string ToString() {
            return "";
        }
    }
}
