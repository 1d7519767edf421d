namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// A listener for receiving notifications after an item selection dialog has closed.
    /// </summary>
    public interface IItemSelectionDialogDismissListener
    {
        /// <summary>
        /// Called after an item selection dialog has been dismissed.
        /// </summary>
        void OnItemSelectionDialogDismissed();
    }
}
