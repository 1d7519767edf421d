/*
 * Shows a list of Bluetooth devices in a RecyclerView and raises SelectBluetoothDeviceClicked with
 * the device whose row was tapped. OnCreateViewHolder inflates each row, registers the adapter
 * itself as the row's click listener and stores the holder in the row's Tag. OnClick reads the
 * holder back from the Tag to learn its adapter position, and OnPostionClicked turns that position
 * into a device from the list given to the constructor.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;


namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class BluetoothDeviceManagerRecyclerViewAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The list passed to the constructor; item count, binding and click lookup all index into
        /// it by adapter position.
        /// </summary>
        readonly List<BluetoothDevice> _bluetoothDevices;

        public delegate void BluetoothDeviceClickedDelegate(BluetoothDevice device);

        public event BluetoothDeviceClickedDelegate SelectBluetoothDeviceClicked;

        public int SelectedItemIndex { get; set; }

        public BluetoothDeviceManagerRecyclerViewAdapter(List<BluetoothDevice> bluetoothDevices)
        {
            _bluetoothDevices = bluetoothDevices;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            BluetoothDeviceViewHolder bluetoothDeviceViewHolder = holder as BluetoothDeviceViewHolder;

            // Any other holder type is rejected with an ApplicationException rather than bound.
            if (!(holder is BluetoothDeviceViewHolder))
            {
                throw new ApplicationException("BluetoothDeviceViewHolder viewholder not set");
            }

            BluetoothDevice device = _bluetoothDevices[position];
            bluetoothDeviceViewHolder.BindBluetoothDevice(device);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BluetoothDeviceListItemView, parent, false);
            var vh = new BluetoothDeviceViewHolder(itemView);

            // One listener, the adapter, serves every row; the Tag lets OnClick find which holder
            // the tapped view belongs to.
            itemView.SetOnClickListener(this);
            itemView.Tag = vh;

            return vh;
        }

        public override int ItemCount => _bluetoothDevices.Count;

        public void OnClick(View v)
        {
            // This is ugly with Xamarin, but how do you get the index position in the click handler?
            BluetoothDeviceViewHolder holder = v.Tag as BluetoothDeviceViewHolder;

            // A row tapped again before the rebinding layout pass has no adapter position yet.
            if (holder != null && holder.AdapterPosition != RecyclerView.NoPosition)
            {
                OnPostionClicked(holder.AdapterPosition);
            }
        }

        protected virtual void OnPostionClicked(int position)
        {
            // The handler is copied and the device read before NotifyDataSetChanged rebinds all
            // rows, so subscribers run after the refresh; with no subscribers only the refresh
            // happens.
            BluetoothDeviceClickedDelegate eventHandler = SelectBluetoothDeviceClicked;
            BluetoothDevice selectedDevice = _bluetoothDevices[position];
            NotifyDataSetChanged();

            if (eventHandler != null)
            {
                eventHandler(selectedDevice);
            }
        }
    }
}
