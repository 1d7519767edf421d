/*
 * Drives the observation screen of the North field sheet command by command and checks the screen
 * text that each Do returns. For uploads, it starts a sync from the sheet list menu and reads the
 * server's items. Each test opens its own session through NorthField and asserts on quoted view
 * ids and texts, so a change in view names, labels or list order makes them fail. The tests cover
 * browsing, value checks and upload, the date picker, search and barcodes, subitems, default
 * values and refinement.
 */
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The observation screen of a seeded sheet, through the device against the replacement
    /// server.
    /// </summary>
    public class ObservationTests : AppTestBase
    {
        [Fact]
        public void TheItemsAndPropertiesOfTheSheetAreListedAndBrowsed()
        {
            using (var device = NorthField())
            {
                var screen = device.Screen;
                Assert.Contains("TextView#actionbarSubtitleView \"May round\"", screen);
                Assert.Contains("TextView#tvNumberOfItems \"4 items & subitems\"", screen);
                Assert.Contains("TextView#observationItemsListItemDisplayValue \"Plant 001 shoot A\"", screen);
                Assert.Contains("TextView#currentItemTextView \"Plant 001 (0001)\"", screen);
                Assert.Contains("EditTextHideKeyboardAction#propertyInteger \"42\"", screen);
                // Next visits a parent and its subitems before the following parent: Plant 001,
                // then its shoot A, then Plant 002. Prev steps back one.
                Assert.Contains("TextView#currentItemTextView \"Plant 001 shoot A (0003)\"", device.Do("tap nextButton"));
                Assert.Contains("TextView#currentItemTextView \"Plant 002 (0002)\"", device.Do("tap nextButton"));
                Assert.Contains("TextView#currentItemTextView \"Plant 001 shoot A (0003)\"", device.Do("tap prevButton"));
                // Rows in rvItems count from 0, so row 3 of the four entries is Plant 003. It
                // shares label 0003 with shoot A, which is why barcode 0003 later finds two items.
                Assert.Contains("TextView#currentItemTextView \"Plant 003 (0003)\"", device.Do("row rvItems 3"));
                device.Do("row rvItems 0");
                screen = device.Do("tap tabProperties");
                // The expected text spans three lines, so it also checks that the value and the
                // photo indicator follow the property name directly in the screen dump.
                Assert.Contains("TextView#propertyNameText \"Height (cm)\"\n          TextView#propertyValueText \"42\"\n          ImageView#photoIndicatorView drawable/obsapi_photo_indicator\n", screen);
                Assert.Contains("TextView#pagingTextView \"2 / 2\"", device.Do("row rvProperties 6"));
                // Swiping the item pager back to page 0 and opening the properties tab again must
                // reach the same second page of properties.
                device.Do("swipe itemViewPager 0");
                device.Do("tap tabProperties");
                Assert.Contains("TextView#pagingTextView \"2 / 2\"", device.Do("row rvProperties 6"));
                // Row 0 was selected above, so the item info shows label 0001.
                Assert.Contains("TextView#txtKey \"Label ID\"\n        TextView#txtValue \"0001\"", device.Do("menu Show item info"));
            }
        }

        [Fact]
        public void AValidValueIsSavedAClearedOneDeletedBothUploadedAndAnInvalidOneRefused()
        {
            using (var device = NorthField())
            {
                // The range check fires as the value is typed: 900 is refused against the maximum
                // of 500. The 120 typed next is accepted, and no error follows the move to the
                // next item.
                Assert.Contains("\"Cannot be larger than 500\"", device.Do("type propertyInteger 900"));
                device.Do("type propertyInteger 120");
                Assert.DoesNotContain("Cannot be larger", device.Do("tap nextButton"));
                Assert.Contains("EditTextHideKeyboardAction#propertyInteger \"120\"", device.Do("tap prevButton"));
                // Typing with no text clears the decimal field, which then shows its hint.
                Assert.Contains("EditTextHideKeyboardAction#propertyDecimal hint", device.Do("type propertyDecimal"));
                device.Do("tap nextButton");
                // Back leaves for the sheet list, where the sync is started from the menu so that
                // the edited and cleared values are uploaded.
                device.Do("back");
                device.Do("menu Synchronize");
                device.Do("menu sync");
                var items = Server.Get("v2/items");
                Assert.Contains("\"Integer\":120", items);
                Assert.DoesNotContain("\"pv-2\"", items);
            }
        }

        [Fact]
        public void TheDatePickerSetsAndClearsADateAndLeavingWithAnInvalidValueIsStopped()
        {
            using (var device = NorthField())
            {
                Assert.Contains("EditText#datetimeValue \"04/15/2024\"", device.Do("swipe itemViewPager 1"));
                // Tapping the field opens the picker at the field's current date. The date command
                // and OK then set a new date, and datetimeClear empties the field back to its
                // hint.
                Assert.Contains("date 2024-04-15", device.Do("tap datetimeValue"));
                device.Do("date 2024-06-01");
                Assert.Contains("EditText#datetimeValue \"06/01/2024\"", device.Do("dialog OK"));
                Assert.Contains("EditText#datetimeValue hint \"Date\"", device.Do("tap datetimeClear"));

                device.Do("swipe itemViewPager 0");
                device.Do("type propertyInteger 900");
                // With 900 still in the field, back must stay on the observation activity and show
                // the property error dialog.
                var screen = device.Do("back");
                Assert.StartsWith("activity ObservationActivity", screen);
                Assert.Contains("dialog AlertDialog \"Error in property value(s)\"", screen);
            }
        }

        [Fact]
        public void SearchAndBarcodesJumpToTheMatchingItemAndALostScannerReconnects()
        {
            using (var device = NorthField())
            {
                Assert.Contains("TextView#currentItemTextView \"Plant 003 (0003)\"", device.Do("type llSearchHolder/0 003"));
                Assert.Contains("scanner open", device.Do("menu Scan barcode"));
                Assert.Contains("TextView#currentItemTextView \"Plant 002 (0002)\"", device.Do("scan 0002"));
                device.Do("menu Scan barcode");
                // Barcode 0003 belongs to both Plant 003 and Plant 001 shoot A, so a chooser lists
                // two items, and its row 1 selects Plant 003.
                Assert.Contains("TextView#txtTitle \"2 items found for barcode '0003'\"", device.Do("scan 0003"));
                Assert.Contains("TextView#currentItemTextView \"Plant 003 (0003)\"", device.Do("row rvItems 1"));
                // A barcode sent by broadcast goes through the same lookup as a scan. An unknown
                // barcode shows a dialog, which is closed with OK.
                Assert.Contains("No item found with barcode 'BC-9'", device.Do("broadcast quavinor.droid.SCAN barcode BC-9"));
                device.Do("dialog OK");

                // The Bluetooth path pairs a scanner, connects to it from the device list and
                // jumps to the item whose label was scanned. After a lost connection, it
                // reconnects from the snackbar's action.
                device.Do("bt-pair Scanner 00:11:22:33:44:55");
                device.Do("menu Select bluetooth device");
                Assert.Contains("\"Connected with 'Scanner'\"", device.Do("row bluetoothDeviceRecyclerView 0"));
                Assert.Contains("TextView#currentItemTextView \"Plant 001 (0001)\"", device.Do("bt 0001"));
                Assert.Contains("snackbar \"Bluetooth device disconnected unexpectingly\" [Reconnect]", device.Do("bt-lost"));
                Assert.Contains("\"Connected with 'Scanner'\"", device.Do("snackbar"));
            }
        }

        [Fact]
        public void ASubitemIsAddedOnceUploadedEditedAndDeleted()
        {
            using (var device = NorthField())
            {
                device.Do("menu Add subitem");
                device.Do("type etxtDisplayValue 009");
                // A new subitem is named parent, dot, entered text. The asterisk, like the one on
                // a changed sheet in the sheet list, marks it as not yet uploaded.
                Assert.Contains("TextView#observationItemsListItemDisplayValue \"Plant 001.009 *\"", device.Do("tap btnOk"));

                device.Do("menu Add subitem");
                device.Do("type etxtDisplayValue 009");
                // Adding the same text under the same parent a second time is refused with a
                // toast.
                Assert.Contains("toast \"Unable to add subitem:", device.Do("tap btnOk"));
                device.Do("tap btnCancel");
                device.Do("back");
                device.Do("menu Synchronize");
                device.Do("menu sync");
                Assert.Contains("009", Server.Get("v2/items"));

                // After the sync, row 0 of the sheet list reopens the sheet, and the subitem added
                // there is renamed and then deleted after confirmation.
                device.Do("row sheetListView 0");
                device.Do("menu Add subitem");
                device.Do("type etxtDisplayValue 301");
                device.Do("tap btnOk");
                device.Do("menu Edit subitem");
                device.Do("type etxtDisplayValue 302");
                Assert.Contains("TextView#currentItemTextView \"Plant 001.302\"", device.Do("tap btnOk"));
                Assert.Contains("Are you sure you want to delete 'Plant 001.302'", device.Do("menu Delete subitem"));
                Assert.DoesNotContain("Plant 001.302", device.Do("dialog Yes"));

                // With the no-subitems sort saved in Refine, a subitem added afterwards leaves row
                // 0 selecting Plant 001.
                device.Do("menu Refine");
                device.Do("tap btnPropertySortNoSubitems");
                device.Do("tap btnSave");
                device.Do("menu Add subitem");
                device.Do("type etxtDisplayValue 303");
                device.Do("tap btnOk");
                Assert.Contains("TextView#currentItemTextView \"Plant 001 (0001)\"", device.Do("row rvItems 0"));
            }
        }

        [Fact]
        public void DefaultValuesAreGivenToNewSubitemsAndShownOnOpeningWhenSet()
        {
            using (var device = NorthField())
            {
                // A default of 11 is set on the first property in the defaults screen and saved,
                // and a subitem added next starts with that value.
                device.Do("tap btnSetDefaultPropertyValues");
                device.Do("row rvProperties 0");
                device.Do("type propertyInteger 11");
                Assert.Contains("TextView#txtValueDisplayName \"11\"", device.Do("tap btnOk"));
                device.Do("tap btnSave");
                device.Do("menu Add subitem");
                device.Do("type etxtDisplayValue 078");
                var screen = device.Do("tap btnOk");
                Assert.Contains("TextView#currentItemTextView \"Plant 001.078\"", screen);
                Assert.Contains("EditTextHideKeyboardAction#propertyInteger \"11\"", screen);

                // Back is pressed until the login screen shows. If the program ends first, Do
                // throws from ReadScreen instead of looping forever.
                while (!device.Screen.StartsWith("activity LoginActivity"))
                    device.Do("back");
                device.Do("tap loginConfigurationButton");
                // Turning on show_defaults_on_sheet_open in the configuration makes the sheet show
                // the default values dialog when it is opened after signing in again.
                device.Do("check show_defaults_on_sheet_open");
                device.Do("back");
                device.Do("type loginUsernameEdit alice");
                device.Do("type loginPasswordEdit alice-pw");
                device.Do("tap loginButton");
                Assert.Contains("TextView#txtTitle \"Default values\"", device.Do("row sheetListView 0"));
            }
        }

        [Fact]
        public void RefineFiltersSortsAndChoosesTheVisibleProperties()
        {
            using (var device = NorthField())
            {
                device.Do("menu Refine");
                // Each Refine change takes effect only on btnSave, whose returned screen is the
                // one checked.
                device.Do("tap btnShowSubItems");
                var screen = device.Do("tap btnSave");
                Assert.Contains("TextView#observationItemsListItemDisplayValue \"Plant 001 shoot A\"", screen);
                Assert.DoesNotContain("\"Plant 002\"", screen);

                device.Do("menu Refine");
                // Showing only parent items leaves three entries. An ascending sort on the
                // property in spinner row 3 is expected to put Plant 002 ahead of Plant 001.
                device.Do("tap btnShowItems");
                device.Do("row spnProperties 3");
                device.Do("tap btnPropertySortAsc");
                screen = device.Do("tap btnSave");
                Assert.Contains("TextView#tvNumberOfItems \"3 items\"", screen);
                Assert.True(screen.IndexOf("\"Plant 002\"") < screen.IndexOf("\"Plant 001\""), screen);

                Assert.Contains("TextView#propertyLabel \"Species\"", screen);
                device.Do("menu Refine");
                device.Do("tap tabRefineItemProperties");
                // The first show/hide switch on the item properties tab hides the Species label
                // from the item view.
                device.Do("check switchShowHide@0");
                Assert.DoesNotContain("TextView#propertyLabel \"Species\"", device.Do("tap btnSave"));
            }
        }
    }
}
