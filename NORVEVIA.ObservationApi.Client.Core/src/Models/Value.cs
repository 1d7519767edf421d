/*
 * Abstract base for typed values, which can clone themselves and render themselves as a string,
 * and which carry a PropertyValueId.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public abstract class Value : IClonable<Value> {
        public abstract Value Clone();

        public abstract string ToValueString();

        public string PropertyValueId { get; set; }
    }
}
