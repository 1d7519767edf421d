/*
 * Immutable record of a Bluetooth device's name, MAC address and paired flag, set once by the
 * constructor; IBluetoothDeviceConnector passes it with its connect, failure, disconnect and line
 * events.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Bluetooth
{
    public class ObservationBluetoothDevice
    {
        private readonly string _macAddress;
        private readonly string _bluetoothName;
        private readonly bool _isPaired;

        public string BluetoothName => _bluetoothName;
        public string MacAddress => _macAddress;
        public bool IsPaired => _isPaired;

        public ObservationBluetoothDevice(string bluetoothName, string macAddress, bool isPaired)
        {
            _bluetoothName = bluetoothName;
            _macAddress = macAddress;
            _isPaired = isPaired;
        }
    }
}
