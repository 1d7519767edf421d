using System;
using Android.Support.Design.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class SnackbarFactory
    {
        /// <summary>
        /// A message in the coordinator layout. With an action it stays until the user takes the
        /// action or it is dismissed; without one it shows for a long while.
        /// </summary>
        public static Snackbar MakeSnackbar(CoordinatorLayout parent, string message, string actionText, Action buttonAction)
        {
            var hasAction = !string.IsNullOrEmpty(actionText) && buttonAction != null;
            var snackbar = Snackbar.Make(parent, message, hasAction ? Snackbar.LengthIndefinite : Snackbar.LengthLong);
            if (hasAction)
            {
                snackbar.SetAction(actionText, view => buttonAction());
            }
            return snackbar;
        }
    }
}
