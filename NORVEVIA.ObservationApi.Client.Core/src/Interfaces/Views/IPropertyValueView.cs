/*
 * Declares an editor for one property value. It exposes user, sheet and property ids, is set up
 * from a TempPropertyValue, and accepts updates and scanned values.
 */
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IPropertyValueView
    {
        string UserId { get; }
        string SheetId { get; }
        string PropertyId { get; }

        void InitializeForPropertyValue(TempPropertyValue tempPropertyValue);
        void UpdatePropertyValue();
        void SetScannedValue(string scannedValue);
    }
}
