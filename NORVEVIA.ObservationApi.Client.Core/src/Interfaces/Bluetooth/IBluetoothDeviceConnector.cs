/*
 * Bluetooth connection contract: ConnectDevice starts connecting by MAC address with an ASCII
 * end-of-line separator. Events then report success, failure, disconnection and each received
 * line, and the state properties tell whether a device is connecting or connected and which one.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth
{
    public interface IBluetoothDeviceConnector
    {
        event Action<ObservationBluetoothDevice> Connected;
        event Action<ObservationBluetoothDevice, BluetoothException> ConnectFailed;
        event Action<ObservationBluetoothDevice, string, BluetoothException> Disconnected;
        event Action<ObservationBluetoothDevice, string> LineReceived;
        bool IsConnected { get; }
        bool IsConnecting { get; }
        ObservationBluetoothDevice ConnectedDevice { get; }
        ObservationBluetoothDevice ConnectingDevice { get; }
        void ConnectDevice(string macAddress, string asciiEndOfLineSeperator);
        void DisconnectDevice();
    }
}
