/*
 * Ties a progress dialog to IDisposable: Dispose dismisses the dialog it was given, then runs
 * GCHelper.CollectOnNougat, so a using block closes the dialog when it ends.
 */
using Android.App;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class SortingItemsDialog : ISortingItemsDialog
    {
        private readonly ProgressDialog _progressDialog;

        public SortingItemsDialog(ProgressDialog progressDialog)
        {
            _progressDialog = progressDialog;
        }
        public void Dispose()
        {
            _progressDialog.Dismiss();
            GCHelper.CollectOnNougat();
        }
    }
}
