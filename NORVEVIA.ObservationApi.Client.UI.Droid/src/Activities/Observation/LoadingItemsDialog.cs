/*
 * Wraps a ProgressDialog as a disposable handle, so disposing it, for example at the end of a
 * using block, dismisses the dialog.
 */
using Android.App;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class LoadingItemsDialog : ILoadingItemsDialog
    {
        private readonly ProgressDialog _progressDialog;

        public LoadingItemsDialog(ProgressDialog progressDialog)
        {
            _progressDialog = progressDialog;
        }

        public void Dispose()
        {
            _progressDialog.Dismiss();
        }
    }
}
