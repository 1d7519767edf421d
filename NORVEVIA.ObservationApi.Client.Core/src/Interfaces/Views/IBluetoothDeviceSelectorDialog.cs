/*
 * Declares a Bluetooth device selector dialog whose only call is CloseDialog.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IBluetoothDeviceSelectorDialog
    {
        void CloseDialog();
    }
}
