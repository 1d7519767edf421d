/*
 * Holds the two text views of one Bluetooth device row, looked up once in the constructor, and
 * fills them from a BluetoothDevice on each bind.
 */
using Android.Bluetooth;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
    public class BluetoothDeviceViewHolder : RecyclerView.ViewHolder
    {
        #region Private fields

        private readonly TextView _displayNameDescription;
        private readonly TextView _displayNameTextView;

        #endregion

        #region Constructor

        public BluetoothDeviceViewHolder(View view)
            : base(view)
        {
            _displayNameTextView = view.FindViewById<TextView>(Resource.Id.txtBluetoothDeviceListItemDisplayName);
            _displayNameDescription = view.FindViewById<TextView>(Resource.Id.txtBluetoothDeviceListItemDescription);
        }

        #endregion

        #region Public methods

        public void BindBluetoothDevice(BluetoothDevice bluetoothDevice)
        {
            // Falls back to the address when the name is null or empty, so an unnamed device shows
            // its address in both views.
            var titleText = string.IsNullOrEmpty(bluetoothDevice.Name) ? bluetoothDevice.Address : bluetoothDevice.Name;
            var description = bluetoothDevice.Address;

            _displayNameTextView.Text = titleText;
            _displayNameDescription.Text = description;
        }

        #endregion
    }
}
