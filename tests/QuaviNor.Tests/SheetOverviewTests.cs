/*
 * Starts each test from a signed-in session and drives the sheet list. The first sync lists
 * sheets, search filters them, changes are uploaded and a sheet is removed. The tests also cover a
 * server failure, a changed password and a cancelled sync. Server state is read back with
 * Server.Get and changed between commands with StopServer and RestartServer.
 */
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The sheet overview and the synchronisation it starts, through the device against the
    /// replacement server.
    /// </summary>
    public class SheetOverviewTests : AppTestBase
    {
        [Fact]
        public void TheFirstSynchronisationListsTheUsersSheetsAndSearchFiltersThem()
        {
            using (var device = SignedIn())
            {
                var screen = device.Do("menu Synchronize");
                Assert.Contains("\"North field\"", screen);
                Assert.Contains("\"South plots\"", screen);
                Assert.DoesNotContain("Bob's trees", screen);

                screen = device.Do("type action_search south");
                Assert.Contains("\"South plots\"", screen);
                Assert.DoesNotContain("\"North field\"", screen);
            }
        }

        [Fact]
        public void SelectedSheetsAreUploadedAndARemovedSheetIsFinalOnTheServer()
        {
            using (var device = SignedIn())
            {
                device.Do("menu Synchronize");
                device.Do("row sheetListView 0");
                device.Do("type propertyInteger 77");
                device.Do("back");
                var screen = device.Do("menu Synchronize");
                // A changed value ticks the sheet's check box and adds an asterisk to its name.
                // The sync clears the asterisk, and the server then holds 77.
                Assert.Contains("CheckBox#checkBox [x]", screen);
                Assert.Contains("\"North field *\"", screen);
                Assert.DoesNotContain("\"North field *\"", device.Do("menu sync"));
                Assert.Contains("77", Server.Get("v2/items"));

                device.Do("menu Synchronize");
                device.Do("row sheetListView 1");
                // Row 1 selects the second sheet. sync_remove asks for confirmation with the
                // number of selected sheets, and the sheet then leaves both the list and the
                // server's sheets.
                Assert.Contains("Are you sure you want to synchronize and remove 1 sheet?", device.Do("menu sync_remove"));
                screen = device.Do("dialog Yes");
                Assert.DoesNotContain("\"South plots\"", screen);
                Assert.DoesNotContain("s-south", Server.Get("v2/sheets"));
            }
        }

        [Fact]
        public void AnOfflineServerAndAChangedPasswordAreReportedAndErrorsAreUploaded()
        {
            using (var device = SignedIn())
            {
                device.Do("menu Synchronize");
                // With the server stopped, the sync reports that it cannot connect. After a
                // restart, the next sync uploads the logged IsAlive exception.
                StopServer();
                device.Do("menu Synchronize");
                Assert.Contains("Unable to connect to backend.", device.Do("menu sync"));
                device.Do("dialog OK");

                RestartServer();
                device.Do("menu Synchronize");
                device.Do("menu sync");
                Assert.Contains("Exception during IsAlive", Server.Get("logentries"));

                // The restart passes a password entry and a changed one. The sync must then end on
                // the login screen, and an error dialog shown first is closed with OK.
                RestartServer("\"Password\":\"alice-pw\"", "\"Password\":\"changed\"");
                device.Do("menu Synchronize");
                var screen = device.Do("menu sync");
                if (screen.StartsWith("dialog") || screen.Contains("dialog AlertDialog"))
                    screen = device.Do("dialog OK");
                Assert.True(screen.StartsWith("activity LoginActivity"), screen);
            }
        }

        [Fact]
        public void CancelStopsARunningSynchronisationBeforeAnythingIsStored()
        {
            using (var device = SignedIn())
            {
                // The restart delay keeps the first sync running long enough for its progress
                // dialog to be read and cancelled. The list must then show no sheet.
                RestartServer(delay: 3000);
                var screen = device.Do("menu Synchronize");
                Assert.Contains("dialog ProgressDialog \"Synchronizing, please wait...\"", screen);
                screen = device.Do("dialog Cancel");
                Assert.DoesNotContain("ProgressDialog", screen);
                Assert.DoesNotContain("North field", screen);
            }
        }

        [Fact]
        public void TappingASheetOpensItsObservationScreenAndBackReturns()
        {
            using (var device = SignedIn())
            {
                device.Do("menu Synchronize");
                var screen = device.Do("row sheetListView 0");
                Assert.StartsWith("activity ObservationActivity", screen);
                Assert.Contains("TextView#actionbarTitleView \"North field\"", screen);
                Assert.StartsWith("activity SheetOverviewActivity", device.Do("back"));
            }
        }
    }
}
