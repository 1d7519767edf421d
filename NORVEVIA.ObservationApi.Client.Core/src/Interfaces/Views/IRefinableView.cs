/*
 * Declares a view that can be refined. It opens sort and refine dialogs, shows messages, and
 * receives the refined items, the selected index and whether properties were refreshed.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IRefinableView
    {
        ISortingItemsDialog ShowSortingItemsDialog();
        void OpenRefineDialog();
        void ShowMessageToUser(string title, string message, System.Action positiveButtonAction);
        void OnRefineItemsFinished(List<ListViewSheetItem> sortedListViewSheetItems, int selectedItemIndex,
            bool propertiesHaveBeenRefreshed);
        void SetRefineButtonActive(bool isActive);
        void OnSelectedPropertiesHaveChanged();
    }
}
