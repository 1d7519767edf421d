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

                Assert.Contains("TextView#propertyLabel \"Height (cm)\"", device.Do("tap recyclerView/0/2"));
                device.Do("type propertyInteger 999");
                Assert.Contains("Properties with value errors:", device.Do("tap btnOk"));
                device.Do("dialog OK");
                device.Do("type propertyInteger 56");
                screen = device.Do("tap btnOk");
                Assert.DoesNotContain("dialog", screen);
                Assert.Contains("TextView \"56\"", screen);

                screen = device.Do("swipe viewPager 1");
                Assert.Contains("TextView \"Sown on\"", screen);
                Assert.Contains("TextView \"04/15/2024\"", screen);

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
                Assert.Contains("LinearLayout#llSelectedItemIndicator\n              LinearLayout#llContent\n                TextView#observationItemsListItemDisplayValue \"Plant 003\"", device.Do("type etSearch 003").Replace("\r", ""));
                device.Do("menu Scan barcode");
                Assert.Contains("LinearLayout#llSelectedItemIndicator\n              LinearLayout#llContent\n                TextView#observationItemsListItemDisplayValue \"Plant 002\"", device.Do("scan 0002").Replace("\r", ""));
                device.Do("tap btnRefine");
                device.Do("tap btnShowSubItems");
                var screen = device.Do("tap btnSave");
                Assert.Contains("\"Plant 001 shoot A\"", screen);
                Assert.DoesNotContain("\"Plant 002\"", screen);
            }
        }
    }
}
