/*
 * Holds the settings that the client core reads as plain in-memory properties, with fixed defaults
 * such as online over WIFI and a 15-second timeout. Only the constructor's folder decides where
 * files go: for folder "/t", PublicDirectory is "/t/public" and PhotoDirectory is
 * "/t/connection/photos". Each test can therefore pass its own folder and keep its files apart.
 */
using System;
using System.IO;
using NORVEVIA.ObservationApi.Client.Core.Communication;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The app's settings for tests of the core alone, in a folder of their own.
    /// </summary>
    public class TestSettings : IObservationApiSettings
    {
        public TestSettings(string folder)
        {
            // Path.Combine uses the platform's separator, so these paths differ in form between
            // Windows and Unix.
            PublicDirectory = Path.Combine(folder, "public");
            ConnectionSettingsDependantDirectory = Path.Combine(folder, "connection");
        }

        public string BackendUri { get; set; }
        /// <summary>
        /// This has no setter, so once built the object cannot point its photo and thumbnail
        /// folders anywhere else.
        /// </summary>
        public string ConnectionSettingsDependantDirectory { get; }
        public string LogManagerUri { get; set; }
        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds(15);
        public bool CompressImages { get; set; }
        public bool IsOnline { get; set; } = true;
        public string ConnectionType { get; set; } = "WIFI";
        public string LoginBackgroundName { get; set; }
        public string LoginLogoName { get; set; }
        public string PublicDirectory { get; }
        /// <summary>
        /// This is computed on each read, so it always follows the connection folder and is never
        /// stored.
        /// </summary>
        public string PhotoDirectory => Path.Combine(ConnectionSettingsDependantDirectory, "photos");
        public string ThumbnailDirectory => Path.Combine(ConnectionSettingsDependantDirectory, "thumbnails");
        public string DeviceId { get; set; } = "test-device";
        public string ApplicationName { get; set; } = "DalmeLiaField";
        public string ApplicationVersion { get; set; } = "1.0.0";
        public string ApiKey { get; set; }
        public int MaxNumberOfPropertyValuesToUpload { get; set; } = 100;
        public int MaxNumberOfItemsToUpload { get; set; } = 50;
        public int ShowCodetableFilter { get; set; } = 10;
        public string SelectedBluetoothScannerMacAddress { get; set; }
        public string BluetoothEndOfLineIndicatorAscii { get; set; } = "13 10";
        public bool IsBluetoothEnabled { get; set; }
        public bool WasLastBluetoothConnectAttemptSuccess { get; set; }
        public bool ShowDefaultsWhenOpeningSheet { get; set; }
        public string LastUsedUsername { get; set; }
        public bool RememberUsername { get; set; }
        public int MinPropertyViewWidth { get; set; } = 120;
        public bool MovedPicturesToPrivateFolder { get; set; }
        public bool HasShownTips { get; set; }
        public bool ScanForValue { get; set; }
        public string ScanIntentAction { get; set; }
        public string ScanIntentExtraBarcode { get; set; }

        public void GenerateConnectionDependentDirectory()
        {
            // This creates only the connection folder and any missing parents, and does nothing if
            // it already exists; the photo, thumbnail and public folders are not created here.
            Directory.CreateDirectory(ConnectionSettingsDependantDirectory);
        }
    }
}
