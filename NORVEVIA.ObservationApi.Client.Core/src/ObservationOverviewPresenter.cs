/*
 * Drives an overview screen of sheet items, passing data and events between one view and the
 * shared SheetItemLoader. On create, the loader is made if missing, reinitialized when the sheet
 * changed, and its cache is cleared. On resume, the view becomes ActiveObservationOverviewView and
 * IsOverview is set. Items are then either loaded in the background or taken from the already
 * refined list, and the Bluetooth scanner reconnects if the last attempt succeeded. Pause
 * disconnects the scanner and destroy clears the active view. Search, barcode scans and selection
 * dialogs all select an item in the loader and jump the view to its index in
 * RefinedListViewSheetItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using static NORVEVIA.ObservationApi.Client.Core.ObservationSheetItemsLoader;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationOverviewPresenter : ObservationPresenterBase, IObservationOverviewPresenter
    { 
        /// <summary>
        /// Set on resume and cleared on destroy. Overrides called from the base class forward to it
        /// only when it is set, so events that arrive while no view is active are dropped or only
        /// logged.
        /// </summary>
        protected IObservationOverviewView ActiveObservationOverviewView { get; private set; }

        /// <summary>
        /// Null while the sort order is Default, even if a sort property id is still stored, so
        /// callers get an id only when a real sort is active.
        /// </summary>
        public string SortedPropertyId
        {
            get
            {
                if (SheetItemLoader.SortOptions.SortOrder != SortOrder.Default)
                {
                    return SheetItemLoader.SortOptions.SortPropertyId;
                }

                return null;
            }
        }

        public ObservationOverviewPresenter(string contextId) : base(contextId) { }

        public ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item)
        {
            return SheetItemLoader.GetObservationOverviewItemValues(properties, item);
        }

        /// <summary>
        /// Keeps the loader's property order, not the order of view.PropertyIds. Ids the loader
        /// doesn't know are silently left out.
        /// </summary>
        public void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            var propertiesForView = SheetItemLoader.Properties
                .Where(p => view.PropertyIds.Contains(p.PropertyId)).ToList();

            var valuesForView = GetValuesForPropertiesForView(propertiesForView);

            view.SetProperties(propertiesForView, valuesForView);
        }

        /// <summary>
        /// Builds one entry per row of RefinedListViewSheetItems in the same order, so entry i
        /// lines up with row i of the list.
        /// </summary>
        private List<ObservationOverviewItem> GetValuesForPropertiesForView(List<SheetPropertyView> propertiesForView)
        {
            var allValues = new List<ObservationOverviewItem>();

            foreach (var listViewSheetItem in SheetItemLoader.RefinedListViewSheetItems)
            {
                var observationOverviewItem = CreateObservationOverviewItem(listViewSheetItem, propertiesForView);
                allValues.Add(observationOverviewItem);
            }
            return allValues;
        }
        
        /// <summary>
        /// Same filtering as GetPropertiesAndValuesForObservationOverviewValuesView, plus the sort
        /// property id, resolved the same way as SortedPropertyId.
        /// </summary>
        public void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
        {
            var propertiesForView = SheetItemLoader.Properties
                .Where(p => view.PropertyIds.Contains(p.PropertyId)).ToList();

            var valuesForView = GetValuesForPropertiesForView(propertiesForView);

            string sortOrderPropertyId = null;
            if (SheetItemLoader.SortOptions.SortOrder != SortOrder.Default)
            {
                sortOrderPropertyId = SheetItemLoader.SortOptions.SortPropertyId;
            }

            view.RefreshValuesForView(valuesForView, sortOrderPropertyId);
        }

        /// <summary>
        /// Copies only the id and the parent and subitem flags. ObservationOverviewValues is
        /// created empty, with capacity sized to the property count, and nothing here fills it.
        /// </summary>
        private static ObservationOverviewItem CreateObservationOverviewItem(
            ListViewSheetItem listViewSheetItem, List<SheetPropertyView> propertiesForView)
        {
            return new ObservationOverviewItem
            {
                ItemId = listViewSheetItem.Item.ItemId,
                IsParentItem = listViewSheetItem.Item.IsParentItem,
                IsSubitem = listViewSheetItem.Item.IsSubitem,
                ObservationOverviewValues = new List<ObservationOverviewValue>(propertiesForView.Count)
            };
        }

        /// <summary>
        /// Blank or whitespace terms do nothing. A miss shows a dialog and leaves the current
        /// selection unchanged.
        /// </summary>
        public void JumpToNextMatch(IObservationOverviewView view, string searchTerm)
        {
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                var match = FindNextListViewSheetItemsMatch(searchTerm);
                if (match == null)
                {
                    view.ShowItemNotFoundDialog("Search", $"No item found matching '{searchTerm}'", "OK");
                }
                else
                {
                    NavigateToObservationOverviewViewItem(view, match);
                }
            }
        }
        
        public void LoadPropertyValuesForItemRange(IObservationOverviewView view,
            int firstVisisbleItemPosition, int lastVisibleItemPosition)
        {
            // Widens the visible range by 10 rows on each side, clamped to the list. For example,
            // with positions 5 to 12 and 100 items it loads 0 to 22.
            var visibleItemRange = lastVisibleItemPosition - firstVisisbleItemPosition;

            var prePreloadPosition = Math.Max(firstVisisbleItemPosition - 10, 0);
            var postPreloadPosition = Math.Min(
                lastVisibleItemPosition + 10, SheetItemLoader.RefinedListViewSheetItems.Count - 1);

            // The clamped end falls before the start when the list is shorter than the visible
            // positions. Example: 15 items and positions 30 to 40 give post 14 and pre 20, so pre
            // becomes max(14 - 10 - 10, 0) = 0 and rows 0 to 14 load. With an empty list, post is
            // -1 and the range passed is 0 to -1.
            if (postPreloadPosition < prePreloadPosition)
            {
                // you really scrolled too fast
                prePreloadPosition = Math.Max(postPreloadPosition - visibleItemRange - 10, 0);
            }

            SheetItemLoader.LoadPropertyValuesAndPhotosForItems(view, prePreloadPosition, postPreloadPosition);
        }

        public void OnCreateObservationOverviewView(IObservationOverviewView view)
        {
            // The loader must exist before InitializeSheetIfNeeded and ClearCache call into it.
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();

            InitializeSheetIfNeeded(view);

            SheetItemLoader.ClearCache();
            
            Log.Debug(m => m("OnCreateObservationOverviewView"));
        }

        public void OnDestroyObservationOverviewView(IObservationOverviewView view)
        {
            Log.Debug(m => m("OnDestroyObservationOverviewView"));

            // After this, overrides that forward to the active view become no-ops until the next
            // resume.
            ActiveObservationOverviewView = null;
        }

        public void OnPauseObservationOverviewView(IObservationOverviewView view)
        {
            DisconnectBluetoothScanner();
        }

        public void OnResumeObservationOverviewView(IObservationOverviewView view, string selectedItemId)
        {
            Log.Debug(m => m("OnResumeObservationOverviewView"));

            ObservationApiContext.CreateSheetItemLoaderIfNotExists();

            InitializeSheetIfNeeded(view);

            view.SetTitleAndSubtitle(GetSheetDisplayName(Sheet), GetSheetDescription(Sheet));

            // Set before items are applied, so overrides triggered during loading already reach
            // this view.
            ActiveObservationOverviewView = view;

            // RefinePresenter.CanCloseRefineDialog reads this flag to choose which refined
            // property lists must be non-empty.
            SheetItemLoader.IsOverview = true;
            try
            {
                Log.Debug(m => m("OnResumeObservationItemsView"));

                // An empty unrefined list is taken to mean the items are not loaded yet.
                // RunInBackground gets three callbacks: show the loading dialog, load the items
                // for the sheet, then apply the result and dispose the dialog.
                if (!SheetItemLoader.ListViewSheetItems.Any())
                {
                    Log.Info(m => m("OnResumeObservationItemsView - ListViewSheetItems not set, start loading async"));


                    ILoadingItemsDialog dialog = null;

                    view.RunInBackground(
                        () =>
                        {
                            dialog = view.ShowLoadingItemsDialog();
                        },
                        () => InitializeItemsForSheetBackgroundTask(view.SheetId),
                        (listViewSheetItems) =>
                        {
                            ObservationOverviewViewAfterItemsLoaded(view,
                                listViewSheetItems, 
                                selectedItemId);

                            Log.Info(m => m("[InitializeItemsForSheet] finished setting items [thread: {0}]", Thread.CurrentThread.ManagedThreadId));

                            dialog.Dispose();
                        });
                }
                else
                {
                    // Items are already present here, so the refined list is applied directly,
                    // without a dialog.
                    ObservationOverviewViewAfterItemsLoaded(view,
                        SheetItemLoader.RefinedListViewSheetItems,
                        selectedItemId);
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, so a failure here also skips the Bluetooth
                // reconnect below.
                Log.Error(m => m("OnResumeObservationItemsView error"), e);
                throw;
            }

            // Reconnects only after a previously successful connect. OnPause disconnects the
            // scanner, so each resume decides again.
            if (ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess)
            {
                ConnectBluetoothScanner();
            }
        }

        private void InitializeSheetIfNeeded(IObservationOverviewView view)
        {
            // A new or different sheet id reinitializes the loader. The same sheet keeps its
            // current loader state, including selection and refinement.
            if (Sheet == null || Sheet.SheetId != view.SheetId)
            {
                SheetItemLoader.InitializeForSheetId(view.UserId, view.SheetId);
            }
        }
        private void ObservationOverviewViewAfterItemsLoaded(
            IObservationOverviewView view, List<ListViewSheetItem> listViewSheetItems, string selectedItemId)
        {
            // The selection is applied to the loader before FindSelectedItemIndex, so the index
            // passed to SetItems reflects it. A null or empty id keeps the previous selection.
            if (!string.IsNullOrEmpty(selectedItemId))
            {
                SheetItemLoader.SetSelectedListViewSheetItem(selectedItemId);
            }

            var selectedItemIndex = FindSelectedItemIndex();

            view.SetItems(listViewSheetItems, selectedItemIndex);

            view.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);

            view.SetDefaultsButtonVisible(IsSubitemsSupported);

            view.SetDefaultsButtonActive(DefaultPropertyValuesActive);

            string searchHint;
            // The hint names subitems only when the sheet supports them, using translated terms.
            if (IsSubitemsSupported)
            {
                searchHint = $"Search {Translator.Translate("items")} & {Translator.Translate("subitems")}";
            }
            else
            {
                searchHint = $"Search {Translator.Translate("items")}";
            }

            view.SetSearchHint(searchHint);
        }

        protected override void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed)
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.ShowFullScreenImage(photoId, photoPath, deleteAllowed);
            }
        }

        protected override bool HideKeyboardImpl()
        {
            return false;
        }

        /// <summary>
        /// Ids not in the refined list are ignored. The loader selection changes even without an
        /// active view, but the row index is pushed only when a view is active.
        /// </summary>
        public void SetSelectedListViewSheetItemForOverview(string itemId)
        {
            var item = SheetItemLoader.RefinedListViewSheetItems.FirstOrDefault(i => i.Item.ItemId == itemId);
            if (item != null)
            {
                SheetItemLoader.SelectedListViewSheetItem = item;

                if (ActiveObservationOverviewView != null)
                {
                    var position = SheetItemLoader.RefinedListViewSheetItems.IndexOf(SheetItemLoader.SelectedListViewSheetItem);
                    ActiveObservationOverviewView.SetSelectedRowIndex(position);
                }
            }
        }

        protected override void UpdateRefineButtonText()
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            }
            else
            {
                Log.Warn(m => m("active observation overview view not set"));
            }
        }

        protected override void AfterSubitemDeletedImpl(SubitemActionResult deleteResult)
        {
            if (ActiveObservationOverviewView != null)
            {
                var index = SheetItemLoader.RefinedListViewSheetItems.IndexOf(deleteResult.ListViewSheetItem);

                ActiveObservationOverviewView.JumpToItem(index);
            }
            else
            {
                Log.Warn(m => m("active observation overview view not set"));
            }
        }

        protected override void AfterSubitemUpdatedImpl(SubitemUpdateResult result)
        {
            if (ActiveObservationOverviewView != null)
            {
                // The changed range starting at StartIndex is redrawn first. The jump happens only
                // if the updated item is still in the refined list; otherwise a warning is logged.
                ActiveObservationOverviewView.NotifyItemsChanged(result.StartIndex, result.UpdatedListViewSheetItems);

                var index = RefinedListViewSheetItems.IndexOf(result.UpdatedListViewSheetItem);
                if (index >= 0)
                {
                    ActiveObservationOverviewView.JumpToItem(index);
                }
                else
                {
                    Log.Warn(m => m("updated item index not found"));
                }
            }
            else
            {
                Log.Warn(m => m("active observation overview view not set"));
            }
        }

        protected override void AfterSubitemAddedImpl(SubitemActionResult result)
        {
            // Captured in a local, so the insert callback uses this same view even if the active
            // view is cleared or replaced before the callback runs.
            var observationOverviewView = ActiveObservationOverviewView;
            if (observationOverviewView != null)
            {
                // A negative index skips the notification with no log entry.
                if (result.Index >= 0)
                {
                    observationOverviewView.NotifyItemInserted(
                        SheetItemLoader.RefinedListViewSheetItems, 
                        result.Index, 
                        () =>
                        {
                            SetSelectedListViewSheetItemForOverview(result.ListViewSheetItem.Item.ItemId);
                            observationOverviewView.JumpToItem(result.Index);
                        }
                    );
                }
            }
            else
            {
                Log.Warn(m => m("active observation overview view not set"));
            }
        }

        /// <summary>
        /// While the current item has value errors, nothing is persisted and false is returned.
        /// Otherwise values are saved first, and then only the affected row and property are
        /// refreshed.
        /// </summary>
        public bool OnPropertyDialogClosed(int rowPosition, string propertyId)
        {
            if (CurrentItemHasValueErrors())
            {
                return false;
            }

            SheetItemLoader.PersistPropertyValues();

            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.OnPropertyDialogClosed();
                ActiveObservationOverviewView.RefreshItemAtIndex(rowPosition, propertyId);
            }
            return true;
        }

        /// <summary>
        /// The overview has no per-item property panel to update.
        /// </summary>
        protected override void ShowCorrectPropertiesForSelectedItem()
        {
            return;
        }

        protected override void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction)
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.ShowBluetoothErrorMessage(message, actionText, buttonAction);
            }
        }

        protected override void OnBluetoothDeviceDisconnected()
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.OnBluetoothDeviceDisconnected();
            }
        }

        protected override void OnBluetoothDeviceConnected(ObservationBluetoothDevice device)
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.OnBluetoothDeviceConnected(device);
            }
        }

        /// <summary>
        /// Base-class scan handling goes through the public overload, but only while a view is
        /// active.
        /// </summary>
        protected override void JumpToBarcodeMatch(string scannedValue)
        {
            if (ActiveObservationOverviewView != null)
            {
                JumpToBarcodeMatch(ActiveObservationOverviewView, scannedValue);
            }
        }

        /// <summary>
        /// Uses exact barcode equality against the refined list only. No match shows a dialog, a
        /// single match navigates, and several matches open a selection dialog listing them.
        /// </summary>
        public void JumpToBarcodeMatch(IObservationOverviewView view, string barcode)
        {
            var items = SheetItemLoader.RefinedListViewSheetItems
                .Where(i => i.Item.Barcode == barcode).ToList();

            if (!items.Any())
            {
                view.ShowItemNotFoundDialog("Scan barcode", $"No item found with barcode '{barcode}'", "OK");
            }
            else if (items.Count == 1)
            {
                NavigateToObservationOverviewViewItem(view, items[0]);
            }
            else
            {
                ActiveObservationOverviewView.ShowItemSelectionDialog(items, barcode);
            }
        }

        /// <summary>
        /// The loader selection is set before the jump. The index is taken from the refined list,
        /// which is the list the view shows.
        /// </summary>
        public void NavigateToObservationOverviewViewItem(IObservationOverviewView view, ListViewSheetItem item)
        {
            SheetItemLoader.SelectedListViewSheetItem = item;

            view.JumpToItem(SheetItemLoader.RefinedListViewSheetItems.IndexOf(item));
        }



        /// <summary>
        /// The dialog is closed even when no view is active to navigate.
        /// </summary>
        protected override void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog, ListViewSheetItem item)
        {
            if (ActiveObservationOverviewView != null)
            {
                NavigateToObservationOverviewViewItem(ActiveObservationOverviewView, item);
            }

            dialog.CloseDialog();
        }

        /// <summary>
        /// The message's callback is ReopenLastPropertyDialog, so dismissing it reopens the last
        /// property dialog.
        /// </summary>
        protected override void ShowCurrentItemValueErrorsMessageToUser(string title, string message)
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.ShowMessageToUser(title, message, ReopenLastPropertyDialog);
            }
        }

        public void ReopenLastPropertyDialog()
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.ReopenDialog();
            }
        }

        protected override void RefreshViewsAfterPhotosChangedImpl()
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.RefreshViewsAfterPhotosChangedWhenDialogIsVisisble();
            }
        }

        protected override void SetDefaultsButtonActive(bool isActive)
        {
            if (ActiveObservationOverviewView != null)
            {
                ActiveObservationOverviewView.SetDefaultsButtonActive(isActive);
            }
        }

        protected override void OnPropertyValueScanned(string scannedValue)
        {
            // Scanned values are dropped when no view is active.
            ActiveObservationOverviewView?.OnPropertyValueScanned(scannedValue);
        }
    }
}
