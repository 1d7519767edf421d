/*
 * Android Bluetooth helpers around the default adapter. CheckBluetoothEnabled either shows a
 * not-supported toast, starts the system enable prompt, or runs the given action when Bluetooth is
 * already on. FindBluetoothDevice looks up a paired device by address.
 */
using System;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.Widget;
using Android.App;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public static class BluetoothHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Request code for the enable prompt; the activity's result handler must compare against
        /// it to recognise the reply.
        /// </summary>
        public static readonly int RequestEnableBluetooth = 12689;

        private static void ShowBluetoothNotSupportedToast(Activity activity)
        {
            Toast.MakeText(activity, "Your device does not support bluetooth. Bluetooth is required to connect with paired devices.", ToastLength.Short).Show();
            Log.Info(m => m("Device does not support bluetooth. Unable to connect with paired devices"));
        }

        public static void CheckBluetoothEnabled(Activity activity, Action onBluetoothEnabledAction = null)
        {
            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                ShowBluetoothNotSupportedToast(activity);
                return;
            }
            if (!bluetoothAdapter.IsEnabled)
            {
                // The action is not run after prompting, so the caller must retry once the
                // activity result arrives.
                PromptEnableBlutoothDialog(activity);
                return;
            }
            if (onBluetoothEnabledAction != null)
                onBluetoothEnabledAction();
        }

        private static void PromptEnableBlutoothDialog(Activity activity)
        {
            //enable bluetooth
            var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
            activity.StartActivityForResult(enableBtIntent, RequestEnableBluetooth);
        }

        public static BluetoothDevice FindBluetoothDevice(string macAdress)
        {
            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null || !bluetoothAdapter.IsEnabled)
                return null;

            // Only bonded devices are searched, with an exact case-sensitive match on the address;
            // no match gives null.
            return bluetoothAdapter.BondedDevices.FirstOrDefault(d => d.Address == macAdress);
        }
    }
}
