/*
 * Declares the view side of the subitem context menu: opening the add dialog, confirming deletion,
 * and notifying list changes by index.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IHasSubitemContextMenuView
    {
        /// <summary>
        /// The item parameter defaults to null, so omitting it passes only the parent item.
        /// </summary>
        void OpenAddSubitemsDialog(Item parentItem, Item item = null);
        void ShowConfirmDeleteSubitemDialog(string title, string message, string positiveButtonText,
            string negativeButtonText);
        void NotifyItemRefinementChanged();
        void NotifyItemInserted(List<ListViewSheetItem> items, int index, System.Action onAfterInsertedAction);
        void NotifyItemsChanged(int index, List<ListViewSheetItem> items);
        void NotifyItemRemoved(List<ListViewSheetItem> items, int index, System.Action onAfterRemovedAction);
    }
}
