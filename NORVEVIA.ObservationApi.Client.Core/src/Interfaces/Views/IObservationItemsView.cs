/*
 * Declares the item list of the observation screen. It exposes user and sheet ids, and it receives
 * items, the selected item, a count text, a not-found dialog and the states of the refine and
 * defaults buttons.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationItemsView
    {
        string UserId { get; }
        string SheetId { get; }
        
        void SetItems(List<ListViewSheetItem> items);
        void SetSelectedItem(ListViewSheetItem item);
        void NotifyListViewDataSetChanged();
        void SetNumberOfItemsText(string text);
        void ShowItemNotFoundDialog(string title, string message, string buttonText);
        void SetRefineButtonActive(bool isActive);
        void SetDefaultsButtonActive(bool defaultPropertyValuesActive);
        void SetDefaultsButtonVisible(bool isVisible);
    }
}
