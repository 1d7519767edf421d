/*
 * Declares the Bluetooth test view. On top of the selector-option contract, it adds callbacks for
 * scanned values, connections, disconnections and failed connects, plus two status setters.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IBluetoothDeviceTestView : IHasBluetoothDeviceSelectorOptionView
    {
        void OnScanValueReceived(ObservationBluetoothDevice observationBluetoothDevice, string scannedValue);
        void OnDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice);
        void OnDeviceDisconnected(ObservationBluetoothDevice observationBluetoothDevice);
        void OnDeviceConnectFailed(ObservationBluetoothDevice observationBluetoothDevice);
        void SetConnectButtonToConnecting();
        void SetConnectionStatusTextToConnect();
    }
}
