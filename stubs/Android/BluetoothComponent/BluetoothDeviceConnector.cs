// Stand-in for the in-house BluetoothComponent library: a serial connection to a paired scanner.
// Here the device program is the scanner: a connect to a paired device succeeds, and each line
// the person sends with the bt command arrives on the live connections.
using System;
using System.Collections.Generic;
using Android.Bluetooth;

namespace BluetoothComponent
{
    public enum ConnectionState
    {
        None,
        Connecting,
        Connected,
    }

    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothDevice device)
        {
            Name = device.Name;
            MacAddress = device.Address;
            BondState = device.BondState;
        }

        public string Name { get; }
        public string MacAddress { get; }
        public Bond BondState { get; }
    }

    public class LineReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class DisconnectEventArgs : EventArgs
    {
        public string Reason { get; set; }
        public Java.Lang.Exception Exception { get; set; }
    }

    public class ConnectFailedEventArgs : EventArgs
    {
        public Java.Lang.Exception Exception { get; set; }
    }

    public class BluetoothDeviceConnector
    {
        private static readonly List<BluetoothDeviceConnector> Live = new List<BluetoothDeviceConnector>();
        private readonly BluetoothDevice _device;
        private readonly string _endOfLine;

        public BluetoothDeviceConnector(BluetoothDevice device, string endOfLine)
        {
            _device = device;
            _endOfLine = endOfLine;
        }

        public event EventHandler Connected;
        public event EventHandler<ConnectFailedEventArgs> ConnectFailed;
        public event EventHandler<DisconnectEventArgs> Disconnected;
        public event EventHandler<LineReceivedEventArgs> LineReceived;

        public ConnectionState State { get; private set; }

        public BluetoothDevice ConnectedDevice => State == ConnectionState.Connected ? _device : null;

        public BluetoothDevice ConnectingDevice => State == ConnectionState.Connecting ? _device : null;

        public void Connect()
        {
            State = ConnectionState.Connecting;
            var sender = new BluetoothDeviceInfo(_device);
            if (_device.BondState != Bond.Bonded || !BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                State = ConnectionState.None;
                ConnectFailed?.Invoke(sender, new ConnectFailedEventArgs { Exception = new Java.IO.IOException("read failed, socket might closed or timeout") });
                return;
            }
            State = ConnectionState.Connected;
            lock (Live)
                Live.Add(this);
            Connected?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the connection; a connection that was up reports its disconnect.
        /// </summary>
        public void Stop()
        {
            lock (Live)
                Live.Remove(this);
            var wasConnected = State == ConnectionState.Connected;
            State = ConnectionState.None;
            if (wasConnected)
                Disconnected?.Invoke(new BluetoothDeviceInfo(_device), new DisconnectEventArgs { Reason = "Connection stopped" });
        }

        /// <summary>
        /// Sends a line from the scanner, ended by the connection's end-of-line string, to every
        /// live connection. Returns false when none is connected.
        /// </summary>
        public static bool SendLine(string line)
        {
            BluetoothDeviceConnector[] live;
            lock (Live)
                live = Live.ToArray();
            foreach (var connector in live)
                connector.LineReceived?.Invoke(new BluetoothDeviceInfo(connector._device), new LineReceivedEventArgs { Message = line + connector._endOfLine });
            return live.Length > 0;
        }

        /// <summary>
        /// The scanner goes away: every live connection reports a disconnect.
        /// </summary>
        public static void DisconnectAll(string reason)
        {
            BluetoothDeviceConnector[] live;
            lock (Live)
            {
                live = Live.ToArray();
                Live.Clear();
            }
            foreach (var connector in live)
            {
                connector.State = ConnectionState.None;
                connector.Disconnected?.Invoke(new BluetoothDeviceInfo(connector._device), new DisconnectEventArgs { Reason = reason });
            }
        }
    }
}
