namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Handler for value text view on click.
    /// </summary>
    public interface IOnValueViewClickedListener
    {
        /// <summary>
        /// Called when a value view is clicked.
        /// </summary>
        /// <param name="propertyId">The property id.</param>
        /// <param name="sheetItemId">The sheet item id.</param>
        /// <param name="rowPosition">The row position.</param>
        void OnValueViewClicked(string propertyId, string sheetItemId, int rowPosition);
    }
}
