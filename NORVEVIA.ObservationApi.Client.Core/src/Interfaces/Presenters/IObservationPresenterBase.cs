/*
 * Declares the members shared by the observation and overview presenters. These are the current
 * sheet and its refined property sets, feature flags for item info and subitems, barcode intake by
 * intent or Bluetooth scanner, photo handling, default property values, refinement dialogs and
 * property value editing. Most actions receive the view interface they act on, so one presenter
 * can serve any view type that implements it.
 */
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IObservationPresenterBase
    {
        Sheet Sheet { get; }
        string GetDisplayValue(ListViewSheetItem item);
        string GetDescription(ListViewSheetItem item);
        SheetPropertyView GetProperty(string propertyId);
        /// <summary>
        /// Three refined property arrays are exposed: a general one and separate ones for items and
        /// for subitems.
        /// </summary>
        SheetPropertyView[] RefinedProperties { get; }
        SheetPropertyView[] RefinedItemProperties { get; }
        SheetPropertyView[] RefinedSubitemProperties { get; }

        bool IsShowItemInfoEnabled { get; }
        bool IsAddSubitemEnabled { get; }
        bool IsEditSubitemEnabled { get; }
        bool IsDeleteSubitemEnabled { get; }
        bool IsSubitemsSupported { get; }
        bool DefaultPropertyValuesActive { get; }

        /// <summary>
        /// These intent action and extra names let a platform layer recognise a barcode intent and
        /// read the barcode from it before passing it to OnBarcodeReceivedFromIntent.
        /// </summary>
        string BarcodeScanIntentAction { get; }
        string BarcodeScanIntentExtraBarcode { get; }
        void OnBarcodeReceivedFromIntent(string barcode);

        int MinimumPropertyViewWidth { get; }

        ValidateSubitemResult ValidateSubitem(IAddSubitemView view);
        /// <summary>
        /// Returns a nullable int, so null is a distinct answer from any length and callers must
        /// handle it.
        /// </summary>
        int? GetItemDisplayValueMaxLength();
        string PropertiesRefinementText { get; }

        List<ListViewSheetItem> RefinedListViewSheetItems { get; }

        void OnRefineDialogClosed(IRefinableView view);
        void OnRefineDialogCancelled();

        void CreatePhoto(PhotoIdentifier photoIdentifier);

        /// <summary>
        /// Needs both the photo view and an IPictureUtility, unlike CreatePhoto, which takes only a
        /// PhotoIdentifier.
        /// </summary>
        void DeletePhoto(IPropertyPhotoView view, IPictureUtility pictureUtility, string photoId);

        void OnAfterPictureTaken();
        List<Photo> GetPhotosForProperty(string propertyId);
        string GetShowItemInfoMenuTitle();
        void OnDefaultPropertyDialogCancelled();

        string GetAddSubitemMenuTitle();
        string GetEditSubitemMenuTitle();
        string GetDeleteSubitemMenuTitle();
        string OpenBluetoothDeviceSelectorMenuItemText { get; }
        bool ShowConnectMenuItem { get; }
        string GetConnectLastDeviceMenuItemText(string devicename);
        string SelectedBluetoothScannerMacAddress { get; }

        void OnShowItemInfoClicked(IObservationOverviewView view);
        void OnAddSubitemClicked(IHasSubitemContextMenuView view);
        void OnEditSubitemClicked(IHasSubitemContextMenuView view);
        void OnDeleteSubitemClicked(IHasSubitemContextMenuView view);
        void OnSelectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view);
        void OnConnectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view);
        ObservationBluetoothDevice GetConnectedBluetoothDevice();
        void ConnectBluetoothScanner();
        void DisconnectBluetoothScanner();

        /// <summary>
        /// ScannerScansForValue is the only settable member of this interface, so it is state that
        /// callers can change directly.
        /// </summary>
        bool ScannerScansForValue { get; set; }

        void OnCreateDefaultPropertyValuesView(IDefaultPropertyValuesView defaultPropertyValuesView);
        void CloseDefaultPropertyValuesViewIfAllowed(IDefaultPropertyValuesView view);
        void OpenRefineDialog(IRefinableView view);
        void OnAfterPictureTakenFromDialog(IPropertyPhotoView view);
        ListViewSheetItem SelectedListViewSheetItem { get; }
        string CurrentItemId { get; }
        void OnThumbnailLongPress(IPropertyPhotoView view, string photoId);
        void OnPhotoThumbnailClicked(Photo photo, IPropertyPhotoView view, IPictureUtility pictureUtility);

        /// <summary>
        /// Returns the photos as a list of lists, with one inner list per day.
        /// </summary>
        List<List<Photo>> GetPhotosGroupedByDayForProperty(string propertyId);
        void DeletePhotoMenuItemClicked(IPropertyPhotoView view, string photoId);
        void ShowFullScreenImage(string propertyId, string photoId, string photoPath);
        string GetSubitemDisplayValue(Item parentItem, Item item);
        string GetSubitemDisplayValuePrefix(string parentDisplayValue);
        void DeleteSubitem(IHasSubitemContextMenuView view);
        string GetPropertyName(SheetPropertyView property);
        void HandleSelectedItemFromDialog(IItemSelectionDialog dialog, ListViewSheetItem item);
        void OnCloseAddSubitemView(IAddSubitemView view);
        ItemExtraInfoDisplayData GetItemExtraInfoDisplayData(string itemId);
        bool HideKeyboard();
        int PropertyCountShowSearch { get; }
        string ReadOnlyNoPhotosText { get; }
        CodeTableValue[] GetCodeTableValues(string codeTableId);
        void ShowDefaultPropertyValuesOnAddSubitemView(IAddSubitemView view);
        string GetConstraintsHintText(string propertyId);
        /// <summary>
        /// Returns a bool and reports a message through the out parameter. As C# requires, every
        /// return path of an implementation must assign that message.
        /// </summary>
        bool PropertyValueChanged(TempPropertyValue propertyValue, string value, out string message);
        /// <summary>
        /// Follows the Try pattern: the bool tells whether a tempPropertyValue was found for the
        /// given item and property.
        /// </summary>
        bool TryGetPropertyValue(string itemId, string propertyId, out TempPropertyValue tempPropertyValue);
        string GetPropertyObservationRoundId(string propertyId);
        bool IsCurrentItemParentItem();
    }
}
