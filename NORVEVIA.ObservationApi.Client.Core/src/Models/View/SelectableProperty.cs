/*
 * Wraps a SheetPropertyView with a Selected flag, where the constructor starts it selected and
 * code outside the class cannot replace the wrapped property.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.View {
    public class SelectableProperty {
        public bool Selected { get; set; }
        public SheetPropertyView Property { get; private set; }

        public SelectableProperty(SheetPropertyView property) {
            Property = property;
            Selected = true;
        }
    }
}
