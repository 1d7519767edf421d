/*
 * Declares what any view offering Bluetooth device selection must do. The action text and button
 * action of an error message are optional and default to null.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IHasBluetoothDeviceSelectorOptionView
    {
        void OpenBluetoothDeviceSelectorDialog();
        void OnBluetoothDeviceSelectorDialogDeviceSelected();
        void ShowBluetoothErrorMessage(string message, string actionText = null, System.Action buttonAction = null);
        void DisConnectBluetoothDevice();
    }
}
