/*
 * Drives the app through a DeviceSession with text commands ("open", "dialog", "tap", "type",
 * "menu", "row", "swipe", "bt-pair", "bt", "bt-off") and checks the screen text that Do returns or
 * that Screen holds. Each test class instance gets its own DataFolder from AppTestBase, so
 * sessions started within one test share stored settings, while separate tests start empty.
 * ConfigurationScreen reaches the configuration screens without signing in; the backup test signs
 * in first and walks back to the login screen.
 */
using System.IO;
using Xunit;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The screens reached from the login screen's configuration button, through the device.
    /// </summary>
    public class ConfigurationTests : AppTestBase
    {
        /// <summary>
        /// Opening AppLink sets the server address and API key, and the dialog confirms them; every
        /// call starts a new DeviceSession over the same DataFolder, so a second call sees what the
        /// first one saved.
        /// </summary>
        private DeviceSession ConfigurationScreen()
        {
            var device = StartDevice();
            device.Do("open " + AppLink);
            device.Do("dialog OK");
            device.Do("tap loginConfigurationButton");
            return device;
        }

        [Fact]
        public void SettingsAreShownSavedAndAnEmptiedScanActionIsReset()
        {
            using (var device = ConfigurationScreen())
            {
                // Each setting is rendered as its key, its quoted title, then its value; the
                // address and key shown are the ones carried by AppLink.
                Assert.Contains("configuration_connection_backenduri \"Server address\" " + ServerUri, device.Screen);
                Assert.Contains("configuration_api_key \"API key\" " + TestServer.ApiKey, device.Screen);
                Assert.Contains("configuration_app_info_version \"App version\" 1.0.0", device.Screen);
                Assert.Contains("configuration_image_compression \"Compress images\" Make photos smaller before they are stored [x]\n", device.Screen);
                // Do returns the screen after the command, so the value is checked straight from
                // the typing step.
                Assert.Contains("\"Connection timeout\" 30 minutes", device.Do("type configuration_connection_timeout 30"));
                Assert.Contains("\"Minimum property width\" Large (250)", device.Do("type configuration_min_property_view_width 250"));
                Assert.Contains("config_scan_intent_extra_barcode \"Barcode extra name\"  = \"code\"", device.Do("type config_scan_intent_extra_barcode code"));
                // Typing with no text empties the action; the expected value is
                // "quavinor.droid.SCAN" again, which is the reset named by the test.
                Assert.Contains("config_scan_intent_action \"Scan intent action\"  = \"quavinor.droid.SCAN\"", device.Do("type config_scan_intent_action"));
            }
            // A second session over the same DataFolder: the timeout and barcode extra typed above
            // must still be there after the restart.
            using (var device = ConfigurationScreen())
            {
                Assert.Contains("\"Connection timeout\" 30 minutes", device.Screen);
                Assert.Contains("= \"code\"", device.Screen);
            }
        }

        [Fact]
        public void ADatabaseBackupIsWrittenAfterConfirmation()
        {
            using (var device = SignedIn())
            {
                // After sign-in the sheet overview is open; going back reaches the login screen,
                // where the configuration button is.
                device.Do("back");
                device.Do("tap loginConfigurationButton");
                Assert.Contains("Are you sure you want to backup the database?", device.Do("tap configuration_database_backup"));
                device.Do("dialog Yes");
            }
            // Counted after the using block has disposed the device session; the test expects
            // exactly two files in the backups folder.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(DataFolder, "sdcard", "ebridafieldapp", "backups")).Length);
        }

        [Fact]
        public void TheEventLogListsTodaysEntriesAndIsCleared()
        {
            using (var device = ConfigurationScreen())
            {
                Assert.Contains("Starting application...", device.Do("tap configuration_event_log"));
                Assert.Contains("\"Hide DEBUG entries\"", device.Do("menu Show DEBUG entries"));
                // After clearing, the list must have no first row at all.
                Assert.DoesNotContain("row 0", device.Do("menu Clear log"));
            }
        }

        [Fact]
        public void WhatsNewPagesThroughTheTips()
        {
            using (var device = ConfigurationScreen())
            {
                var screen = device.Do("tap configuration_whats_new");
                Assert.Contains("TextView#txtTitle \"Synchronise your sheets\"", screen);
                Assert.Contains("ImageView#imgTipImage drawable/tip_sync", screen);
                // Swiping vpTips to page index 1 shows the second tip.
                Assert.Contains("TextView#txtTitle \"Refine the list\"", device.Do("swipe vpTips 1"));
            }
        }

        [Fact]
        public void ABluetoothScannerIsSelectedConnectedReadAndDisconnected()
        {
            using (var device = ConfigurationScreen())
            {
                // Registers a paired device with this name and address before the Bluetooth test
                // screen is opened, so the selection list has one row.
                device.Do("bt-pair Scanner 00:11:22:33:44:55");
                device.Do("tap configuration_test_bluetooth_device");
                Assert.Contains("\"Scanner\"", device.Do("menu Select bluetooth device"));
                Assert.Contains("Connected with device 'Scanner'", device.Do("row bluetoothDeviceRecyclerView 0"));
                // A scanned text is shown prefixed with the device name and its address in
                // parentheses.
                Assert.Contains("Scanner(00:11:22:33:44:55): ABC-123", device.Do("bt ABC-123"));
                Assert.Contains("toast \"Copied to clipboard\"", device.Do("menu Copy scanned text to clipboard"));
                device.Do("menu Connected with 'Scanner'");
                Assert.Contains("Device 'Scanner' disconnected.", device.Do("tap btnDisconnect"));
                device.Do("dialog OK");

                device.Do("back");
                // With Bluetooth off, selecting a device hands over to Android's request to turn
                // Bluetooth on, shown as waiting for another app on REQUEST_ENABLE.
                device.Do("bt-off");
                device.Do("tap configuration_test_bluetooth_device");
                Assert.Contains("waiting for another app: android.bluetooth.adapter.action.REQUEST_ENABLE", device.Do("menu Select bluetooth device"));
            }
        }
    }
}
