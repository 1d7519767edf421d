/*
 * Shows a dialog listing the phone's bonded Bluetooth devices, minus the one already connected,
 * and lets the user pick a device or disconnect the current one. GetInstance builds the fragment
 * with the connected device. OnAttach records whether the host exposes an observation presenter,
 * OnCreateView fills the list and the connected-device panel, and OnResume shows the
 * scan-for-value switch only for such hosts. Selecting and disconnecting share the
 * "selectedBluetoothDevice" key in default shared preferences, notify the host activity through
 * IHasBluetoothDeviceSelectorOptionView, and then dismiss the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Fragment = Android.Support.V4.App.Fragment;
using String = System.String;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
    public class BluetoothDeviceSelectorDialogFragment : DialogFragment, IBluetoothDeviceSelectorDialog
    {
        #region Private fields

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set only by GetInstance and not stored in Arguments. Null means no device is connected,
        /// which hides the connected-device panel and leaves the disconnect button without a click
        /// handler.
        /// </summary>
        private ObservationBluetoothDevice _connectedBluetoothDevice;

        private RecyclerViewNoAnimations _bluetoothDevicesRecyclerView;
        private LinearLayoutManager _bluetoothDevicesLayoutManager;
        private BluetoothDeviceManagerRecyclerViewAdapter _bluetoothDevicesRecyclerAdapter;
        private TextView _titleView;
        private TextView _deviceListTitleView;
        private TextView _connectedDeviceNameTextView;        
        private Button _disconnectButton;
        private LinearLayout _llConnectedDevice;
        private TextView _connectedDeviceAddressTextView;
        /// <summary>
        /// Set in OnAttach, which runs before OnCreateView and OnResume. OnResume uses it to decide
        /// whether the scan-for-value row is shown and loaded from the presenter.
        /// </summary>
        private bool _isInObservationView = false;

        const string ArgsContextId = "ArgsContextId";

        private Switch _swtScanForValue;
        private LinearLayout _llScanForValue;

        #endregion

        #region Public properties
        /// <summary>
        /// Resolved on every access from the fragment's current Context. It is null when there is
        /// no context or the host does not implement IHasObservationPresenter.
        /// </summary>
        private IObservationPresenterBase ObservationPresenterBase => (Context as IHasObservationPresenter)?.ObservationPresenterBase;
        #endregion

        #region Static methods

        /// <summary>
        /// Called to open a new instance of the bluetooth device selector dialog. 
        /// </summary>
        /// <param name="contextId">The context id.</param>
        /// <param name="connectedBluetoothDevice">The connected bluetooth device, if connected.</param>
        /// <returns>The new dialog instance.</returns>
        public static BluetoothDeviceSelectorDialogFragment GetInstance(string contextId, ObservationBluetoothDevice connectedBluetoothDevice)
        {
            // Only the context id goes into the Arguments bundle; the connected device is assigned
            // straight to the field in the initializer below.
            var args = new Bundle();
            args.PutString(ArgsContextId, contextId);

            return new BluetoothDeviceSelectorDialogFragment
            {
                Arguments = args,
                _connectedBluetoothDevice = connectedBluetoothDevice,
            };
        }

        #endregion

        #region Private helper methods

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.BluetoothDeviceSelectorDialogView, container, false);

            _bluetoothDevicesRecyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.bluetoothDeviceRecyclerView);

            _titleView = view.FindViewById<TextView>(Resource.Id.txtTitle);
            // On Lollipop and later, clears all four title margins, but only when the parent gives
            // the title LinearLayout parameters. Reassigning LayoutParameters makes the view apply
            // the changed margins.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                if (_titleView.LayoutParameters is LinearLayout.LayoutParams layoutParams)
                {
                    layoutParams.SetMargins(0, 0, 0, 0);
                    _titleView.LayoutParameters = layoutParams;
                }
            }

            // Read once because the same list feeds both the adapter and the count shown in the
            // list header.
            var pairedDevices = GetPairedDevices();

            _bluetoothDevicesLayoutManager = new LinearLayoutManager(Activity);
            _bluetoothDevicesRecyclerView.SetLayoutManager(_bluetoothDevicesLayoutManager);

            _bluetoothDevicesRecyclerAdapter = new BluetoothDeviceManagerRecyclerViewAdapter(pairedDevices);
            _bluetoothDevicesRecyclerAdapter.SelectedItemIndex = -1;   // Not selecing item after a ssettings item got selected as it looked weird.
            _bluetoothDevicesRecyclerAdapter.SelectBluetoothDeviceClicked += OnSelectBluetoothDeviceClicked;
           _bluetoothDevicesRecyclerView.SetAdapter(_bluetoothDevicesRecyclerAdapter);

            _titleView.Text = "Manage bluetooth devices";

            // The count excludes the connected device. With 3 bonded devices, one of them
            // connected, this reads "2 paired devices found".
            var pairedDevicesMessage = $"{pairedDevices.Count} paired devices found";
            _deviceListTitleView = view.FindViewById<TextView>(Resource.Id.txtDeviceListTitle);
            _deviceListTitleView.Text = pairedDevicesMessage;

            _llConnectedDevice = view.FindViewById<LinearLayout>(Resource.Id.llConnectedDevice);
            _connectedDeviceNameTextView = view.FindViewById<TextView>(Resource.Id.txtConnectedDeviceName);
            _connectedDeviceAddressTextView = view.FindViewById<TextView>(Resource.Id.txtConnectedDeviceAddress);
            _llScanForValue = view.FindViewById<LinearLayout>(Resource.Id.llScanForValue);
            _disconnectButton = view.FindViewById<Button>(Resource.Id.btnDisconnect);

            _swtScanForValue = view.FindViewById<Switch>(Resource.Id.swtScanForValue);

            // The panel views are looked up unconditionally, but their content and the disconnect
            // handler are set up only when a connected device was passed in.
            if (_connectedBluetoothDevice != null)
            {
                _llConnectedDevice.Visibility = ViewStates.Visible;

                var connectedDeviceNameString = new SpannableString($"{Resources.GetString(Resource.String.connected)} {_connectedBluetoothDevice.BluetoothName}");
                // Bolds only the localized "connected" prefix. The span runs from index 0 to that
                // string's length, so the following space and the device name stay plain.
                connectedDeviceNameString.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0,Resources.GetString(Resource.String.connected).Length, SpanTypes.ExclusiveExclusive);
                _connectedDeviceNameTextView.TextFormatted = connectedDeviceNameString;

                _connectedDeviceAddressTextView.Text = _connectedBluetoothDevice.MacAddress;

                _disconnectButton.Click += OnDisconnectButtonClick;
            }
            else
            {
                _llConnectedDevice.Visibility = ViewStates.Gone;
            }

            // Subscribed for every host; the handler itself checks that a presenter exists before
            // writing to it.
            _swtScanForValue.CheckedChange += ScanForValueSwitch_CheckedChange;

            return view;
        }

        /// <inheritdoc />
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must run in OnCreate, before the dialog is created, for the no-title style to take
            // effect. Passing the current Theme leaves the theme unchanged.
            SetStyle(DialogFragment.StyleNoTitle, Theme);
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            // Tests the attach context against the same interface that ObservationPresenterBase
            // casts to, which lets OnResume use the presenter without a null check.
            _isInObservationView = context is IHasObservationPresenter;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (_isInObservationView)
            {
                _llScanForValue.Visibility = ViewStates.Visible;
                // Assigning Checked raises CheckedChange when the value differs, and the handler
                // then writes the same value back to the presenter.
                _swtScanForValue.Checked = ObservationPresenterBase.ScannerScansForValue;
            }
            else
            {
                _llScanForValue.Visibility= ViewStates.Gone;
            }
        }

        /// <inheritdoc />
        public override void OnStart()
        {
            base.OnStart();

            // The dialog exists by OnStart. These two settings let the user dismiss it with back
            // or with a tap outside it.
            Dialog.SetCancelable(true);
            Dialog.SetCanceledOnTouchOutside(true);
        }


        public void CloseDialog()
        {
            Dismiss();
        }


        private void ScanForValueSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Writes the switch state straight to the presenter. Nothing is persisted here, so
            // OnResume reloads the state from the presenter each time.
            if (ObservationPresenterBase != null)
            {
                ObservationPresenterBase.ScannerScansForValue = _swtScanForValue.Checked;
            }
        }


        /// <summary>
        /// Called to update the paired device list, NOT including the connected device (if one is connected).
        /// </summary>
        // Returns the paired device list, excluding the connected device (if one is connected).
        private List<BluetoothDevice> GetPairedDevices()
        {
            Log.Debug(m => m("UpdatePairedDevices - updating paired devices..."));

            var pairedDevices = new List<BluetoothDevice>();
            // The message lambda reads pairedDevices when it runs, not when it is created, so the
            // count it reports includes the devices added inside this block.
            using (Log.TimedDebugLog(ms => $"UpdatePairedDevices - found {pairedDevices.Count} paired devices in {ms} ms."))
            {
                pairedDevices.AddRange(BluetoothAdapter.DefaultAdapter.BondedDevices);

            }

            var connectedDeviceMacAddress = string.Empty;
            if (_connectedBluetoothDevice != null)
            {
                connectedDeviceMacAddress = _connectedBluetoothDevice.MacAddress;
            }

            // Matching is exact, case-sensitive string equality, so the connected device's
            // MacAddress must be formatted like BluetoothDevice.Address for it to be removed.
            return pairedDevices
                .Where(device => device.Address != connectedDeviceMacAddress) // Remove the connected device from the drop-down list.
                .ToList();
        }

        /// <summary>
        /// Called when the disconnect button is clicked.
        /// </summary>
        private void OnDisconnectButtonClick(
            object sender,
            EventArgs eventArgs)
        {
            // When the host activity lacks this interface, the click does nothing and the dialog
            // stays open.
            if (Activity is IHasBluetoothDeviceSelectorOptionView observationEditView)
            {
                // Disabled first so that further taps on the button are ignored while the
                // disconnect proceeds.
                _disconnectButton.Enabled = false;

                // This call also dismisses the dialog, so the host's disconnect call runs after
                // the dialog has begun closing.
                RemoveSelectedDeviceFromPreferences();

                observationEditView.DisConnectBluetoothDevice();
            }
        }

        private void RemoveSelectedDeviceFromPreferences()
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
            var editor = prefs.Edit();
            // The key must match the one written by OnSelectBluetoothDeviceClicked.
            editor.Remove("selectedBluetoothDevice");
            // Apply updates the in-memory preferences at once and writes them to disk in the
            // background.
            editor.Apply();

            CloseDialog();
        }


        private void OnSelectBluetoothDeviceClicked(BluetoothDevice bluetoothDevice)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(Activity);
            var editor = prefs.Edit();
            // Stores the device's address, not its name, under the same key that
            // RemoveSelectedDeviceFromPreferences clears.
            editor.PutString("selectedBluetoothDevice", bluetoothDevice.Address);
            editor.Apply();

            // The activity is notified after Apply, so a preference read there already returns the
            // new address.
            if (Activity is IHasBluetoothDeviceSelectorOptionView observationEditView)
            {
                observationEditView.OnBluetoothDeviceSelectorDialogDeviceSelected();
            }

            // The dialog closes even when the host does not implement the callback; in that case
            // the choice is only saved.
            CloseDialog();
        }
        #endregion
    }
}
