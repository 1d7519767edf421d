/*
 * Drives the observation screens: the observation view, its item list and its property list, each
 * tracked in its own slot while the platform has it resumed. Lifecycle callbacks fill and clear
 * those slots, and actions such as navigation, barcode scans, searches and subitem changes check a
 * slot before using its view. Most state lives in the sheet item loader from the base presenter.
 * The presenter changes the selected item there, saves and loads property values, and then has
 * whichever views are active redraw. NavigateToItem is the usual route for changing the current
 * item, and it validates and saves the old item before it switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class ObservationPresenter : ObservationPresenterBase, IObservationPresenter
    {
        #region Constructor

        public ObservationPresenter(string contextId) : base(contextId)
        {
        }

        #endregion

        #region Properties

        public SheetPropertyView[] Properties => SheetItemLoader.Properties;
        protected IObservationView ActiveObservationView { get; set; }
        /// <summary>
        /// Set on resume and cleared on pause or destroy, so null means no item list is on screen.
        /// </summary>
        protected IObservationItemsView ActiveObservationItemsView { get; private set; }
        protected IObservationPropertiesView ActiveObservationPropertiesView { get; private set; }

        #endregion

        #region EventHandlers

        /// <summary>
        /// A true result allows leaving; any value error on the current item keeps the user here.
        /// </summary>
        public bool OnLeave() => !CurrentItemHasValueErrors();

        public void OnCreateObservationItemsView(IObservationItemsView view)
        {
            Log.Debug(m => m("OnCreateObservationItemsView"));
            // Clears the selection so the next list load picks a valid item through
            // EnsureValidListViewSheetItemIsSelected.
            SheetItemLoader.SelectedListViewSheetItem = null;
        }

        public void OnCreateObservationView(IObservationView view)
        {
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            InitializeSheetIfNeeded(view);
        }

        private void InitializeSheetIfNeeded(IObservationView view)
        {
            // Reinitializes the loader only when no sheet is loaded or the view asks for a
            // different sheet, so going back to the same sheet keeps the data already loaded.
            if (Sheet == null || Sheet.SheetId != view.SheetId)
            {
                SheetItemLoader.InitializeForSheetId(view.UserId, view.SheetId);
            }
        }

        public void OnResumeObservationView(IObservationView view)
        {
            Log.Debug(m => m("OnResumeObservationView"));
            // Create and resume can both come first, so both make sure a loader exists before
            // using it.
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
            InitializeSheetIfNeeded(view);
            ActiveObservationView = view;

            view.SetTitleAndSubtitle(GetSheetDisplayName(Sheet), GetSheetDescription(Sheet));
            SheetItemLoader.IsOverview = false;
            try
            {
                // Items load in the background only when the list is empty or the sheet differs;
                // otherwise the view keeps the items it already shows.
                if (!SheetItemLoader.ListViewSheetItems.Any() || Sheet == null || Sheet.SheetId != view.SheetId)
                {
                    Log.Info(m => m("OnResumeObservationView - ListViewSheetItems not set, start loading async"));

                    // Captured by both callbacks: the first sets it and the completion disposes
                    // it, so the completion relies on the first callback having run.
                    ILoadingItemsDialog dialog = null;

                    // The first callback shows the loading dialog, the second loads the sheet's
                    // items, and the third receives the loaded list.
                    view.RunInBackground(() =>
                        {
                            dialog = view.ShowLoadingItemsDialog();
                        },
                        () => InitializeItemsForSheetBackgroundTask(view.SheetId),
                        listViewSheetItems =>
                        {
                            Log.Info(m => m("[InitializeItemsForSheet] finished setting items [thread: {0}]",
                                Thread.CurrentThread.ManagedThreadId));
                            view.SetItems(listViewSheetItems);
                            dialog.Dispose();

                            if (ObservationApiContext.Settings.ShowDefaultsWhenOpeningSheet && IsSubitemsSupported)
                            {
                                view.OpenDefaultsDialog();
                            }
                        }
                    );
                }
            }
            catch (Exception e)
            {
                Log.Error(m => m("OnResumeObservationView error"), e);
                // Rethrown after logging so the caller still sees the failure.
                throw;
            }

            // Reconnects the scanner only when the last connect attempt succeeded, which avoids
            // repeating a failed connect on every resume.
            if (ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess)
            {
                ConnectBluetoothScanner();
            }

            Log.Info(m => m("Observation view resumed for sheet '{0}'. [{1}]", Sheet.DisplayName,
                Thread.CurrentThread.ManagedThreadId));
        }

        public void OnPauseObservationView(IObservationView view)
        {
            // Edits are read back from the view before they are persisted, so unsaved field input
            // is stored too.
            view.UpdatePropertyValues();
            SheetItemLoader.PersistPropertyValues();

            // Pausing always releases the scanner; resume reconnects it if the last attempt had
            // succeeded.
            DisconnectBluetoothScanner();
        }

        public void OnDestroyObservationView(IObservationView view)
        {
            ActiveObservationView = null;
            // After destroy, any call that reaches the loader needs a new OnCreate or OnResume
            // first.
            ObservationApiContext.CleanupSheetItemLoader();
        }

        public void OnObservationViewReturnedFromOverview(IRefinableView view)
        {
            SheetItemLoader.IsOverview = false;

            if (view == null) throw new ArgumentNullException(nameof(view));
            // Restores the refined list from the loader with index 0 and false, without reloading
            // from storage.
            view.OnRefineItemsFinished(SheetItemLoader.RefinedListViewSheetItems, 0, false);
        }

        public void OnListViewSheetItemClick(IObservationItemsView view, ListViewSheetItem item)
        {
            NavigateToItem(ActiveObservationView, item);
        }

        public void OnResumeObservationItemsView(IObservationItemsView view)
        {
            ActiveObservationItemsView = view;
            view.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            view.SetDefaultsButtonActive(DefaultPropertyValuesActive);
            view.SetDefaultsButtonVisible(IsSubitemsSupported);
        }

        public void OnPauseObservationItemsView(IObservationItemsView view)
        {
            Log.Debug(m => m("OnPauseObservationItemsView"));
            // The expected order is resume, pause, destroy; a pause with the slot already empty is
            // logged but still harmless.
            if (ActiveObservationItemsView == null)
            {
                Log.Warn(m => m("ActiveObservationItemsView already cleared"));
            }

            ActiveObservationItemsView = null;
        }

        public void OnDestroyObservationItemsView(IObservationItemsView view)
        {
            Log.Debug(m => m("OnDestroyObservationItemsView ({0})", LogUtils.ToDisplayString(view.SheetId)));
            // A destroy that arrives without an earlier pause is logged, and the slot is cleared
            // anyway.
            if (ActiveObservationItemsView != null)
            {
                Log.Warn(m => m("ActiveObservationItemsView not yet cleared"));
            }

            ActiveObservationItemsView = null;
        }

        public void OnResumeObservationPropertiesView(IObservationPropertiesView view)
        {
            Log.Debug(m => m("OnResumeObservationPropertiesView"));
            ActiveObservationPropertiesView = view;
            // Without a selected item there are no property rows to show yet.
            if (SheetItemLoader.SelectedListViewSheetItem != null)
            {
                RefreshPropertiesList();
            }
        }

        public void OnPauseObservationPropertiesView(IObservationPropertiesView view)
        {
            Log.Debug(m => m("OnPauseObservationPropertiesView"));
            ActiveObservationPropertiesView = null;
        }


        #endregion

        #region Navigation

        #region Private

        public void NavigateToNextObservationItem()
        {
            // Guards against an empty refined list before asking the loader for the next item.
            if (SheetItemLoader.RefinedListViewSheetItems.Any())
            {
                NavigateToItem(ActiveObservationView, SheetItemLoader.GetNextItemListViewSheetItem());
            }
            else
            {
                Log.Warn(m => m("NavigateToNextObservationItem - trying to navigate in an empty sheetitem list"));
            }
        }

        public void NavigateToPreviousObservationItem()
        {
            if (SheetItemLoader.RefinedListViewSheetItems.Any())
            {
                NavigateToItem(ActiveObservationView, SheetItemLoader.GetPreviousItemListViewSheetItem());
            }
            else
            {
                Log.Warn(m => m("NavigateToPreviousObservationItem - trying to navigate in an empty sheetitem list"));
            }
        }

        /// <summary>
        /// The null-conditional yields null when no view is active, and == true turns that into
        /// false.
        /// </summary>
        protected override bool HideKeyboardImpl() => ActiveObservationView?.HideKeyboardAndClearFocus() == true;

        public void OnAfterListViewSheetItemsSet(IObservationItemsView view)
        {
            // Copied into a local so a concurrent pause cannot null it between the check and its
            // use.
            var observationView = ActiveObservationView;
            if (observationView == null)
            {
                Log.Warn(m => m("OnAfterListViewSheetItemsSet - active observation view is null"));
                return;
            }

            SheetItemLoader.EnsureValidListViewSheetItemIsSelected();
            if (SheetItemLoader.SelectedListViewSheetItem != null)
            {
                // Uses the default save = true, so value errors on the old item block this
                // navigation.
                NavigateToItem(observationView, SheetItemLoader.SelectedListViewSheetItem);
            }
            var numberOfItems = SheetItemLoader.RefinedListViewSheetItems?.Count ?? 0;
            SetNumberOfItemsText(view, numberOfItems);
        }

        public void OnAfterReloadListViewSheetItems(IObservationItemsView view, IObservationView observationView)
        {
            if (SheetItemLoader == null) throw new ApplicationException("SheetItemLoader is null");
            if (observationView == null) throw new ArgumentNullException(nameof(observationView));

            // Takes the view passed in as the active one, because a reload can arrive before
            // resume has set it.
            ActiveObservationView = observationView;

            SheetItemLoader.EnsureValidListViewSheetItemIsSelected();
            if (SheetItemLoader.SelectedListViewSheetItem != null)
            {
                // save is false, so the old item is not validated and the view's field values are
                // not read back; stored values are still persisted.
                NavigateToItem(observationView, SheetItemLoader.SelectedListViewSheetItem, false);
            }

            SetNumberOfItemsText(view, SheetItemLoader.RefinedListViewSheetItems.Count);
        }

        private void SetNumberOfItemsText(IObservationItemsView view, int numberOfItems)
        {
            var itemsString = "";
            var itemsDisplayValue = Translator.Translate("items", false);
            var subitemsDisplayValue = Translator.Translate("subitems", false);

            // Example: with Both selected, subitems supported and 12 refined entries, the text
            // reads "12 items & subitems" in translated words; with Both but no subitem support it
            // falls through to "12 items".
            if (SheetItemLoader.ItemRefinement == ItemRefinement.Both && IsSubitemsSupported)
            {
                itemsString = string.Format("{0} & {1}", itemsDisplayValue, subitemsDisplayValue);
            }
            else if (SheetItemLoader.ItemRefinement == ItemRefinement.Subitems)
            {
                itemsString = subitemsDisplayValue;
            }
            else
            {
                itemsString = itemsDisplayValue;
            }


            // The count shown is always the loader's current refined list size.
            view.SetNumberOfItemsText(string.Format("{0} {1}", SheetItemLoader.RefinedListViewSheetItems.Count,
                itemsString));
        }

        public void OnResignActivation()
        {
            Log.Info(m => m("ObservationPresenter - OnResignActivation"));

            // Does the same save and scanner disconnect as a pause, after hiding the keyboard, so
            // nothing typed is lost when the app goes to the background.
            if (ActiveObservationView != null && SheetItemLoader != null)
            {
                HideKeyboard();
                OnPauseObservationView(ActiveObservationView);
            }
        }

        public string ItemNavigationDisplayValueForCurrentItem()
        {
            var item = SelectedListViewSheetItem.Item;
            var displayValue = item.DisplayValue;
            // Example: display value "Tree 4" with barcode "123" gives "Tree 4 (123)"; with no
            // barcode only "Tree 4".
            if (!string.IsNullOrEmpty(item.Barcode))
            {
                return string.Format("{0} ({1})", displayValue, item.Barcode);
            }

            return displayValue;
        }

        #endregion

        #endregion

        #region Private members

        private void RefreshActiveObservationItemsView()
        {
            var activeItemsView = ActiveObservationItemsView;
            if (activeItemsView != null)
            {
                // Redraws the item list so markers for the item just left reflect the values that
                // were saved.
                activeItemsView.NotifyListViewDataSetChanged();
            }
            else
            {
                Log.Warn(m => m("RefreshActiveObservationItemsView - active observation items view not set"));
            }
        }

        public void NavigateToGridOverview(IObservationView view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            // The overview opens only when the current item has no value errors; otherwise nothing
            // happens here.
            if (!CurrentItemHasValueErrors())
            {
                view.OpenObservationOverviewForCurrentSheet();
            }
        }

        #endregion

        #region Refine

        protected override void UpdateRefineButtonText()
        {
            var observationView = ActiveObservationView;
            if (observationView != null)
            {
                // Sets the refine button's active state from the loader's refinement flag.
                observationView.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
            }
            else
            {
                Log.Warn(m => m("active observation view not set"));
            }
        }

        #endregion

        protected override void AfterSubitemDeletedImpl(ObservationSheetItemsLoader.SubitemActionResult deleteResult)
        {
            var observationView = ActiveObservationView;
            if (observationView != null)
            {
                // Moves to the entry the delete result names, which keeps a valid selection after
                // the removed subitem is gone.
                NavigateToItem(observationView, deleteResult.ListViewSheetItem);
            }
            else
            {
                Log.Warn(m => m("active observation view not set"));
            }
        }

        protected override void AfterSubitemUpdatedImpl(ObservationSheetItemsLoader.SubitemUpdateResult result)
        {
            var observationView = ActiveObservationView;
            if (observationView != null)
            {
                // The changed range is reported first, so the list holds the updated entries
                // before navigation selects one.
                observationView.NotifyItemsChanged(result.StartIndex, result.UpdatedListViewSheetItems);

                NavigateToItem(observationView, result.UpdatedListViewSheetItem);
            }
            else
            {
                Log.Warn(m => m("active observation view not set"));
            }
        }

        protected override void AfterSubitemAddedImpl(ObservationSheetItemsLoader.SubitemActionResult result)
        {
            var observationView = ActiveObservationView;

            if (observationView != null)
            {
                // A negative index means nothing was inserted into the refined list, so there is
                // neither a notification nor a navigation.
                if (result.Index >= 0)
                {
                    observationView.NotifyItemInserted(SheetItemLoader.RefinedListViewSheetItems, result.Index,
                        () =>
                        {
                            // Runs only after the view has processed the insert, so the new entry
                            // exists in the list when it is selected.
                            NavigateToItem(observationView, result.ListViewSheetItem);
                        }
                    );
                }
            }
            else
            {
                Log.Warn(m => m("active observation view not set"));
            }
        }

        public List<SheetItem> SheetItems => SheetItemLoader.SheetItems;
        public List<Item> Items => SheetItemLoader.Items;

        public string GetSubtitleText(IObservationItemsView view, Item selectedItem)
        {
            User user;
            // The database context is disposed before formatting, so only the user fetched here is
            // used.
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                user = dbContext.GetUser(view.UserId);
            }

            return string.Format("{0}, {1}", user.Username, selectedItem.DisplayValue);
        }

        protected override void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog,
            ListViewSheetItem item)
        {
            if (ActiveObservationView != null)
            {
                NavigateToItem(ActiveObservationView, item);
            }

            // The dialog closes even when no observation view is active and no navigation took
            // place.
            dialog.CloseDialog();
        }

        public bool CanLeaveObservationView()
        {
            return !CurrentItemHasValueErrors();
        }

        /// <summary>
        /// Central item switch: validates and saves the old item, then selects, loads and shows the
        /// new one. Callers pass save = false only when the view's current field values should not
        /// be validated or read back.
        /// </summary>
        public void NavigateToItem(IObservationView view, ListViewSheetItem listViewSheetItem, bool save = true)
        {
            if (listViewSheetItem == null)
                throw new ArgumentNullException(nameof(listViewSheetItem));
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            if (SheetItemLoader == null)
                throw new NullReferenceException("SheetItemLoader is null");

            Log.Debug(m => m("NavigateToItem - navigating to item '{0}'...", listViewSheetItem.Item.DisplayValue));
            using (LogUtils.TimedDebugLog(Log,
                ms => $"NavigateToItem - navigated to item {listViewSheetItem.Item.DisplayValue} in {ms} ms"))
            {
                // Leaving an item with value errors is refused, and the selection stays where it
                // was.
                if (save && CurrentItemHasValueErrors())
                {
                    return;
                }

                if (save)
                {
                    view.UpdatePropertyValues();
                }

                // Resets the details pager to the first property so the new item's display starts
                // at the top.
                view.JumpToFirstPropertyView();
                // Persisting happens while the old item is still selected, before the selection
                // changes.
                SheetItemLoader.PersistPropertyValues();
                RefreshActiveObservationItemsView();
                SheetItemLoader.SelectedListViewSheetItem = listViewSheetItem;
                // The layout is chosen after the selection changes, because it depends on whether
                // the new item is a parent.
                ShowCorrectPropertiesForSelectedItem(view);
                // Values load before the view and property list refresh, so both show the new
                // item's data.
                SheetItemLoader.LoadPropertyValuesForCurrentItem(view.UserId);
                SheetItemLoader.LoadPhotosForCurrentItem(false);
                view.SelectedListViewSheetItemChanged(listViewSheetItem);
                RefreshPropertiesList();
            }
        }

        protected override void ShowCorrectPropertiesForSelectedItem()
        {
            ShowCorrectPropertiesForSelectedItem(ActiveObservationView);
        }

        private void ShowCorrectPropertiesForSelectedItem(IObservationView view)
        {
            // No selection and parent items use the item layout; any other selected entry is
            // treated as a subitem.
            if (SheetItemLoader.SelectedListViewSheetItem == null ||
                SheetItemLoader.SelectedListViewSheetItem.Item.IsParentItem)
            {
                view.ShowItemProperties();
            }
            else
            {
                view.ShowSubitemProperties();
            }
        }

        protected virtual PropertyValue CreateNewPropertyValue(string userId, string itemId, string propertyId,
            string observationRoundId)
        {
            return SheetItemLoader.CreateNewPropertyValue(userId: userId, itemId: itemId,
                propertyId: propertyId, observationRoundId: observationRoundId);
        }

        public void JumpToBarcodeMatch(IObservationItemsView view, string barcode)
        {
            // Only exact barcode matches within the refined list count, so items hidden by the
            // current refinement are never found.
            var foundListViewItems = SheetItemLoader.RefinedListViewSheetItems
                .Where(i => i.Item.Barcode == barcode)
                .ToList();

            if (!foundListViewItems.Any())
            {
                view.ShowItemNotFoundDialog("Scan barcode", $"No item found with barcode '{barcode}'", "OK");
                return;
            }

            // A single match navigates directly; several matches (for example two subitems sharing
            // a barcode) open a selection dialog for the user.
            if (foundListViewItems.Count == 1)
            {
                NavigateToItem(ActiveObservationView, foundListViewItems[0]);
                return;
            }

            ActiveObservationView.ShowItemSelectionDialog(foundListViewItems, barcode);
        }

        public void UpdateListViewProperyItem(IObservationPropertiesView view, string propertyId)
        {
            var item = SheetItemLoader.ListViewPropertyItems
                .FirstOrDefault(p => p.Property.PropertyId == propertyId);
            // An unknown property id is ignored silently.
            if (item == null)
                return;

            SheetItemLoader.UpdateSingleListViewPropertyItem(item);

            view.RefreshProperty(item);
        }

        private void RefreshPropertiesList()
        {
            // The loader is rebuilt even with no properties view on screen, so a later resume
            // shows current rows.
            SheetItemLoader.RefreshPropertiesList();
            if (ActiveObservationPropertiesView != null)
            {
                ActiveObservationPropertiesView.SetItems(SheetItemLoader.ListViewPropertyItems);
            }
        }

        public void RefreshPropertyListItem(string propertyId)
        {
            if (ActiveObservationPropertiesView != null)
            {
                UpdateListViewProperyItem(ActiveObservationPropertiesView, propertyId);
            }
        }

        protected override void RefreshViewsAfterPhotosChangedImpl()
        {
            RefreshViewsForCurrentItem();
        }

        private void RefreshViewsForCurrentItem()
        {
            var observationView = ActiveObservationView;
            if (observationView != null)
            {
                observationView.RefreshDetailsView();
            }
            else
            {
                Log.Warn(m => m("RefreshViewsForCurrentItem - ActiveObservationView not set, data has not been refreshed"));
            }

            RefreshPropertiesList();
        }

        public void NavigateToProperty(ListViewPropertyItem listViewPropertyItem)
        {
            var view = ActiveObservationView;
            if (view != null)
            {
                // Array.IndexOf gives -1 when the item is not in the loader's current array, and
                // that value is passed on unchanged.
                var index = Array.IndexOf(SheetItemLoader.ListViewPropertyItems, listViewPropertyItem);
                view.NavigateToPropertyIndex(index);
            }
            else
            {
                Log.Warn(m => m("NavigateToProperty - active observation items view not set"));
            }
        }

        public void JumpToNextMatch(IObservationItemsView view, string searchTerm)
        {
            // Blank or whitespace search terms are ignored without any message.
            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                var match = FindNextListViewSheetItemsMatch(searchTerm);
                if (match == null)
                {
                    view.ShowItemNotFoundDialog("Search", $"No item found matching '{searchTerm}'", "OK");
                    return;
                }

                NavigateToItem(ActiveObservationView, match);
            }
        }

        protected override void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed)
        {
            ActiveObservationView.ShowFullScreenImage(photoId: photoId, photoPath: photoPath,
                deleteAllowed: deleteAllowed);
        }

        protected override void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction)
        {
            if (ActiveObservationView != null)
            {
                ActiveObservationView.ShowBluetoothErrorMessage(message, actionText, buttonAction);
            }
        }

        protected override void OnBluetoothDeviceDisconnected()
        {
            if (ActiveObservationView != null)
            {
                ActiveObservationView.OnBluetoothDeviceDisconnected();
            }
        }

        protected override void OnBluetoothDeviceConnected(ObservationBluetoothDevice device)
        {
            if (ActiveObservationView != null)
            {
                ActiveObservationView.OnBluetoothDeviceConnected(device);
            }
        }

        protected override void JumpToBarcodeMatch(string scannedValue)
        {
            var view = ActiveObservationItemsView;
            // A scanned barcode is only acted on while the item list is active; otherwise the scan
            // is dropped.
            if (view != null)
            {
                JumpToBarcodeMatch(view, scannedValue);
            }
        }

        protected override void ShowCurrentItemValueErrorsMessageToUser(string title, string message)
        {
            ActiveObservationView.ShowMessageToUser(title, message);
        }

        protected override void SetDefaultsButtonActive(bool isActive)
        {
            if (ActiveObservationView != null)
            {
                ActiveObservationView.SetDefaultsButtonActive(isActive);
            }
        }

        protected override void OnPropertyValueScanned(string scannedValue)
        {
            // Scanned property values are dropped when no observation view is active.
            ActiveObservationView?.OnPropertyValueScanned(scannedValue);
        }

        public void OpenDefaultDialog()
        {
            if (ActiveObservationView != null)
            {
                ActiveObservationView.OpenDefaultsDialog();
            }
        }
    }
}
