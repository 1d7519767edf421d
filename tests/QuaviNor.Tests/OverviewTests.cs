/*
 * Drives the grid overview opened from the observation screen's menu. Each tapped cell opens an
 * editor whose screen is checked, and edits and deletions are expected to show up back in the
 * grid. Back returns to the observation screen at the item last selected in the grid. The search,
 * barcode, refine, subitem, item info and Bluetooth commands used on the observation screen are
 * repeated here against the grid.
 */
using System.IO;
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The overview grid of a sheet, through the device against the replacement server.
    /// </summary>
    public class OverviewTests : AppTestBase
    {
        [Fact]
        public void TheGridShowsTheValuesPageByPageAndItsCellsAreEdited()
        {
            using (var device = NorthField())
            {
                var screen = device.Do("menu Overview");
                Assert.StartsWith("activity ObservationOverviewActivity \"North field\" - May round", screen);
                Assert.Contains("TextView \"Height (cm)\"", screen);
                Assert.Contains("TextView \"Leaf spots\"", screen);

                // Cell 1 of row 0 opens a read-only editor that shows AB-001 followed by the value
                // area and the OK button.
                Assert.Contains("TextView#txtReadOnlyText \"AB-001\"\n    LinearLayout#propertyValue\n    Button#btnOk", device.Do("tap recyclerView/0/1"));
                device.Do("tap btnOk");

                Assert.Contains("TextView#propertyLabel \"Height (cm)\"", device.Do("tap recyclerView/0/2"));
                device.Do("type propertyInteger 999");
                // A value of 999 is refused with a dialog listing value errors. After OK, 56 is
                // accepted, no dialog remains, and the grid cell shows 56.
                Assert.Contains("Properties with value errors:", device.Do("tap btnOk"));
                device.Do("dialog OK");
                device.Do("type propertyInteger 56");
                screen = device.Do("tap btnOk");
                Assert.DoesNotContain("dialog", screen);
                Assert.Contains("TextView \"56\"", screen);

                // The grid's second page holds the date column. Its first cell opens an editor for
                // the property labelled OK, showing the choice No.
                screen = device.Do("swipe viewPager 1");
                Assert.Contains("TextView \"Sown on\"", screen);
                Assert.Contains("TextView \"04/15/2024\"", screen);
                screen = device.Do("tap recyclerView/0/0");
                Assert.Contains("TextView#propertyLabel \"OK\"\n    LinearLayout#propertyValue", screen);
                Assert.Contains("TextView#displayName \"No\"\n    Button#btnOk", screen);
                device.Do("back");

                // Selecting row 3 in the grid and going back lands the observation screen on Plant
                // 003.
                device.Do("row rvItems 3");
                Assert.Contains("TextView#currentItemTextView \"Plant 003 (0003)\"", device.Do("back"));
            }
        }

        [Fact]
        public void SearchBarcodesAndRefineWorkOnTheGridAsOnTheObservationScreen()
        {
            using (var device = NorthField())
            {
                device.Do("menu Overview");
                Assert.StartsWith("activity ObservationOverviewActivity", device.Do("tap btnFind"));
                // The selected-item indicator wrapping Plant 003, and then Plant 002 after the
                // scan, shows which row search and barcode moved to.
                Assert.Contains("LinearLayout#llSelectedItemIndicator\n              LinearLayout#llContent\n                TextView#observationItemsListItemDisplayValue \"Plant 003\"", device.Do("type etSearch 003"));
                device.Do("menu Scan barcode");
                Assert.Contains("LinearLayout#llSelectedItemIndicator\n              LinearLayout#llContent\n                TextView#observationItemsListItemDisplayValue \"Plant 002\"", device.Do("scan 0002"));
                device.Do("tap btnRefine");
                device.Do("tap btnShowSubItems");
                var screen = device.Do("tap btnSave");
                Assert.Contains("\"Plant 001 shoot A\"", screen);
                Assert.DoesNotContain("\"Plant 002\"", screen);
            }
        }

        [Fact]
        public void AFullScreenDeleteFromACellRemovesThePhoto()
        {
            using (var device = NorthField())
            {
                device.Do("menu Overview");
                device.Do("tap recyclerView/0/3");
                device.Do("row rvThumbnails 1");
                device.Do("photo");
                // After a photo is taken for the cell, thumbnail row 3 offers a Delete photo menu.
                // Deleting returns to the grid with a grey photo indicator, no thumbnails and no
                // JPEG file left under sdcard.
                Assert.Contains("menu 123151 \"Delete photo\"", device.Do("row rvThumbnails 3"));
                device.Do("menu Delete photo");
                var screen = device.Do("dialog Delete");
                Assert.StartsWith("activity ObservationOverviewActivity", screen);
                Assert.Contains("ImageView#photoIndicatorViewProperty drawable/obsapi_photo_indicator_grey", screen);
                Assert.DoesNotContain("thumbnailImage", screen);
                Assert.Empty(Directory.GetFiles(Path.Combine(DataFolder, "sdcard"), "*.jpg", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void SubitemsItemInfoAndTheBluetoothScannerWorkOnTheGrid()
        {
            using (var device = NorthField())
            {
                device.Do("menu Overview");
                device.Do("menu Add subitem");
                device.Do("type etxtDisplayValue 555");
                device.Do("tap btnOk");
                // A subitem added from the grid gets the same parent-dot-text name and asterisk as
                // on the observation screen.
                Assert.Contains("TextView#txtDisplayValue \"Plant 001.555 *\"", device.Do("menu Show item info"));
                device.Do("back");
                device.Do("bt-pair Scanner 00:11:22:33:44:55");
                device.Do("menu Select bluetooth device");
                Assert.Contains("\"Connected with 'Scanner'\"", device.Do("row bluetoothDeviceRecyclerView 0"));
                // A label scanned over Bluetooth in the grid selects Plant 002, and back carries
                // that selection to the observation screen.
                device.Do("bt 0002");
                Assert.Contains("TextView#currentItemTextView \"Plant 002 (0002)\"", device.Do("back"));
            }
        }
    }
}
