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
    }
}
