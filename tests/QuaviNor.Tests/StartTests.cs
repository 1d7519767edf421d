/*
 * Starts the device program without a signed-in session. It checks the first run, configuration
 * through app links, and sign-in both online and, with the server stopped, offline with the
 * remembered username. Some checks read the data folder directly for the database file, the log
 * folder and the backups folder.
 */
using System.IO;
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The app's start, its configuration by link and the login, through the device program.
    /// </summary>
    public class StartTests : AppTestBase
    {
        [Fact]
        public void TheAppStartsWithANewDatabaseAndOpensTheLoginScreen()
        {
            using (var device = StartDevice())
            {
                Assert.StartsWith("activity LoginActivity", device.Screen);
                Assert.Contains("No connection settings loaded.", device.Screen);
                Assert.Contains("Button#loginButton \"Sign in\" (disabled)", device.Screen);
            }
            // These folder checks run after the session is disposed, when the program has quit or
            // been killed.
            Assert.True(Directory.Exists(Path.Combine(DataFolder, "sdcard", "ebridafieldapp")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(DataFolder, "Documents", "logging")));
        }

        [Fact]
        public void AnAppLinkConfiguresTheAppAndAnotherOneReplacesItsData()
        {
            var database = Path.Combine(DataFolder, "Documents", "ebridafield.db3");
            using (var device = StartDevice())
            {
                Assert.Contains("Successfully configured for 'Test'", device.Do("open " + AppLink));
                Assert.StartsWith("activity LoginActivity", device.Do("dialog OK"));
                Assert.DoesNotContain("No connection settings loaded.", device.Screen);

                // Opening the same link again is recognised as unchanged and only needs OK.
                Assert.Contains("You already configured this app with the same settings for 'Test'", device.Do("open " + AppLink));
                device.Do("dialog OK");
                device.Do("type loginUsernameEdit alice");
                device.Do("type loginPasswordEdit alice-pw");
                device.Do("tap loginButton");
                Assert.True(File.Exists(database));

                var backups = Path.Combine(DataFolder, "sdcard", "ebridafieldapp", "backups");
                // A plain file where the backup folder should be makes the backup fail. The change
                // to another endpoint is then stopped, and the database is kept.
                File.WriteAllText(backups, "a file where the backup folder goes");
                device.Do("open http://ebridafield/?url=http://127.0.0.1:1&key=other");
                Assert.Contains("The database could not be backed up", device.Do("dialog Delete all data and continue"));
                device.Do("dialog OK");
                Assert.True(File.Exists(database));
                File.Delete(backups);

                // With the file gone, the same link asks again, and confirming deletes the
                // database after writing exactly one backup.
                Assert.Contains("You are about to change the endpoint address", device.Do("open http://ebridafield/?url=http://127.0.0.1:1&key=other"));
                Assert.Contains("Successfully configured", device.Do("dialog Delete all data and continue"));
                Assert.False(File.Exists(database));
                Assert.Single(Directory.GetFiles(Path.Combine(DataFolder, "sdcard", "ebridafieldapp", "backups")));

                Assert.Contains("Invalid settings URL", device.Do("open http://ebridafield/?url=not-a-url&key=x"));
            }
        }

        [Fact]
        public void ASeededUserSignsInOnlineAndOfflineOnceTheServerIsGone()
        {
            using (var device = StartDevice())
            {
                device.Do("open " + AppLink);
                device.Do("dialog OK");
                device.Do("type loginUsernameEdit alice");
                // A username alone leaves sign-in disabled, and the wrong password is then refused
                // online.
                Assert.Contains("Button#loginButton \"Sign in\" (disabled)", device.Screen);
                device.Do("type loginPasswordEdit wrong");
                Assert.Contains("Invalid username/password", device.Do("tap loginButton"));

                device.Do("type loginPasswordEdit alice-pw");
                device.Do("check ckbRememberUsername");
                var screen = device.Do("tap loginButton");
                // A tips screen may come first after signing in, and back dismisses it.
                if (screen.Contains("activity TipsActivity"))
                    screen = device.Do("back");
                Assert.StartsWith("activity SheetOverviewActivity \"Sheets\" - alice", screen);
                Assert.Contains("North field", device.Do("menu Synchronize"));
            }

            // A new session started after the server stops shows the remembered username. The same
            // password then signs in offline to the sheets stored by the sync above.
            StopServer();
            using (var device = StartDevice())
            {
                Assert.Contains("EditText#loginUsernameEdit \"alice\"", device.Screen);
                device.Do("type loginPasswordEdit alice-pw");
                var screen = device.Do("tap loginButton");
                Assert.StartsWith("activity SheetOverviewActivity", screen);
                Assert.Contains("North field", screen);
            }
        }
    }
}
