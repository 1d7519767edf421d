/*
 * Wraps BluetoothComponent.BluetoothDeviceConnector so callers can connect to an Android Bluetooth
 * device by MAC address and receive its output as trimmed text lines. ConnectDevice first stops
 * any current connection, then resolves the device through the default adapter. It turns the
 * space-separated ASCII code list into an end-of-line string and starts a new connector with its
 * events subscribed. The connector's events are re-raised with ObservationBluetoothDevice and
 * BluetoothException values in place of Android and Java types. One connector is held at a time,
 * and it is cleared on disconnect, on connect failure or when DisconnectDevice stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace Norvevia.ObservationApi.Client.Core.Droid.Bluetooth
{
    /// <summary>
    /// Observation Api Bluetooth Adapter for Android
    /// </summary>
    public class AndroidBluetoothDeviceConnector : IBluetoothDeviceConnector
    {
        private static readonly ILogger Log = NORVEVIA.ObservationApi.Client.Core.Logging.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Current connection, or null when there is none; the state and device properties all read
        /// from it.
        /// </summary>
        private BluetoothComponent.BluetoothDeviceConnector _connector;
        /// <summary>
        /// End-of-line string of the current connection, handed to the connector and stripped again
        /// from each received line.
        /// </summary>
        private string _endOfLineString;

        public bool IsConnected => (_connector != null && _connector.State == BluetoothComponent.ConnectionState.Connected);

        public bool IsConnecting => (_connector != null && _connector.State == BluetoothComponent.ConnectionState.Connecting);

        /// <summary>
        /// Gets the connected device.
        /// </summary>
        public ObservationBluetoothDevice ConnectedDevice
        {
            get
            {
                // A new ObservationBluetoothDevice is built on every read, so two reads give
                // separate objects.
                return _connector == null ? null : CreateObservationBluetoothDeviceFromAndroidBluetoothDevice(_connector.ConnectedDevice);
            }
        }

        /// <summary>
        /// Gets the connecting device.
        /// </summary>
        public ObservationBluetoothDevice ConnectingDevice
        {
            get
            {
                return _connector == null ? null : CreateObservationBluetoothDeviceFromAndroidBluetoothDevice(_connector.ConnectingDevice);
            }
        }

        public event Action<ObservationBluetoothDevice> Connected;

        public event Action<ObservationBluetoothDevice, BluetoothException> ConnectFailed;

        /// <summary>
        /// Carries the device, the connector's reason text and the wrapped native exception, which
        /// may be null.
        /// </summary>
        public event Action<ObservationBluetoothDevice, string, BluetoothException> Disconnected;

        public event Action<ObservationBluetoothDevice, string> LineReceived;

        /// <param name="asciiEndOfLineSeperator">Characters seperated by spaces</param>
        public void ConnectDevice(string macAddress, string asciiEndOfLineSeperator)
        {
            // The old connection is stopped before the new address is checked, so it is gone even
            // if the lookup below throws.
            DisconnectDevice();

            var bluetoothDevice = FindDevice(macAddress);

            if (bluetoothDevice == null)
            {
                // Only reached for a null or empty address, or when there is no Bluetooth adapter;
                // other addresses go to the adapter's GetRemoteDevice call.
                throw new BluetoothException($"No device found with mac address {macAddress}");
            }

            Connect(bluetoothDevice, asciiEndOfLineSeperator);
        }

        public void DisconnectDevice()
        {
            if (_connector != null)
            {
                _connector.Stop();
                _connector = null;
            }
        }

        #region private methods

        private void Connect(Android.Bluetooth.BluetoothDevice device, string asciiEndOfLineSeperator)
        {
            // A null, empty or unparsable separator falls back to a single newline.
            _endOfLineString = CreateEndOfLineStringFromAscii(asciiEndOfLineSeperator) ?? "\n";

            // Handlers are attached before Connect is called, so an event raised during the
            // attempt reaches them.
            _connector = new BluetoothComponent.BluetoothDeviceConnector(device, _endOfLineString);
            _connector.Connected += ConnectorOnConnected;
            _connector.ConnectFailed += ConnectorOnConnectFailed;
            _connector.Disconnected += ConnectorOnDisconnected;
            _connector.LineReceived += ConnectorOnLineReceived;
            _connector.Connect();
        }

        /// <summary>
        /// Turns decimal character codes separated by spaces into a string, e.g. "13 10" gives a
        /// carriage return followed by a line feed; any part that is not an integer makes the whole
        /// result null.
        /// </summary>
        private string CreateEndOfLineStringFromAscii(string asciiEndOfLineSeperator)
        {
            if (string.IsNullOrEmpty(asciiEndOfLineSeperator))
            {
                return null;
            }

            // Splitting on single spaces means two adjacent spaces yield an empty entry, which
            // fails TryParse and makes the result null.
            var codes = asciiEndOfLineSeperator.Split(" ".ToCharArray());
            var chars = new List<char>();

            foreach (var code in codes)
            {
                int intCode;
                if (!int.TryParse(code.Trim(), out intCode))
                {
                    return null;
                }

                try
                {
                    chars.Add((char)intCode);
                }
                catch (Exception e)
                {
                    Log.Error(m => m("Exception during parsing intcode {0} to char", intCode), e);
                    return null;
                }
            }

            return new string(chars.ToArray());
        }

        private void ConnectorOnLineReceived(object sender, BluetoothComponent.LineReceivedEventArgs lineReceivedEventArgs)
        {
            // Nothing is trimmed or built when no handler is subscribed.
            if (LineReceived != null)
            {
                // TrimEnd removes any trailing mix of the separator's characters, not just the
                // exact sequence, e.g. with "13 10" both "12.5\r\n" and "12.5\n\r" become "12.5".
                var trimmedLine = lineReceivedEventArgs.Message.TrimEnd(_endOfLineString.ToCharArray()).Trim();
                LineReceived(CreateBluetoothDeviceForSender(sender), trimmedLine);
            }
        }

        private void ConnectorOnDisconnected(object sender, BluetoothComponent.DisconnectEventArgs disconnectEventArgs)
        {
            if (Disconnected != null)
            {
                Disconnected(CreateBluetoothDeviceForSender(sender), disconnectEventArgs.Reason, CreateBluetoothExceptionForNativeException(disconnectEventArgs.Exception));
            }

            // Dropped after the handlers run, so IsConnected reads false and a later
            // DisconnectDevice does not stop this connector again.
            _connector = null;
        }

        private void ConnectorOnConnectFailed(object sender, BluetoothComponent.ConnectFailedEventArgs connectFailedEventArgs)
        {
            if (ConnectFailed != null)
            {
                ConnectFailed(CreateBluetoothDeviceForSender(sender), CreateBluetoothExceptionForNativeException(connectFailedEventArgs.Exception));
            }

            // As on disconnect, the failed connector is released so the next ConnectDevice starts
            // from nothing.
            _connector = null;
        }

        private void ConnectorOnConnected(object sender, EventArgs eventArgs)
        {
            if (Connected != null)
            {
                Connected(CreateBluetoothDeviceForSender(sender));
            }
        }

        /// <summary>
        /// A sender that is not a BluetoothDeviceInfo yields a null device in the re-raised event;
        /// bonded is true only for Bond.Bonded, not for a bond in progress.
        /// </summary>
        private ObservationBluetoothDevice CreateBluetoothDeviceForSender(object sender)
        {
            var device = sender as BluetoothComponent.BluetoothDeviceInfo;

            if (device == null)
            {
                return null;
            }

            return new ObservationBluetoothDevice(device.Name, device.MacAddress, device.BondState == global::Android.Bluetooth.Bond.Bonded);
        }

        private ObservationBluetoothDevice CreateObservationBluetoothDeviceFromAndroidBluetoothDevice(Android.Bluetooth.BluetoothDevice device)
        {
            if (device == null)
            {
                return null;
            }
            return new ObservationBluetoothDevice(device.Name, device.Address, device.BondState == global::Android.Bluetooth.Bond.Bonded);
        }

        /// <summary>
        /// Gives callers a BluetoothException carrying the native message and the original as inner
        /// exception; null stays null.
        /// </summary>
        private BluetoothException CreateBluetoothExceptionForNativeException(Java.Lang.Exception exception)
        {
            return exception == null ? null : new BluetoothException(exception.Message, exception);
        }

        private Android.Bluetooth.BluetoothDevice FindDevice(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress))
            {
                return null;
            }

            // DefaultAdapter is null on hardware without Bluetooth, and then no device is found.
            var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;

            // GetRemoteDevice returns a device object without checking that the device is present,
            // and throws for an address Android cannot parse.
            return adapter?.GetRemoteDevice(macAddress);
        }

        #endregion
    }
}
