/*
 * Provides the shared presenter logic for observation screens: it reads sheet, selection, property
 * and photo state through the context's sheet item loader, forwards view events to it, and leaves
 * platform work to abstract hooks that subclasses implement. Property edits are checked by a
 * validator strategy chosen by property type, and the HasErrors flag stored on each value then
 * blocks leaving the item. Subitems are numbered, validated against the database and created,
 * updated or deleted through the loader, with each result passed to a subclass hook. Refinement,
 * default property values, photo download and the Bluetooth scanner each keep a little state in
 * fields here that is set and cleared in a fixed order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Validators;
using Norvevia.LogManager.DataTransferObjects;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    /// <summary>
    /// Every selection, sheet and refinement member reads through
    /// ObservationApiContext.SheetItemLoader, so that state lives on the context rather than on
    /// this instance; subclasses supply the abstract hooks for dialogs, refreshes and scanner
    /// events.
    /// </summary>
    public abstract class ObservationPresenterBase : PresenterBase, IObservationPresenterBase
    {
        public ObservationPresenterBase(string contextId) : base(contextId)
        {
            
        }

        /// <summary>
        /// Matches a three-digit subitem number, optionally followed by a parenthesised count with
        /// or without one space: '007', '007 (2)' and '007(2)' match, while '07' and '0071' do not.
        /// Group 1 holds the three digits that GetNextDisplayValue parses.
        /// </summary>
        protected const string SubitemNumberRegexPattern = @"^(\d{3})((\ )?\(\d+\))?$";

        /// <summary>
        /// Hook used by CurrentItemHasValueErrors to list the properties that still hold invalid
        /// values.
        /// </summary>
        protected abstract void ShowCurrentItemValueErrorsMessageToUser(string title, string message);

        protected ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;
        public Sheet Sheet => SheetItemLoader.Sheet;
        public ListViewSheetItem SelectedListViewSheetItem => SheetItemLoader.SelectedListViewSheetItem;
        public string CurrentItemId => SheetItemLoader.SelectedItemId;
        public string SelectedBluetoothScannerMacAddress => ObservationApiContext.Settings.SelectedBluetoothScannerMacAddress;
        public string BarcodeScanIntentAction => ObservationApiContext.Settings.ScanIntentAction;
        public string BarcodeScanIntentExtraBarcode => ObservationApiContext.Settings.ScanIntentExtraBarcode;

        /// <summary>
        /// Decides what a scanned Bluetooth line means: when true it goes to OnPropertyValueScanned
        /// as a value, otherwise it is used to jump to the matching item.
        /// </summary>
        public bool ScannerScansForValue
        {
            get => ObservationApiContext.Settings.ScanForValue;
            set => ObservationApiContext.Settings.ScanForValue = value;
        }

        public int PropertyCountShowSearch => ObservationApiContext.Settings.ShowCodetableFilter;

        public CodeTableValue[] GetCodeTableValues(string codeTableId)
        {
            return SheetItemLoader.GetCodeTableValues(codeTableId);
        }

        /// <summary>
        /// Set while the default-values dialog is open so that a cancel can reload its values;
        /// cleared when the dialog closes.
        /// </summary>
        private IDefaultPropertyValuesView ActiveDefaultPropertyValuesView { get; set; }

        /// <summary>
        /// True only when no connector is connected and a scanner address has been saved, so the
        /// menu can offer to connect it; a connector that is still connecting counts as not
        /// connected here.
        /// </summary>
        public bool ShowConnectMenuItem
        {
            get
            {
                if (_connector == null || !_connector.IsConnected)
                {
                    if (!String.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Shows the connected device's name when there is one, otherwise the prompt to pick a
        /// device.
        /// </summary>
        public string OpenBluetoothDeviceSelectorMenuItemText
        {
            get
            {
                if (_connector != null && _connector.ConnectedDevice != null)
                {
                    return $"Connected with '{_connector.ConnectedDevice.BluetoothName}'";
                }

                return "Select bluetooth device";
            }
        }

        public string GetConnectLastDeviceMenuItemText(string deviceName)
        {
            return $"Connect '{deviceName}'";
        }

        public SheetPropertyView[] RefinedProperties => SheetItemLoader.RefinedProperties;

        public SheetPropertyView[] RefinedItemProperties => SheetItemLoader.RefinedItemProperties;

        public SheetPropertyView[] RefinedSubitemProperties => SheetItemLoader.RefinedSubitemProperties;

        public List<ListViewSheetItem> RefinedListViewSheetItems => SheetItemLoader.RefinedListViewSheetItems;

        /// <summary>
        /// True when at least one default value holds an original value; the defaults button is set
        /// from this after the defaults dialog closes.
        /// </summary>
        public bool DefaultPropertyValuesActive => SheetItemLoader.DefaultPropertyValues.Any(v => v.Value.OriginalValue != null);

        public int MinimumPropertyViewWidth => ObservationApiContext.Settings.MinPropertyViewWidth;

        /// <summary>
        /// Opens a short-lived database context on every call, so properties built on it, such as
        /// IsAddSubitemEnabled, query the database each time they are read.
        /// </summary>
        protected bool IsFeatureSupported(string feature)
        {
            using (DbContext context = ObservationApiContext.DbContextFactory.Create())
            {
                return context.IsFeatureSupported(feature);
            }
        }

        /// <summary>
        /// Meant to run on a background thread: it blocks that thread for a second before loading,
        /// logs start and end with the thread id, and returns the refined list the loader built.
        /// Load failures are logged and rethrown, so the caller's task faults.
        /// </summary>
        protected List<ListViewSheetItem> InitializeItemsForSheetBackgroundTask(string sheetId)
        {
            // give view some time to initialize
            Thread.Sleep(TimeSpan.FromSeconds(1));

            try
            {
                Log.Info(m => m("[InitializeItemsForSheet] start loading items [thread: {0}]", Thread.CurrentThread.ManagedThreadId));
                SheetItemLoader.InitializeItemsForSheet(sheetId);
                Log.Info(m => m("[InitializeItemsForSheet] finished loading items [thread: {0}]", Thread.CurrentThread.ManagedThreadId));

                return SheetItemLoader.RefinedListViewSheetItems;
            }
            catch (Exception ex)
            {
                Log.Error(m => m("[InitializeItemsForSheet] unable to load items [thread: {0}]",
                    Thread.CurrentThread.ManagedThreadId), ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true and shows a message when any property value of the selected item is flagged
        /// with errors; returns false when nothing is selected or the loader holds no values for
        /// the item. A true result is what keeps the user on the current item.
        /// </summary>
        protected bool CurrentItemHasValueErrors()
        {
            if (SelectedListViewSheetItem == null)
            {
                return false;
            }

            var itemId = SelectedListViewSheetItem.Item.ItemId;
            if (SheetItemLoader.TryGetItemPropertyValues(itemId, out var propertyValues))
            {
                if (propertyValues.Values.Any(x => x.HasErrors))
                {
                    Log.Debug(d => d("User tried to leave while there are still validation errors"));

                    var propertiesWithErrors = propertyValues.Values.Where(x => x.HasErrors);

                    // Builds a header plus one bulleted line per faulty property, so two bad
                    // properties give three lines; the final newline is trimmed so the message
                    // doesn't end with an empty line.
                    string errorMessage = "Properties with value errors: \n";
                    foreach (TempPropertyValue propertyWithError in propertiesWithErrors)
                    {
                        var property = GetProperty(propertyWithError.PropertyValue.PropertyId);
                        string propertyName = GetPropertyName(property);
                        errorMessage += $"\t ● {propertyName} \n";
                    }

                    errorMessage = errorMessage.TrimEnd('\n');

                    ShowCurrentItemValueErrorsMessageToUser("Error in property value(s)", errorMessage);
                    return true;
                }
            }

            Log.Debug(d => d("There are no validation errors"));
            return false;
        }

        public List<Photo> GetPhotosForProperty(string propertyId)
        {
            return SheetItemLoader.GetPhotosForItemAndProperty(SheetItemLoader.SelectedItemId, propertyId);
        }

        public bool TryGetPropertyValue(string itemId, string propertyId, out TempPropertyValue tempPropertyValue)
        {
            return SheetItemLoader.TryGetPropertyValue(itemId, propertyId, out tempPropertyValue);
        }

        /// <summary>
        /// Validates a new text value against the property's constraints through the strategy
        /// registered for its property type and stores the outcome in HasErrors, which
        /// CurrentItemHasValueErrors later reads. The message comes from the strategy. A missing
        /// property or strategy throws ApplicationException instead of returning false.
        /// </summary>
        public bool PropertyValueChanged(TempPropertyValue propertyValue, string value, out string message)
        {
            if (propertyValue == null) throw new ArgumentNullException(nameof(propertyValue));
            if (propertyValue.PropertyValue == null) throw new ArgumentException("propertyValue.PropertyValue is null", nameof(propertyValue));

            var property = GetProperty(propertyValue.PropertyValue.PropertyId);
            if (property == null)
            {
                throw new ApplicationException($"property not found (property id: '{propertyValue.PropertyValue.PropertyId}')");
            }

            var validatorStrategy = ObservationApiContext.GetValidatorStrategy(property.PropertyTypeId);
            if (validatorStrategy == null)
            {
                throw new ApplicationException($"validator not found (propertytype id: '{property.PropertyTypeId}')");
            }

            // HasErrors is written on both paths, so a value that has been corrected stops
            // blocking navigation.
            if (validatorStrategy.IsValid(value, property.Constraints, propertyValue, out message))
            {
                propertyValue.HasErrors = false;
                return true;
            }

            propertyValue.HasErrors = true;
            return false;
        }

        /// <summary>
        /// Returns an empty string when the property has no constraints, otherwise the constraints'
        /// own text.
        /// </summary>
        public string GetConstraintsHintText(string propertyId)
        {
            var constraints = GetProperty(propertyId).Constraints;

            if (constraints == null)
            {
                return string.Empty;
            }

            return constraints.ToString();
        }

        public SheetPropertyView GetProperty(string propertyId)
        {
            return SheetItemLoader.GetProperty(propertyId);
        }

        /// <summary>
        /// Throws instead of returning false when there is no selection or the selection has no
        /// item, so callers must make sure an item is selected first.
        /// </summary>
        public bool IsCurrentItemParentItem()
        {
            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("IsCurrentItemParentItem - SelectedListViewSheetItem is null");
            }

            if (SelectedListViewSheetItem.Item == null)
            {
                throw new ApplicationException("IsCurrentItemParentItem - SelectedListViewSheetItem.Item is null");
            }

            return SelectedListViewSheetItem.Item.IsParentItem;
        }

        /// <summary>
        /// Empty when every refinable property is shown, otherwise a count such as '3 / 8
        /// properties'. The total counts item properties when nothing is selected or the selection
        /// is a parent item, and subitem properties otherwise.
        /// </summary>
        public string PropertiesRefinementText
        {
            get
            {
                var text = string.Empty;

                var selectedProperties = RefinedProperties.Length;

                var allProperties = SelectedListViewSheetItem == null || SelectedListViewSheetItem.Item.IsParentItem ?
                    SheetItemLoader.RefinableItemProperties.Length :
                    SheetItemLoader.RefinableSubitemProperties.Length;

                if (selectedProperties < allProperties)
                {
                    text = $"{selectedProperties} / {allProperties} properties";
                }

                return text;
            }
        }

        // needed for refine search
        public void OpenRefineDialog(IRefinableView view)
        {
            // Clears the cancel flag and lets the loader prepare before the view shows the dialog,
            // so OnRefineDialogClosed starts from a fresh state.
            PrepareOpenRefineDialog();
            view.OpenRefineDialog();
        }

        /// <summary>
        /// Set by OnRefineDialogCancelled and cleared each time the dialog opens; while it is set,
        /// OnRefineDialogClosed does nothing because the cancel has already restored the saved
        /// refinement.
        /// </summary>
        protected bool _refineDialogHasBeenCancelled = false;

        private void PrepareOpenRefineDialog()
        {
            _refineDialogHasBeenCancelled = false;

            SheetItemLoader.PrepareOpenRefineDialog();
        }

        public void OnShowItemInfoClicked(IObservationOverviewView view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("selected list view sheet item not set");
            }

            view.OpenItemInfoDialog(ContextId, SelectedListViewSheetItem.Item.ItemId);
        }

        public void OnSelectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            view.OpenBluetoothDeviceSelectorDialog();
        }

        /// <summary>
        /// The view is only checked for null; the connect itself uses the saved scanner address.
        /// </summary>
        public void OnConnectBluetoothDeviceClicked(IHasBluetoothDeviceSelectorOptionView view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            ConnectBluetoothScanner();
        }

        /// <summary>
        /// Reads the maximum display length from the service app settings through a short-lived
        /// context, and returns null when the setting doesn't parse as an int.
        /// </summary>
        public int? GetItemDisplayValueMaxLength()
        {
            ServiceInformation serviceInformation;
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                serviceInformation = context.GetServiceInformation();
            }

            if (int.TryParse(serviceInformation.GetAppSettingValue(DataTransferObjects.AppSettingsConstants.ItemDisplayValueMaxLength), out int maxlength))
            {
                return maxlength;
            }

            return null;
        }

        /// <summary>
        /// Builds the item info in a fixed order: description, then label id, then any extra values
        /// from the loader. An unknown id gives an 'Item not found' display value with an empty
        /// list, and SingleOrDefault throws if two list entries share the id.
        /// </summary>
        public ItemExtraInfoDisplayData GetItemExtraInfoDisplayData(string itemId)
        {
            // use list to keep order
            var extraInfo = new List<ItemExtraInfoValue>();

            var listViewSheetItem = SheetItemLoader.ListViewSheetItems.SingleOrDefault(x => x.Item.ItemId == itemId);
            if (listViewSheetItem == null)
            {
                Log.Error(m => m($"GetItemExtraInfoDisplayData - item not found '{itemId}'"));
                return new ItemExtraInfoDisplayData
                {
                    DisplayValue = "Item not found",
                    ExtraInfoValues = extraInfo.ToArray()
                };
            }

            var description = GetDescription(listViewSheetItem);
            if (!string.IsNullOrEmpty(description))
            {
                extraInfo.Add(new ItemExtraInfoValue
                {
                    Key = "Description",
                    Value = description
                });
            }

            if (!string.IsNullOrEmpty(listViewSheetItem.Item.Barcode))
            {
                extraInfo.Add(new ItemExtraInfoValue
                {
                    Key = "Label ID",
                    Value = listViewSheetItem.Item.Barcode
                });
            }


            var itemExtraInfo = SheetItemLoader.GetItemExtraInfo(itemId);
            if (itemExtraInfo != null)
            {
                extraInfo.AddRange(itemExtraInfo.Values);
            }

            return new ItemExtraInfoDisplayData
            {
                DisplayValue = GetDisplayValue(listViewSheetItem),
                ExtraInfoValues = extraInfo.ToArray()
            };
        }

        public bool HideKeyboard()
        {
            return HideKeyboardImpl();
        }

        protected abstract bool HideKeyboardImpl();

        /// <summary>
        /// Suggests a number for a new subitem under the selected item's parent: sibling display
        /// values are stripped of the parent prefix, then GetNextDisplayValue picks the next
        /// number. When no number can be suggested, the dialog opens without a template item.
        /// </summary>
        public void OnAddSubitemClicked(IHasSubitemContextMenuView view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));

            if (SelectedListViewSheetItem == null)
            {
                throw new ApplicationException("selected list view sheet item not set");
            }

            var parent = SheetItemLoader.GetParentOfSelectedItem();
            if (parent == null)
            {
                throw new ApplicationException("parent not found");
            }

            // For example, parent 'A1' with children 'A1.001' and 'A1.004' gives '001' and '004',
            // so the suggestion is '005'.
            var displayValues = SheetItemLoader.GetSubitemDisplayValues(parent).Select(x => GetSubitemDisplayValue(parent.Item, x.Item));

            var newDisplayValue = GetNextDisplayValue(displayValues.ToArray());

            if (!String.IsNullOrEmpty(newDisplayValue))
            {
                view.OpenAddSubitemsDialog(parent.Item, new Item { DisplayValue = newDisplayValue });
            }
            else
            {
                view.OpenAddSubitemsDialog(parent.Item, null);
            }
        }

        /// <summary>
        /// Looks up the edited item when the view has an id, runs the overridable checks, and joins
        /// any errors into one message whose header says add or edit. An empty error list means
        /// success.
        /// </summary>
        public ValidateSubitemResult ValidateSubitem(IAddSubitemView view)
        {
            var validationErrors = new List<string>();
            var item = view.ItemId != null ? SheetItemLoader.Items.SingleOrDefault(x => x.ItemId == view.ItemId) : null;
            ValidateSubitemImpl(view, item, validationErrors);
            if (!validationErrors.Any())
            {
                return ValidateSubitemResult.Success;
            }
            var errorBuilder = new StringBuilder();
            errorBuilder.AppendLine($"Unable to {(String.IsNullOrEmpty(view.ItemId) ? "add" : "edit")} {Translator.Translate("subitem")}:");
            foreach (var error in validationErrors)
            {
                errorBuilder.AppendLine($"- {error}");
            }

            return ValidateSubitemResult.Invalid(errorBuilder.ToString());
        }

        /// <summary>
        /// Override point: subclasses can add checks to these two or replace them.
        /// </summary>
        protected virtual void ValidateSubitemImpl(IAddSubitemView view, Item originalItem, List<string> validationErrors)
        {
            ValidateSubitemDisplayValue(view, originalItem, validationErrors);
            ValidateSubitemBarcode(view, originalItem, validationErrors);
        }

        /// <summary>
        /// Skips every check when an existing item keeps its display value. Otherwise it collects
        /// all failures rather than stopping at the first: an empty entry, a value the database
        /// reports as not unique for the parent, and a calculated value longer than the maxlength
        /// app setting. The empty check reads DisplayValue, while the uniqueness and length checks
        /// read CalculatedDisplayValue.
        /// </summary>
        protected virtual void ValidateSubitemDisplayValue(IAddSubitemView view, Item originalItem, List<string> validationErrors)
        {
            if (originalItem != null && originalItem.DisplayValue == view.CalculatedDisplayValue)
            {
                return;
            }

            if (String.IsNullOrEmpty(view.DisplayValue))
            {
                validationErrors.Add($"{Translator.Translate("subitem", true)} id is required");
            }

            bool unique;
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                unique = context.IsSubitemDisplayValueUnique(view.ParentItemId, view.ItemId, view.CalculatedDisplayValue);
            }

            if (!unique)
            {
                validationErrors.Add($"{Translator.Translate("subitem", true)} id already exists");
            }

            // A second short-lived context is opened only to read the service settings for the
            // length limit.
            ServiceInformation serviceInformation;
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                serviceInformation = context.GetServiceInformation();
            }

            if (int.TryParse(serviceInformation.GetAppSettingValue(DataTransferObjects.AppSettingsConstants.ItemDisplayValueMaxLength), out int maxlength)
                && view.CalculatedDisplayValue.Length > maxlength)
            {
                validationErrors.Add($"{Translator.Translate("subitem", true)} id length must be less than or equal to {maxlength} characters");
            }
        }

        /// <summary>
        /// An unchanged label id on an existing item skips the database query; for a new item the
        /// uniqueness check runs whatever the label id holds.
        /// </summary>
        protected virtual void ValidateSubitemBarcode(IAddSubitemView view, Item originalItem, List<string> validationErrors)
        {
            if (originalItem != null && originalItem.Barcode == view.Barcode)
            {
                return;
            }

            bool unique;
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                unique = context.IsSubitemBarcodeUnique(view.ItemId, view.Barcode);
            }

            if (!unique)
            {
                validationErrors.Add("Label id already exists");
            }
        }

        /// <summary>
        /// Returns the three-digit number after the highest valid one among the names. Names that
        /// don't match the pattern are ignored, and gaps are not filled. An empty list or no
        /// matching name gives '001', and a highest value of 999 gives an empty string, which makes
        /// OnAddSubitemClicked offer no suggestion. Example: '002', '010 (3)' and 'x' parse to 2
        /// and 10, so the result is '011'.
        /// </summary>
        protected virtual string GetNextDisplayValue(string[] names)
        {
            if (!names.Any())
            {
                return $"{1:D3}";
            }

            var allValues = names
                .Select(x =>
                {
                    // A new Regex is built for every name; group 1 holds the three digits.
                    var match = new Regex(SubitemNumberRegexPattern).Match(x);
                    if (match.Success && match.Groups.Count > 0 && int.TryParse(match.Groups[1].Value, out var tempValue))
                    {
                        return new { IsValid = true, Value = tempValue };
                    }

                    return new { IsValid = false, Value = -1 };
                })
                .Where(x => x.IsValid)
                .OrderBy(x => x.Value);

            // After the Where every remaining entry is valid, and All on an empty sequence is
            // true, so this branch catches the case where no name matched.
            if (allValues.All(x => !x.IsValid))
            {
                return $"{1:D3}";
            }

            var highest = allValues.LastOrDefault();
            // highest can be null only for an empty sequence, which the branch above has already
            // handled.
            if (highest == null || highest.Value >= 999)
            {
                return string.Empty;
            }

            return $"{highest.Value + 1:D3}";
        }

        /// <summary>
        /// Requires a selected item whose parent the loader can find; the existing item goes to the
        /// dialog in place of a numbered template.
        /// </summary>
        public void OnEditSubitemClicked(IHasSubitemContextMenuView view)
        {
            var parent = SheetItemLoader.GetParentOfSelectedItem();
            var item = SheetItemLoader.SelectedListViewSheetItem.Item;
            view.OpenAddSubitemsDialog(parent.Item, item);
        }

        /// <summary>
        /// Only shows the confirmation; the removal itself happens in DeleteSubitem.
        /// </summary>
        public virtual void OnDeleteSubitemClicked(IHasSubitemContextMenuView view)
        {
            var displayValue = SelectedListViewSheetItem.Item.DisplayValue;
            var message = $"Are you sure you want to delete '{displayValue}' and all of its associated property values and photos?";

            view.ShowConfirmDeleteSubitemDialog($"Delete {Translator.Translate("subitem")}", message, "Yes", "No");
        }

        /// <summary>
        /// An index of -1 gets a full refinement refresh and a refine button update instead of a
        /// single-row removal; otherwise the view removes the row at that index and
        /// AfterSubitemDeletedImpl runs in its callback.
        /// </summary>
        public void DeleteSubitem(IHasSubitemContextMenuView view)
        {
            var deleteResult = SheetItemLoader.DeleteSubitem(SheetItemLoader.SelectedListViewSheetItem);
            if (deleteResult.Index == -1)
            {
                view.NotifyItemRefinementChanged();
                UpdateRefineButtonText();
                return;
            }

            view.NotifyItemRemoved(SheetItemLoader.RefinedListViewSheetItems, deleteResult.Index, () =>
            {
                AfterSubitemDeletedImpl(deleteResult);
            });
        }

        protected abstract void AfterSubitemDeletedImpl(ObservationSheetItemsLoader.SubitemActionResult deleteResult);

        protected abstract void UpdateRefineButtonText();

        /// <summary>
        /// An empty item id means the dialog created a new subitem; otherwise it edited an existing
        /// one.
        /// </summary>
        public void OnCloseAddSubitemView(IAddSubitemView view)
        {
            if (String.IsNullOrEmpty(view.ItemId))
            {
                AddSubitem(view);
            }
            else
            {
                UpdateSubitem(view);
            }
        }

        private void UpdateSubitem(IAddSubitemView view)
        {
            var updateResult = SheetItemLoader.UpdateSubitem(view.ItemId, view.CalculatedDisplayValue, view.SubitemDescription, view.Barcode);
            AfterSubitemUpdatedImpl(updateResult);
        }

        private void AddSubitem(IAddSubitemView view)
        {
            var actionResult = SheetItemLoader.CreateSubitem(view.ParentItemId, view.CalculatedDisplayValue, view.SubitemDescription, view.Barcode);
            // A negative index skips the hook, so subclasses never receive an add result without a
            // position.
            if (actionResult.Index < 0) return;

            AfterSubitemAddedImpl(actionResult);
        }

        protected abstract void AfterSubitemUpdatedImpl(ObservationSheetItemsLoader.SubitemUpdateResult result);
        protected abstract void AfterSubitemAddedImpl(ObservationSheetItemsLoader.SubitemActionResult result);

        /// <summary>
        /// Selection saved before the defaults view takes over the loader's selection; it is
        /// restored when that view closes.
        /// </summary>
        private string _prevCurrentItemId;

        /// <summary>
        /// Switches the loader's selection to the user's defaults container so the property values
        /// shown and edited belong to it, remembers the previous item and the view, then fills the
        /// view. CloseDefaultPropertyValuesViewIfAllowed must follow to undo the switch.
        /// </summary>
        public void OnCreateDefaultPropertyValuesView(IDefaultPropertyValuesView view)
        {
            _prevCurrentItemId = CurrentItemId;
            ActiveDefaultPropertyValuesView = view;

            SheetItemLoader.SetSelectedListViewSheetItem(DbConstants.GetDefaultsContainerId(view.UserId));

            view.SetHeaderInfoText($"The values you've set here will be automatically filled for newly created {Translator.Translate("subitems")}.");

            LoadDefaultPropertyValues(view);
        }

        /// <summary>
        /// Leaves the dialog open when a default value has errors. Otherwise it persists the values
        /// while the defaults container is still selected, then restores the saved selection,
        /// closes the dialog and updates the defaults button.
        /// </summary>
        public void CloseDefaultPropertyValuesViewIfAllowed(IDefaultPropertyValuesView view)
        {
            if (CurrentItemHasValueErrors())
            {
                return;
            }

            SheetItemLoader.PersistPropertyValues();
            ActiveDefaultPropertyValuesView = null;
            SheetItemLoader.SetSelectedListViewSheetItem(_prevCurrentItemId);

            view.CloseDialog();
            SetDefaultsButtonActive(DefaultPropertyValuesActive);
        }

        protected abstract void SetDefaultsButtonActive(bool isActive);

        /// <summary>
        /// Only for a new subitem: lists each default that has a non-empty display value, in
        /// subitem sequence order.
        /// </summary>
        public void ShowDefaultPropertyValuesOnAddSubitemView(IAddSubitemView view)
        {
            if (String.IsNullOrEmpty(view.ItemId))
            {
                var propertyIdDisplayValueMap = GetPropertyIdDisplayValueMap();

                foreach (var property in SheetItemLoader.RefinableSubitemProperties.OrderBy(p => p.SubitemSequence))
                {
                    if (propertyIdDisplayValueMap.ContainsKey(property.PropertyId))
                    {
                        var displayValue = propertyIdDisplayValueMap[property.PropertyId];
                        if (!string.IsNullOrEmpty(displayValue))
                        {
                            view.AddDefaultPropertyValue(property.Name, displayValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the editable subitem properties, with those that already have a default first;
        /// OrderByDescending is stable, so each group keeps its original order.
        /// </summary>
        private void LoadDefaultPropertyValues(IDefaultPropertyValuesView view)
        {
            var propertyIdDisplayValueMap = GetPropertyIdDisplayValueMap();

            // != true keeps properties whose read-only flag is null as well as false.
            var defaultProperties = SheetItemLoader.RefinableSubitemProperties
                .Where(p => p.IsReadOnlySubitems != true)
                .OrderByDescending(p => propertyIdDisplayValueMap.ContainsKey(p.PropertyId))
                .ToArray();
            view.SetPropertiesAndValues(defaultProperties, propertyIdDisplayValueMap);
        }

        /// <summary>
        /// Maps property id to display text for each default with a non-null value whose property
        /// is still a refinable subitem property; all others are left out. The keys come from the
        /// defaults' own keys, so Add never meets a duplicate.
        /// </summary>
        private Dictionary<string, string> GetPropertyIdDisplayValueMap()
        {
            var propertyIdDisplayValueMap = new Dictionary<string, string>();
            var defaultValues = SheetItemLoader.DefaultPropertyValues;

            foreach (string propertyId in defaultValues.Keys)
            {
                var value = defaultValues[propertyId];
                if (value.PropertyValue.Value != null)
                {
                    var property = SheetItemLoader.RefinableSubitemProperties.FirstOrDefault(p => p.PropertyId == value.PropertyValue.PropertyId);
                    if (property != null)
                    {
                        var displayValue = SheetItemLoader.GetPropertyValueDisplayValue(value.PropertyValue, property);
                        propertyIdDisplayValueMap.Add(propertyId, displayValue);
                    }
                }
            }

            return propertyIdDisplayValueMap;
        }

        /// <summary>
        /// Reloads the stored defaults into the open view so it shows them again after a cancel;
        /// does nothing when no defaults view is active.
        /// </summary>
        public void OnDefaultPropertyDialogCancelled()
        {
            if (ActiveDefaultPropertyValuesView != null)
            {
                LoadDefaultPropertyValues(ActiveDefaultPropertyValuesView);
            }
        }

        /// <summary>
        /// Does nothing after a cancel. Otherwise it rebuilds the refined list, keeps or replaces
        /// the selection, and rejects a refinement that leaves the item, subitem or overview
        /// properties empty by restoring the saved settings and reopening the dialog. A valid
        /// result shows a sorting dialog while OnRefineItemsFinished saves and publishes it on a
        /// worker task.
        /// </summary>
        public void OnRefineDialogClosed(IRefinableView view)
        {
            if (_refineDialogHasBeenCancelled)
            {
                return;
            }

            if (view == null)
            {
                throw new ApplicationException("OnRefineDialogClosed - view cannot be null");
            }

            // This dialog covers the synchronous steps and is disposed on every path; the invalid
            // path disposes it before showing the message.
            var dialog = view.ShowSortingItemsDialog();

            var refreshProperties = false;

            // first update refined list view items for the current observation round
            SheetItemLoader.UpdateRefinedSheetItems(true);

            // When the selected item has been filtered out, the first refined item is selected
            // instead, or null when the refined list is empty.
            if (SheetItemLoader.RefinedListViewSheetItems.All(lvsi => lvsi.Item.ItemId != CurrentItemId))
            {
                SheetItemLoader.SelectedListViewSheetItem = SheetItemLoader.RefinedListViewSheetItems.FirstOrDefault();
            }

            ShowCorrectPropertiesForSelectedItem();

            // The validity check only runs when the property selection changed, so changing item
            // filters alone never triggers the prompt.
            if (SheetItemLoader.RefinedPropertiesHaveChanged())
            {
                if (!PropertyRefinementIsValid())
                {
                    Log.Info(m => m("OnRefineDialogClosed - all properties are hidden. Prompting user to select at least one."));
                    dialog.Dispose();

                    view.ShowMessageToUser("Refine", "Please enable at least one property!\n" +
                                                     "Your last correct refinement options will be restored.",
                        () =>
                        {
                            // Restoring comes before reopening, so the dialog starts from the last
                            // saved refinement.
                            SheetItemLoader.RestoreSheetRefinementSettings();
                            OpenRefineDialog(view);
                        });

                    return;
                }

                refreshProperties = true;
            }

            if (refreshProperties)
            {
                view.OnSelectedPropertiesHaveChanged();
            }

            // The dialog is recreated for the background phase; ContinueWith runs whatever the
            // task's outcome, so the dialog is disposed even when the task throws.
            dialog.Dispose();
            dialog = view.ShowSortingItemsDialog();

            // now the sorting in a task
            Task.Run(() =>
            {
                OnRefineItemsFinished(view, refreshProperties);
            }).ContinueWith(t => dialog.Dispose());
        }

        protected abstract void ShowCorrectPropertiesForSelectedItem();

        /// <summary>
        /// Requires a loaded sheet. After storing the photo it reloads the current item's photos
        /// and marks the sheet item as locally changed, skipping the flag when no item id is
        /// selected.
        /// </summary>
        public void CreatePhoto(PhotoIdentifier photoIdentifier)
        {
            if (Sheet == null)
            {
                throw new ApplicationException($"ObservationPresenter does not have a valid sheet (ObservationPresenter.{nameof(Sheet)})");
            }

            SheetItemLoader.CreatePhoto(photoIdentifier);

            SheetItemLoader.LoadPhotosForCurrentItem(true);

            if (SheetItemLoader.SelectedItemId != null) // can be null for default property values
            {
                using (var context = ObservationApiContext.DbContextFactory.Create())
                {
                    SheetItemLoader.UpdateSheetItemHasLocalChangesFlag(context, SheetItemLoader.Sheet.SheetId, SheetItemLoader.SelectedItemId);
                }
            }
        }

        /// <summary>
        /// Takes the sheet id from the view when one is given, else from the loaded sheet. Photo
        /// files are deleted before the database row, inside one context; an unknown id shows an
        /// error only when a view exists and returns without reloading anything.
        /// </summary>
        public void DeletePhoto(IPropertyPhotoView view, IPictureUtility pictureUtility, string photoId)
        {
            using (var context = ObservationApiContext.DbContextFactory.Create())
            {
                string sheedId;
                if (view != null)
                {
                    sheedId = view.SheetId;
                }
                else
                {
                    sheedId = SheetItemLoader.Sheet.SheetId;
                }
                var photo = context.Find<Photo>(p => p.PhotoId == photoId);
                if (photo == null)
                {
                    if (view != null)
                    {
                        view.ShowErrorDialog("Delete photo", "Unable to delete photo", "OK");
                    }
                    return;
                }

                pictureUtility.DeletePhotoFiles(photo);
                context.DeletePhoto(photoId);

                if (SheetItemLoader.SelectedItemId != null) // can be null for default property values
                {
                    SheetItemLoader.UpdateSheetItemHasLocalChangesFlag(context, sheedId, SheetItemLoader.SelectedItemId);
                }
            }

            // Photos are reloaded and views refreshed only after the context has been disposed.
            SheetItemLoader.LoadPhotosForCurrentItem(true);

            if (view != null)
            {
                view.ReloadPhotos();
            }

            RefreshViewsAfterPhotosChangedImpl();
        }

        protected abstract void RefreshViewsAfterPhotosChangedImpl();

        public void OnAfterPictureTaken()
        {
            SheetItemLoader.LoadPhotosForCurrentItem(true);
            RefreshViewsAfterPhotosChangedImpl();
        }

        /// <summary>
        /// Valid only when at least one item, one subitem and one overview property stay visible.
        /// </summary>
        private bool PropertyRefinementIsValid()
        {
            if (!SheetItemLoader.RefinedItemProperties.Any() ||
                !SheetItemLoader.RefinedSubitemProperties.Any() ||
                !SheetItemLoader.RefinedOverviewProperties.Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on a worker thread; a null view skips everything, including the save. The
        /// refinement is saved before the list and selected index are reported to the view.
        /// </summary>
        private void OnRefineItemsFinished(IRefinableView view, bool propertiesHaveBeenRefreshed)
        {
            if (view == null)
            {
                return;
            }

            // Save refinement
            SheetItemLoader.SaveSheetRefinementSettings();

            var index = FindSelectedItemIndex();

            view.OnRefineItemsFinished(SheetItemLoader.RefinedListViewSheetItems, index, propertiesHaveBeenRefreshed);
            view.SetRefineButtonActive(SheetItemLoader.IsRefinementActive);
        }

        /// <summary>
        /// Returns the selected item's index in the refined list, or 0 when nothing is selected or
        /// the item was filtered out; in the latter case it also moves the selection to the first
        /// refined item, so index 0 matches the new selection.
        /// </summary>
        protected int FindSelectedItemIndex()
        {
            var newSelectedItem = 0;
            if (SelectedListViewSheetItem != null)
            {
                var index = SheetItemLoader.RefinedListViewSheetItems.ToList().FindIndex(i => i.Item.ItemId == CurrentItemId);
                if (index != -1)
                {
                    newSelectedItem = index;
                }
                else
                {
                    SheetItemLoader.SelectedListViewSheetItem = SheetItemLoader.RefinedListViewSheetItems.FirstOrDefault();
                }
            }
            return newSelectedItem;
        }

        public void OnRefineDialogCancelled()
        {
            _refineDialogHasBeenCancelled = true;

            SheetItemLoader.RestoreSheetRefinementSettings();
        }

        /// <summary>
        /// Appends ' *' when the sheet item has local changes or the item is new, so '001' becomes
        /// '001 *'.
        /// </summary>
        public virtual string GetDisplayValue(ListViewSheetItem listViewSheetItem)
        {
            if (null == listViewSheetItem)
            {
                return String.Empty;
            }

            return $"{listViewSheetItem.Item.DisplayValue}{(listViewSheetItem.SheetItem.HasLocalChanges || listViewSheetItem.Item.IsNewItem ? " *" : String.Empty)}";
        }

        public string GetDescription(ListViewSheetItem listViewSheetItem)
        {
            if (listViewSheetItem == null)
            {
                return String.Empty;
            }

            return listViewSheetItem.Item.Description;
        }

        public void OnAfterPictureTakenFromDialog(IPropertyPhotoView view)
        {
            SheetItemLoader.LoadPhotosForCurrentItem(true);
            view.ReloadPhotos();
        }

        public virtual string GetPropertyName(SheetPropertyView property)
        {
            return property.Name;
        }

        public bool IsShowItemInfoEnabled => SelectedListViewSheetItem != null;

        /// <summary>
        /// Both query the database through IsFeatureSupported on every read and dereference Sheet,
        /// so a sheet must be loaded; the first also needs a selection.
        /// </summary>
        public bool IsAddSubitemEnabled => SelectedListViewSheetItem != null && IsFeatureSupported(DataTransferObjects.SupportedFeatureConstants.AddSubitems) && Sheet.AllowAddSubitems;
        public bool IsSubitemsSupported => IsFeatureSupported(DataTransferObjects.SupportedFeatureConstants.AddSubitems) && Sheet.AllowAddSubitems;

        /// <summary>
        /// Only items flagged as new can be edited or deleted as subitems.
        /// </summary>
        public bool IsEditSubitemEnabled => SelectedListViewSheetItem != null && SelectedListViewSheetItem.Item.IsNewItem;

        public bool IsDeleteSubitemEnabled => SelectedListViewSheetItem != null && SelectedListViewSheetItem.Item.IsNewItem;

        public string ReadOnlyNoPhotosText => "<Readonly property has no photo's>";

        /// <summary>
        /// Titles embed the translated word for item or subitem; the Get methods are virtual so
        /// subclasses can replace them.
        /// </summary>
        protected string MenuItemShowItemInfoTitle => $"Show {Translator.Translate("item")} info";
        protected string MenuItemAddSubitemTitle => $"Add {Translator.Translate("subitem")}";
        protected string MenuItemEditSubitemTitle => $"Edit {Translator.Translate("subitem")}";
        protected string MenuItemDeleteSubitemTitle => $"Delete {Translator.Translate("subitem")}";
        public virtual string GetShowItemInfoMenuTitle() => MenuItemShowItemInfoTitle;
        public virtual string GetAddSubitemMenuTitle() => MenuItemAddSubitemTitle;
        public virtual string GetEditSubitemMenuTitle() => MenuItemEditSubitemTitle;
        public virtual string GetDeleteSubitemMenuTitle() => MenuItemDeleteSubitemTitle;

        /// <summary>
        /// Strips the parent prefix only when the child value starts with it: parent 'P' and child
        /// 'P.003' give '003', while 'Q.003' is returned unchanged. Ordinal comparison keeps
        /// culture rules out of the prefix test.
        /// </summary>
        public string GetSubitemDisplayValue(Item parentItem, Item item)
        {
            var displayValue = item.DisplayValue;
            var prefix = GetSubitemDisplayValuePrefix(parentItem.DisplayValue);
            if (displayValue.IndexOf(prefix, StringComparison.Ordinal) == 0)
            {
                displayValue = displayValue.Substring(prefix.Length, displayValue.Length - prefix.Length);
            }

            return displayValue;
        }

        public string GetSubitemDisplayValuePrefix(string parentDisplayValue)
        {
            return $"{parentDisplayValue}.";
        }

        protected virtual string GetSheetDisplayName(Sheet sheet)
        {
            return sheet.DisplayName;
        }

        protected virtual string GetSheetDescription(Sheet sheet)
        {
            return sheet.Description;
        }

        /// <summary>
        /// Static, so one logger serves every presenter instance.
        /// </summary>
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Searches the refined list for the next match after the selection by display value first
        /// and, only when none is found, by label id, with a null label id searched as an empty
        /// string.
        /// </summary>
        protected ListViewSheetItem FindNextListViewSheetItemsMatch(string searchTerm)
        {
            Log.Debug(m => m("Looking for items containing: {0}", searchTerm));

            var searchUtility = new SearchUtility();
            var result = searchUtility.FindNextStringWithMatch(SheetItemLoader.RefinedListViewSheetItems, SelectedListViewSheetItem, searchTerm, 
                sheetItem => sheetItem.Item.DisplayValue);
            if (result == null)
            {
                result = searchUtility.FindNextStringWithMatch(SheetItemLoader.RefinedListViewSheetItems, SelectedListViewSheetItem, searchTerm,
                    sheetItem => sheetItem.Item.Barcode ?? "");
            }

            return result;
        }

        /// <summary>
        /// Opens the photo when its file is on disk, otherwise starts a download.
        /// </summary>
        public void OnPhotoThumbnailClicked(Photo photo, IPropertyPhotoView view, IPictureUtility pictureUtility)
        {
            if (ObservationApiContext.FileSystem.FileExists(pictureUtility.GetPhotoPath(photo)))
            {
                view.OpenFullscreenPhoto(photo);
            }
            else
            {
                DownloadPhoto(photo.PhotoId, view, pictureUtility);
            }
        }

        /// <summary>
        /// Allows one download at a time: a photo already downloading is ignored quietly, and a
        /// different photo requested while another runs gets a toast. The continuation resets the
        /// busy flag and the per-photo entry whether the task completed, returned early or threw.
        /// </summary>
        private void DownloadPhoto(string photoId, IPropertyPhotoView view, IPictureUtility pictureUtility)
        {
            if (!ObservationApiContext.Settings.IsOnline)
            {
                view.ShowToastMessage("Unable to download photo, please check your internet connection.");
                return;
            }

            if (IsDownloadingPhoto(photoId))
            {
                Log.Debug(m => m("PhotoDownload - Photo already being downloaded: {0}", photoId));
                return;
            }

            // Sets the flag from 0 to 1 only if it was 0, atomically; a result of 1 means another
            // download holds it.
            if (Interlocked.CompareExchange(ref _isDownloadingPhoto, 1, 0) == 1)
            {
                view.ShowToastMessage("Unable to download, other download already in progress...");
                return;
            }

            view.SetDownloadingPhotoId(photoId);

            // Marks this photo so IsDownloadingPhoto reports it until the continuation removes the
            // entry.
            _photosBeingDownloaded.Add(photoId, true);

            Task.Run(async () =>
            {
                try
                {
                    var synchronizationService = ObservationApiContext.SynchronizationService;
                    // Checks the backend first: an unauthorized result asks for a new app link and
                    // an unreachable one shows the connectivity toast; neither downloads anything.
                    var checkIfBackendIsAliveResult = await synchronizationService.CheckIfBackendIsAlive();
                    if (checkIfBackendIsAliveResult.Unauthorized)
                    {
                        view.ShowErrorDialog("Photo download", "Unable to download photo.\nPlease request a new app link", "OK");
                        return;
                    }

                    if (!checkIfBackendIsAliveResult.IsAlive)
                    {
                        view.ShowToastMessage("Unable to download photo, please check your internet connection.");
                        return;
                    }

                    await synchronizationService.DownloadPhoto(photoId, Sheet.UserId, pictureUtility);
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("PhotoDownload - unable to download photo"), ex);
                    view.ShowToastMessage("Unable to download photo");
                }
                // Reached after a download or a caught failure, but the early returns above skip
                // this photo reload; the continuation still reloads the view.
                SheetItemLoader.LoadPhotosForCurrentItem(true);
            }).ContinueWith(result =>
            {
                Interlocked.Exchange(ref _isDownloadingPhoto, 0);
                _photosBeingDownloaded.Remove(photoId);
                view.SetDownloadingPhotoId(null);
                view.ReloadPhotos();
            });
        }

        public bool IsDownloadingPhoto(string photoId)
        {
            // True only when an entry exists and holds true; every entry added here is true, so
            // presence alone decides.
            return _photosBeingDownloaded.TryGetValue(photoId, out var isBeingDownloaded) && isBeingDownloaded;
        }

        /// <summary>
        /// Typed as IDictionary but backed by a concurrent dictionary, since the download
        /// continuation removes entries from a worker thread.
        /// </summary>
        protected readonly IDictionary<string, bool> _photosBeingDownloaded = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// 0 when idle and 1 while a download runs; changed only through Interlocked.
        /// </summary>
        protected int _isDownloadingPhoto;

        public List<List<Photo>> GetPhotosGroupedByDayForProperty(string propertyId)
        {
            return SheetItemLoader.GetPhotosGroupedByDayForProperty(propertyId);
        }

        /// <summary>
        /// Asks the loader whether the user may delete this photo and passes that to the platform
        /// viewer.
        /// </summary>
        public void ShowFullScreenImage(string propertyId, string photoId, string photoPath)
        {
            var deleteAllowed = SheetItemLoader.IsUserAllowedToDeletePhoto(propertyId, photoId);

            ShowFullScreenImageImpl(photoId, photoPath, deleteAllowed);
        }

        protected abstract void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed);

        public void DeletePhotoMenuItemClicked(IPropertyPhotoView view, string photoId)
        {
            view.ShowConfirmDeleteDialog(photoId, "Delete photo", "Are you sure you want to delete this photo?", "Delete", "Cancel");
        }

        /// <summary>
        /// The photo menu opens only for photos the user may delete; otherwise a long press does
        /// nothing.
        /// </summary>
        public void OnThumbnailLongPress(IPropertyPhotoView view, string photoId)
        {
            if (SheetItemLoader.IsUserAllowedToDeletePhoto(view.PropertyId, photoId))
            {
                view.ShowPhotoMenu(photoId);
            }
        }

        #region Bluetooth Scanner

        /// <summary>
        /// Null when no scanner is in use; replaced on each connect and cleared on disconnect or a
        /// failed connect.
        /// </summary>
        protected IBluetoothDeviceConnector _connector;

        public ObservationBluetoothDevice GetConnectedBluetoothDevice()
        {
            if (_connector != null)
            {
                return _connector.ConnectedDevice;
            }

            return null;
        }

        /// <summary>
        /// Drops the connector only when it was connected or connecting; an idle connector object
        /// stays referenced.
        /// </summary>
        public void DisconnectBluetoothScanner()
        {
            if (_connector != null)
            {
                if (_connector.IsConnected || _connector.IsConnecting)
                {
                    _connector.DisconnectDevice();
                    _connector = null;
                }
            }
        }

        /// <summary>
        /// Each connect replaces the connector with a new one and subscribes fresh handlers. A
        /// failure thrown by ConnectDevice is logged and shown, and the connector is dropped.
        /// </summary>
        public void ConnectBluetoothScanner()
        {
            // Without a saved scanner address nothing happens.
            if (!String.IsNullOrEmpty(SelectedBluetoothScannerMacAddress))
            {
                // We don't want to listen to bt messages when the bt is turned off.
                if (this.ObservationApiContext.Settings.IsBluetoothEnabled)
                {
                    // Disconnects any connected or connecting connector before creating the new
                    // one.
                    DisconnectBluetoothScanner();
                    _connector = this.ObservationApiContext.CreateBluetoothDeviceConnector();
                    // Handlers are attached before ConnectDevice, so a connect that completes or
                    // fails right away still reaches them.
                    _connector.Connected += ConnectorOnConnected;
                    _connector.ConnectFailed += ConnectorOnConnectFailed;
                    _connector.Disconnected += ConnectorOnDisconnected;
                    _connector.LineReceived += ConnectorOnLineReceived;
                    try
                    {
                        _connector.ConnectDevice(SelectedBluetoothScannerMacAddress,
                                                 this.ObservationApiContext.Settings.BluetoothEndOfLineIndicatorAscii);
                    }
                    catch (Exception ex)
                    {
                        // make sure we will stop with bluetooth
                        // in case of exception on connection
                        Log.Warn(m => m(
                            "Exception during connect device with mac address {0}",
                            SelectedBluetoothScannerMacAddress), ex);
                        _connector = null;
                        ShowBluetoothErrorMessage(ex.Message, null, null);
                    }
                }
            }
        }

        protected abstract void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction);

        /// <summary>
        /// Barcodes from a scan intent always jump to the matching item; the ScanForValue setting
        /// applies only to Bluetooth lines.
        /// </summary>
        public void OnBarcodeReceivedFromIntent(string barcode)
        {
            JumpToBarcodeMatch(barcode);
        }

        /// <summary>
        /// The setting is read on every line, so switching ScanForValue takes effect from the next
        /// scan.
        /// </summary>
        private void ConnectorOnLineReceived(ObservationBluetoothDevice observationBluetoothDevice, string scannedValue)
        {
            if (ObservationApiContext.Settings.ScanForValue)
            {
                OnPropertyValueScanned(scannedValue);
            }
            else
            {
                JumpToBarcodeMatch(scannedValue);
            }
        }

        protected abstract void OnPropertyValueScanned(string scannedValue);
        protected abstract void JumpToBarcodeMatch(string scannedValue);

        /// <summary>
        /// A disconnect with an exception is only logged. Without one, any reason other than
        /// exactly 'Disconnect requested' counts as unexpected and shows an error offering
        /// Reconnect when a scanner address is saved. The subclass hook runs in every case.
        /// </summary>
        private void ConnectorOnDisconnected(ObservationBluetoothDevice observationBluetoothDevice, string reason, BluetoothException exception)
        {
            if (exception != null)
            {
                Log.Warn(m => m("BluetoothDevice - Device {0}({1}) disconnected with reason {2} and exception",
                                observationBluetoothDevice.BluetoothName,
                                observationBluetoothDevice.MacAddress,
                                reason),
                                 exception);
            }
            else
            {
                if (reason != "Disconnect requested")
                {
                    // Reconnect calls ConnectBluetoothScanner again, which builds a fresh
                    // connector.
                    var autoConnectEnabled = SelectedBluetoothScannerMacAddress != null;
                    ShowBluetoothErrorMessage("Bluetooth device disconnected unexpectingly", autoConnectEnabled ? "Reconnect" : null,
                            ConnectBluetoothScanner);
                }
            }

            OnBluetoothDeviceDisconnected();
        }

        protected abstract void OnBluetoothDeviceDisconnected();

        /// <summary>
        /// Shows the failure with a Retry action when a scanner address is saved and records the
        /// failed attempt in settings; the connector itself is kept.
        /// </summary>
        private void ConnectorOnConnectFailed(ObservationBluetoothDevice observationBluetoothDevice, BluetoothException bluetoothException)
        {
            var message = $"Could not connect to bluetooth device '{observationBluetoothDevice.BluetoothName}'";

            Log.Warn(m => m("BluetoothDevice - Connecting with device '{0}({1})' failed. Reason: {2}", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress, bluetoothException.Message));

            var autoConnectEnabled = SelectedBluetoothScannerMacAddress != null;
            ShowBluetoothErrorMessage(message, autoConnectEnabled ? "Retry" : null, ConnectBluetoothScanner);
            this.ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess = false;
        }

        /// <summary>
        /// Runs the subclass hook before recording the successful attempt in settings.
        /// </summary>
        private void ConnectorOnConnected(ObservationBluetoothDevice observationBluetoothDevice)
        {
            Log.Info(m => m("BluetoothDevice - Connected with device '{0}({1})'.", observationBluetoothDevice.BluetoothName, observationBluetoothDevice.MacAddress));
            OnBluetoothDeviceConnected(observationBluetoothDevice);

            this.ObservationApiContext.Settings.WasLastBluetoothConnectAttemptSuccess = true;
        }

        protected abstract void OnBluetoothDeviceConnected(ObservationBluetoothDevice device);

        #endregion

        public void HandleSelectedItemFromDialog(IItemSelectionDialog dialog, ListViewSheetItem item)
        {
            HandleSelectedItemFromDialogImpl(dialog, item);
        }

        protected abstract void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog, ListViewSheetItem item);

        /// <summary>
        /// Passes the sheet's observation round id along with the property id for the loader to
        /// resolve.
        /// </summary>
        public virtual string GetPropertyObservationRoundId(string propertyId)
        {
            return SheetItemLoader.GetPropertyObservationRoundId(propertyId, Sheet.ObservationRoundId);
        }
    }
}
