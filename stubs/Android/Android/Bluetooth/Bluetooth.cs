// Stand-in for the Android host: the device's Bluetooth adapter. Its paired devices and on/off
// state are the device's own (the device program's bt-pair command adds to them).
using System.Collections.Generic;
using System.Linq;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public BluetoothDevice(string name, string address, Bond bondState)
        {
            Name = name;
            Address = address;
            BondState = bondState;
        }

        public string Name { get; }
        public string Address { get; }
        public Bond BondState { get; }
    }

    public partial class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        private readonly List<BluetoothDevice> _bondedDevices = new List<BluetoothDevice>();

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; set; } = true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (_bondedDevices)
                    return _bondedDevices.ToList();
            }
        }

        public void Pair(string name, string address)
        {
            lock (_bondedDevices)
            {
                _bondedDevices.RemoveAll(d => d.Address == address);
                _bondedDevices.Add(new BluetoothDevice(name, address, Bond.Bonded));
            }
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            // Any address string is accepted, and an unpaired one gives an unbonded device,
            // whereas Android throws for an address that is not a valid hardware address.
            lock (_bondedDevices)
                return _bondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(null, address, Bond.None);
        }
    }
}
