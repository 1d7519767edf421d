using System;

namespace NORVEVIA.ObservationApi.Client.Core.Bluetooth
{
    /// <summary>
    /// A Bluetooth failure, with the platform's own exception as the inner exception.
    /// </summary>
    public class BluetoothException : Exception
    {
        public BluetoothException(string message) : base(message) { }
        public BluetoothException(string message, Exception innerException) : base(message, innerException) { }
    }
}
