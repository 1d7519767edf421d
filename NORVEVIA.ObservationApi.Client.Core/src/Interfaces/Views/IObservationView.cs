/*
 * Declares the main observation view, combining the refinement, subitem context menu and Bluetooth
 * selector contracts. The presenter uses it to set titles, switch between item and subitem
 * properties, follow item changes and move to a property index. It also shows dialogs and photos,
 * runs background work, and reflects the defaults state and scanned values.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationView : IRefinableView, IHasSubitemContextMenuView, IHasBluetoothDeviceSelectorOptionView
    {
        string UserId { get; }
        string SheetId { get; }

        void SetTitleAndSubtitle(string title, string subtitle);
        void RefreshDetailsView();
        void OpenObservationOverviewForCurrentSheet();
        void UpdatePropertyValues();
        void JumpToFirstPropertyView();
        void SelectedListViewSheetItemChanged(ListViewSheetItem listViewSheetItem);
        void ShowItemProperties();
        void ShowSubitemProperties();
        void ShowItemSelectionDialog(List<ListViewSheetItem> items, string barcode);
        void OnBluetoothDeviceConnected(ObservationBluetoothDevice observationBluetoothDevice);
        void OnBluetoothDeviceDisconnected();
        void ShowFullScreenImage(string photoId, string photoPath, bool deleteAllowed);
        void OnCurrentItemChanged();
        void ShowMessageToUser(string title, string message);
        void NavigateToPropertyIndex(int index);
        bool HideKeyboardAndClearFocus();
        /// <summary>
        /// Has the same background-task shape as the overview view: a setup action, a function
        /// returning TResult, and an action that receives that result.
        /// </summary>
        void RunInBackground<TResult>(System.Action preExecute, System.Func<TResult> backgroundTask, System.Action<TResult> postExecute);
        ILoadingItemsDialog ShowLoadingItemsDialog();
        void SetItems(List<ListViewSheetItem> listViewSheetItems);
        void OpenDefaultsDialog();
        void SetDefaultsButtonActive(bool isActive);
        void SetDefaultsButtonVisible(bool isVisible);
        void OnPropertyValueScanned(string scannedValue);
    }
}
