/*
 * Declares the grid overview view, combining the refinement, subitem context menu and Bluetooth
 * selector contracts. The presenter drives it with item lists, row-loading callbacks, jumps and
 * selection, dialogs, full-screen photos, the defaults button state and scanned values. It can
 * also run work through RunInBackground.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationOverviewView : IRefinableView, IHasSubitemContextMenuView, IHasBluetoothDeviceSelectorOptionView
    {
        string UserId { get; }
        int SelectedItemIndex { get; }
        string SheetId { get; }
        
        void SetItems(List<ListViewSheetItem> items, int selectedItemIndex);
        void SetTitleAndSubtitle(string title, string subtitle);
        /// <summary>
        /// Reports a loaded range by its first and last visible starts, plus the indexes of the
        /// items that were loaded.
        /// </summary>
        void ItemsLoaded(int firstVisibleItemStart, int lastVisisbleItemStart, List<int> itemIndexes);
        void ItemLoadedAtIndex(int index);
        void RefreshItemAtIndex(int index, string propertyId);
        void ShowMessageToUser(string title, string message);
        void ShowItemNotFoundDialog(string title, string message, string buttonText);
        void JumpToItem(int itemIndex);
        void SetSearchHint(string hintText);
        void SetSelectedRowIndex(int itemIndex);
        void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode);
        void OpenItemInfoDialog(string contextId, string itemId);
        void ReopenDialog();
        void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice);
        void OnBluetoothDeviceDisconnected();
        /// <summary>
        /// Takes a setup action, a background function that returns a TResult, and a follow-up
        /// action that accepts that TResult.
        /// </summary>
        void RunInBackground<TResult>(System.Action preExecute, System.Func<TResult> backgroundTask, System.Action<TResult> postExecute);
        ILoadingItemsDialog ShowLoadingItemsDialog();
        void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed);
        void OnPropertyDialogClosed();
        void RefreshViewsAfterPhotosChangedWhenDialogIsVisisble();
        void SetDefaultsButtonActive(bool isActive);
        void SetDefaultsButtonVisible(bool isVisible);
        void OnPropertyValueScanned(string scannedValue);
    }
}
