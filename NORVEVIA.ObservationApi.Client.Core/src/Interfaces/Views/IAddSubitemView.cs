/*
 * Declares the add-subitem view the presenter reads: parent and item ids, display values, barcode
 * and description. It also offers a way to add default property values.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAddSubitemView
    {
        string ParentItemId { get; }
        string ItemId { get; }
        string DisplayValue { get; }
        string CalculatedDisplayValue { get; }
        string Barcode { get; }
        string SubitemDescription { get; }
        void AddDefaultPropertyValue(string propertyName, string value);
    }
}
