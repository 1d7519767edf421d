/*
 * Shows a running log of values scanned by a Bluetooth device, along with the current connection
 * status, and acts as the view for a presenter. The presenter comes from the context registered
 * under the id passed in the launching intent. It is created in OnCreate before any lifecycle or
 * menu method reaches it through Presenter. Presenter callbacks post their UI work with
 * RunOnUiThread, so they can be called from any thread. Connect, disconnect and failure callbacks
 * rebuild the options menu, so the "connect last device" entry follows the presenter's state.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using Android.Content.PM;
using Android.Support.V4.View;
using Android.Content;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Droid;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth
{
    /// <summary>
    /// Orientation, screen-size and keyboard changes are handled without recreating the activity,
    /// so OnCreate does not run again on rotation and the presenter and the scan log already
    /// appended to the text view survive.
    /// </summary>
    [Activity(
        Label = "Configure bluetooth device", 
        Theme = "@style/ObsApi",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    public class BluetoothDeviceTestActivity : AppCompatActivity, 
        IBluetoothDeviceTestView, 
        IHasBluetoothDeviceSelectorOptionView
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Intent extra key under which the caller puts the context id; ConfigurationFragment
        /// starts this activity with it.
        /// </summary>
        public const string ParameterContextId = "ContextId";
        private const string TagBluetoothDeviceSelectorDialog = "TagBluetoothDeviceSelectorDialog";

        /// <summary>
        /// These ids only need to differ from each other and from Android.Resource.Id.Home, since
        /// OnOptionsItemSelected switches on all of them.
        /// </summary>
        private const int MenuItemCopyToClipboardId = 123131;
        private const int MenuItemSelectDevice = 123132;
        private const int MenuItemConnectLastDevice = 123133;

        private TextView _scanResultsTextView;
        private ScrollView _scrollView;
        private TextView _connectionStatusTextView;

        private IBluetoothDeviceTestPresenter _presenter;

        /// <summary>
        /// Throws until CreateBluetoothTestPresenter has run in OnCreate, so every member that uses
        /// it depends on OnCreate having completed.
        /// </summary>
        private IBluetoothDeviceTestPresenter Presenter
        {
            get
            {
                if (_presenter == null)
                {
                    throw new ApplicationException("Presenter cannot be null");
                }

                return _presenter;
            }
        }

        /// <summary>
        /// Read from the launching intent on every access rather than cached; the same id is
        /// forwarded to the selector dialog.
        /// </summary>
        private string ContextId
        {
            get
            {
                return Intent.GetStringExtra(ParameterContextId);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.BluetoothDeviceTestView);
            CreateBluetoothTestPresenter();

            var toolBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolBar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            _scanResultsTextView = FindViewById<TextView>(Resource.Id.txtResults);
            _scrollView = FindViewById<ScrollView>(Resource.Id.scrollView);
            _connectionStatusTextView = FindViewById<TextView>(Resource.Id.txtConnectionStatus);

            // Must stay after the FindViewById calls, because it writes to
            // _connectionStatusTextView; on the UI thread RunOnUiThread runs the update
            // immediately.
            SetConnectionStatusTextToConnect();
        }

        private void CreateBluetoothTestPresenter()
        {
            // An unknown id throws here and aborts activity creation, before any view is looked
            // up.
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);

            if (context == null)
            {
                throw new ApplicationException(string.Format("Unable to create presenter. No context with id {0}", ContextId));
            }

            _presenter = context.CreateBluetoothDeviceTestPresenter();
        }

        public void OnScanValueReceived(ObservationBluetoothDevice observationBluetoothDevice, string scannedValue)
        {
            RunOnUiThread(() =>
                          {
                              // Each scan becomes one line, e.g. name "Reader", address
                              // "AA:BB:CC:DD:EE:FF" and value "4711" give
                              // "Reader(AA:BB:CC:DD:EE:FF): 4711", and the scroll view is then
                              // moved to the bottom so the newest line stays visible.
                              var text = string.Format("{0}({1}): {2}\n", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress, scannedValue);

                              _scanResultsTextView.Append(text);
                              _scrollView.FullScroll(FocusSearchDirection.Down);
                          });
        }

        public void OnDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            RunOnUiThread(() =>
                          {
                              _connectionStatusTextView.Text = string.Format("Connected with device '{0}'",
                                  observationBluetoothDevice.BluetoothName);

                              // Makes Android call OnCreateOptionsMenu again, so the menu is
                              // rebuilt from the presenter's current state.
                              InvalidateOptionsMenu();
                          });
        }

        /// <summary>
        /// A disconnect and a failed connect both restore the prompt text and rebuild the menu in
        /// the same way.
        /// </summary>
        public void OnDeviceDisconnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            RunOnUiThread(() =>
                          {
                              SetConnectionStatusTextToConnect();
                              InvalidateOptionsMenu();
                          });
        }

        public void OnDeviceConnectFailed(ObservationBluetoothDevice observationBluetoothDevice)
        {
            RunOnUiThread(() =>
                          {
                              SetConnectionStatusTextToConnect();
                              InvalidateOptionsMenu();
                          });
        }

        /// <summary>
        /// Sets the text directly without RunOnUiThread, so callers must already be on the UI
        /// thread.
        /// </summary>
        public void SetConnectButtonToConnecting()
        {
            _connectionStatusTextView.Text = "Connecting...";
        }

        public void SetConnectionStatusTextToConnect()
        {
            RunOnUiThread(() => _connectionStatusTextView.Text = "Connect with a bluetooth device from the menu...");
        }

        protected override void OnResume()
        {
            base.OnResume();
            Presenter.OnResume(this);

            // Invalidate menu, as we want to update the menu items based on the current state of this object :)
            InvalidateOptionsMenu();
            
            // If the user refuses to enable Bluetooth, OnActivityResult closes the activity when
            // the result for BluetoothHelper.RequestEnableBluetooth is not Ok.
            BluetoothHelper.CheckBluetoothEnabled(this);
        }

        protected override void OnPause()
        {
            // The presenter is paused before base.OnPause, the reverse of the order used in
            // OnResume.
            Presenter.OnPause(this);
            base.OnPause();
        }

        public void OpenBluetoothDeviceSelectorDialog()
        {
            // The dialog is built for this context id and the presenter's currently connected
            // device, and shown under a fixed fragment tag.
            BluetoothDeviceSelectorDialogFragment
                .GetInstance(ContextId, Presenter.GetConnectedBluetoothDevice())
                .Show(SupportFragmentManager, TagBluetoothDeviceSelectorDialog);
        }

        /// <summary>
        /// Called by the selector dialog once a device is chosen; the same presenter call is also
        /// reached from the "connect last device" menu item.
        /// </summary>
        public void OnBluetoothDeviceSelectorDialogDeviceSelected()
        {
            Presenter.ConnectBluetoothDevice(this);
        }

        public void DisConnectBluetoothDevice()
        {
            Presenter.DisconnectBluetoothScanner();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The order values 1, 2 and 3 fix the menu order: select device, connect last device,
            // copy log.
            MenuItemCompat.SetShowAsAction(
                    menu.Add(0, MenuItemSelectDevice, 1, Presenter.OpenBluetoothDeviceSelectorMenuItemText),
                    global::Android.Support.V4.View.MenuItemCompat.ShowAsActionCollapseActionView);

            if (Presenter.ShowConnectMenuItem)
            {
                // The connect item is added only when the presenter allows it and BluetoothHelper
                // resolves the saved MAC address to a device; its label is built from that
                // device's name.
                var bluetoothDevice = BluetoothHelper.FindBluetoothDevice(Presenter.SelectedBluetoothScannerMacAddress);

                if (bluetoothDevice != null)
                {
                    MenuItemCompat.SetShowAsAction(
                        menu.Add(0, MenuItemConnectLastDevice, 2, Presenter.GetConnectLastDeviceMenuItemText(bluetoothDevice.Name)),
                        MenuItemCompat.ShowAsActionCollapseActionView);
                }
            }

            MenuItemCompat.SetShowAsAction(
                    menu.Add(0, MenuItemCopyToClipboardId, 3, "Copy scanned text to clipboard"),
                    global::Android.Support.V4.View.MenuItemCompat.ShowAsActionCollapseActionView);

            return base.OnCreateOptionsMenu(menu);
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Returns true for the four handled ids and false for anything else; Home acts like
            // the back button.
            switch (item.ItemId)
            {
                case MenuItemCopyToClipboardId:
                    CopyScannedtextToClipboard();
                    return true;
                case MenuItemSelectDevice:
                    Presenter.OpenBluetoothDeviceSelectorDialog(this);
                    return true;
                case MenuItemConnectLastDevice:
                    {
                        Presenter.ConnectBluetoothDevice(this);
                        return true;
                    }
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
            }

            return false;
        }

        private void CopyScannedtextToClipboard()
        {
            // Copies the whole accumulated log as plain text under the clip label "barcode test".
            var clipboard = (ClipboardManager) GetSystemService(ClipboardService);

            ClipData clip = ClipData.NewPlainText("barcode test", _scanResultsTextView.Text);
            clipboard.PrimaryClip = clip;

            Toast.MakeText(this, "Copied to clipboard", ToastLength.Short).Show();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // User did not enable Bluetooth or an error occurred, close this activity an back to the settings view
            if (requestCode == BluetoothHelper.RequestEnableBluetooth && resultCode != Result.Ok)
            {
                Toast.MakeText(this, "Please enable bluetooth to use 'Bluetooth device test'", ToastLength.Long).Show();
                Finish();
            }
        }   

        public void ShowBluetoothErrorMessage(string message, string actionText = null, Action buttonAction = null)
        {
            RunOnUiThread(() =>
            {
                // The dialog is not cancelable, so it can only be dismissed with OK, whose handler
                // does nothing else; it is built on the UI thread.
                var bluetoothErrorDialog = new Android.App.AlertDialog.Builder(this)
                    .SetTitle("Bluetooth")
                    .SetMessage(message)
                    .SetCancelable(false)
                    .SetPositiveButton("OK", (sender, args) => { })
                    .Create();

                bluetoothErrorDialog.Show();
            });
        }
    }
}
