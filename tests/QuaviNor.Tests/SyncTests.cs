/*
 * Runs the client core in-process against a TestServer, without the device program. Each test
 * signs in and synchronises as the sheet overview does, then changes the local database directly
 * through DbContextFactory. It checks both the database and the server's data. Synchronize uploads
 * with one call and then downloads with UpdateLocalData under the same new session id, blocking on
 * each task.
 */
using System;
using System.Linq;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The core's sign-in and synchronisation against the replacement server, run the way the
    /// sheet overview runs them: upload, then download, with one session id.
    /// </summary>
    public class SyncTests
    {
        [Fact]
        public void SignInChecksTheApiKeyAndTheCredentialsOnline()
        {
            using (var server = new TestServer())
            {
                using (var core = new CoreContext(server.Uri, TestServer.ApiKey))
                {
                    // .Result blocks until sign-in ends. A wrong password yields no user, with
                    // FailedOnline set and the server's message as ErrorMessage.
                    Assert.Equal("u-alice", core.Context.SynchronizationService.Signin("alice", "alice-pw").Result.User.UserId);
                    var wrong = core.Context.SynchronizationService.Signin("alice", "nope").Result;
                    Assert.Null(wrong.User);
                    Assert.True(wrong.FailedOnline);
                    Assert.Equal("Invalid username/password", wrong.ErrorMessage);
                }
                // A wrong API key gives no user even with the right password, and an error
                // starting with Invalid app link.
                using (var core = new CoreContext(server.Uri, "wrong-key"))
                {
                    var result = core.Context.SynchronizationService.Signin("alice", "alice-pw").Result;
                    Assert.Null(result.User);
                    Assert.StartsWith("Invalid app link", result.ErrorMessage);
                }
            }
        }

        [Fact]
        public void DownloadFillsANewDatabaseWithTheUsersSheets()
        {
            using (var server = new TestServer())
            using (var core = SignedIn(server))
            {
                Synchronize(core);

                using (var db = core.Context.DbContextFactory.Create())
                {
                    // Both of the user's sheets arrive. They are compared after sorting by id, so
                    // the order from GetSheetsForUser does not matter.
                    Assert.Equal(new[] { "s-north", "s-south" }, db.GetSheetsForUser("u-alice").Select(s => s.SheetId).OrderBy(id => id));
                    Assert.Contains(db.GetItemsForSheet("s-north"), i => i.ItemId == "i-001-a" && i.ParentItemId == "i-001");
                    Assert.Equal(8, db.GetPropertiesForSheet("s-north").Count());
                    Assert.Equal(22, db.GetItems<CodeTableValue>(v => v.CodeTableId == "ct-species").Count());
                    var height = db.GetPropertyValues(pv => pv.PropertyValueId == "pv-1").Single();
                    Assert.Equal(42, Assert.IsType<IntegerValue>(height.Value).Integer);
                    // The observation time is compared as a UTC date, so the local time zone of
                    // the test machine cannot shift it.
                    Assert.Equal(new DateTime(2024, 5, 2), height.ObservationDateTime.ToUniversalTime().Date);
                }
            }
        }

        [Fact]
        public void ChangedValuesAndNewSubitemsAreUploadedAndComeBackOnTheNextDownload()
        {
            using (var server = new TestServer())
            using (var core = SignedIn(server))
            {
                Synchronize(core);
                var subitemId = Guid.NewGuid().ToString();
                string propertyValueId;
                using (var db = core.Context.DbContextFactory.Create())
                {
                    var height = db.GetPropertyValues(pv => pv.ItemId == "i-001" && pv.PropertyId == "p-height").Single();
                    propertyValueId = height.PropertyValueId;
                    // The value is flagged IsChanged, the subitem IsNewItem, and the sheet is set
                    // to Synchronize. The checks after the second run expect both to be sent and
                    // both flags to be cleared by the download.
                    height.IsChanged = true;
                    height.SetIntegerValue(321);
                    db.UpdatePropertyValue(height);
                    db.InsertSubitem(new Item { ItemId = subitemId, ParentItemId = "i-002", DisplayValue = "new branch", IsNewItem = true, ETag = "local" });
                    db.UpdateSheetSynchronisationState("s-north", SheetSynchronisationState.Synchronize);
                }

                Synchronize(core);

                // The new subitem must reach the server's items. After the download, the changed
                // value keeps 321 with IsChanged false, and the subitem comes back with IsNewItem
                // false.
                Assert.Contains("new branch", server.Get("v2/items"));
                using (var db = core.Context.DbContextFactory.Create())
                {
                    var height = db.GetPropertyValues(pv => pv.PropertyValueId == propertyValueId).Single();
                    Assert.Equal(321, Assert.IsType<IntegerValue>(height.Value).Integer);
                    Assert.False(height.IsChanged);
                    Assert.Contains(db.GetItemsForSheet("s-north"), i => i.DisplayValue == "new branch" && !i.IsNewItem);
                }
            }
        }

        [Fact]
        public void AFinalSheetIsMarkedOnTheServerAndRemovedLocally()
        {
            using (var server = new TestServer())
            using (var core = SignedIn(server))
            {
                Synchronize(core);
                using (var db = core.Context.DbContextFactory.Create())
                {
                    // A sheet in the Final state is expected to be gone from the server's sheets
                    // after the next run, and from the local list.
                    db.UpdateSheetSynchronisationState("s-south", SheetSynchronisationState.Final);
                }

                Synchronize(core);

                Assert.DoesNotContain("s-south", server.Get("v2/sheets"));
                using (var db = core.Context.DbContextFactory.Create())
                {
                    Assert.Equal(new[] { "s-north" }, db.GetSheetsForUser("u-alice").Select(s => s.SheetId));
                }
            }
        }

        [Fact]
        public void LogEntriesMarkedByAnErrorReachTheLogManager()
        {
            using (var server = new TestServer())
            using (var core = SignedIn(server))
            {
                // The log manager address is the test server's address with a trailing slash.
                core.Settings.LogManagerUri = server.Uri + "/";
                var log = new DbLogger("SyncTests");
                log.Info(m => m("before the failure"));
                log.Error(m => m("the failure"));
                // Flushing the buffer before the sync writes both entries to the database. The
                // posted entries must include the info line logged before the error as well.
                DbLoggerBuffer.Instance.Flush();

                Synchronize(core);

                var posted = server.Get("logentries");
                Assert.Contains("before the failure", posted);
                Assert.Contains("the failure", posted);
            }
        }

        [Fact]
        public void APhotoTheServerDoesNotHoldIsNotWrittenAsAFile()
        {
            using (var server = new TestServer())
            using (var core = SignedIn(server))
            {
                // Wait wraps a failed task in an AggregateException, which ThrowsAny accepts
                // because it derives from Exception. No file for the photo may be left in
                // PhotoDirectory.
                Assert.ThrowsAny<Exception>(() => core.Context.SynchronizationService.DownloadPhoto("no-such-photo", "u-alice", null).Wait());
                Assert.False(System.IO.File.Exists(System.IO.Path.Combine(core.Settings.PhotoDirectory, "no-such-photo.jpg")));
            }
        }

        /// <summary>
        /// Returns a CoreContext whose sign-in succeeded, and the caller disposes it.
        /// </summary>
        private static CoreContext SignedIn(TestServer server)
        {
            var core = new CoreContext(server.Uri, TestServer.ApiKey);
            Assert.NotNull(core.Context.SynchronizationService.Signin("alice", "alice-pw").Result.User);
            return core;
        }

        private static void Synchronize(CoreContext core)
        {
            // Each call uses a new session id, shared by the upload and the download that follows
            // it. CancellationToken.None means neither step can be cancelled.
            var sessionId = Guid.NewGuid().ToString();
            var dialog = new SynchronisationDialog();
            core.Context.SynchronizationService.Synchronize(dialog, "u-alice", sessionId, CancellationToken.None).Wait();
            core.Context.SynchronizationService.UpdateLocalData(dialog, "u-alice", sessionId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Every member is empty, so progress and cancel messages are dropped.
        /// </summary>
        private class SynchronisationDialog : ISynchronisationDialog
        {
            public void UpdateMessage(string format, params object[] args)
            {
            }

            public void SetCancelRequestedMessage(string cancellingText)
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
