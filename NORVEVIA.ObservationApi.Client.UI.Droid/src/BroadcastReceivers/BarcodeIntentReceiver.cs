using System;
using Android.Content;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.BroadcastReceivers
{
    /// <summary>
    /// Receives the broadcast of a device's built-in barcode scanner and hands the barcode, read
    /// from the configured extra, to the host's observation presenter.
    /// </summary>
    public class BarcodeIntentReceiver : BroadcastReceiver
    {
        private readonly WeakReference<IHasObservationPresenter> _hostWeak;
        private readonly string _barcodeExtraName;

        public BarcodeIntentReceiver(IHasObservationPresenter host, string barcodeExtraName)
        {
            _hostWeak = new WeakReference<IHasObservationPresenter>(host);
            _barcodeExtraName = barcodeExtraName;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var barcode = intent.GetStringExtra(_barcodeExtraName);
            if (string.IsNullOrEmpty(barcode))
            {
                return;
            }

            IHasObservationPresenter host;
            if (_hostWeak.TryGetTarget(out host) && host.ObservationPresenterBase != null)
            {
                host.ObservationPresenterBase.OnBarcodeReceivedFromIntent(barcode);
            }
        }
    }
}
