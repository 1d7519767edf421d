/*
 * Declares the presenter contract for a Bluetooth scanner test screen. OnResume and OnPause
 * bracket the period when the view is active, and the other members cover device selection,
 * connecting, disconnecting, the connected device and menu texts.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IBluetoothDeviceTestPresenter
    {
        void OnResume(IBluetoothDeviceTestView view);
        void OnPause(IBluetoothDeviceTestView view);

        bool ShowConnectMenuItem { get; }
        void DisconnectBluetoothScanner();
        ObservationBluetoothDevice GetConnectedBluetoothDevice();
        /// <summary>
        /// Takes the selector-option view rather than the test view, so any view implementing
        /// IHasBluetoothDeviceSelectorOptionView can be passed.
        /// </summary>
        void OpenBluetoothDeviceSelectorDialog(IHasBluetoothDeviceSelectorOptionView bluetoothDeviceSelectorView);
        void ConnectBluetoothDevice(IBluetoothDeviceTestView view);
        string OpenBluetoothDeviceSelectorMenuItemText { get; }
        string SelectedBluetoothScannerMacAddress { get; }
        string GetConnectLastDeviceMenuItemText(string deviceName);
    }
}
