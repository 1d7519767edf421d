using Android.Support.V4.App;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// Interface to be implemented by the adapter.
    /// </summary>
    public interface IObservationViewPagerCallback
    {
        /// <summary>
        /// Re-enables scrolling and unfocuses any focused text fields.
        /// </summary>
        void UnfocusFocusedView();

        /// <summary>
        /// Called when an edit text field value is edited (Its parent must implement this interface to use this class) 
        /// </summary>
        /// <param name="child">The child.</param>
        void EditTextFieldClicked(Fragment child, View focused);
    }
}
