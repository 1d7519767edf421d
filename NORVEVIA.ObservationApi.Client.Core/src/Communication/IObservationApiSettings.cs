/*
 * Configuration the client reads: backend address, timeout and API key, local directories, upload
 * batch limits, device and application identity, and Bluetooth and barcode-scan options. The
 * members with setters can also be changed through this interface, such as the last username, the
 * selected scanner and several flags.
 */
using NORVEVIA.ObservationApi.Client.Core.Communication;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface IObservationApiSettings
    {
        /// <summary>
        /// BackendUri, ConnectionTimeout and ApiKey match the three constructor arguments of
        /// UnauthenticatedHttpClientFactory.
        /// </summary>
        string BackendUri { get; }

        string ConnectionSettingsDependantDirectory { get; }

        string LogManagerUri { get; }

        TimeSpan ConnectionTimeout { get; }

        bool CompressImages { get; }

        bool IsOnline { get; }

        string ConnectionType { get; }

        string LoginBackgroundName { get; }

        string LoginLogoName { get; }

        string PublicDirectory { get; }

        /// <summary>
        /// AndroidFileSystem.DeletePhotoFiles combines PhotoDirectory and ThumbnailDirectory with
        /// the same photo FileName, so one name locates both copies.
        /// </summary>
        string PhotoDirectory { get; }

        string ThumbnailDirectory { get; }

        string DeviceId { get; }

        string ApplicationName { get; }

        string ApplicationVersion { get; }

        string ApiKey { get; }

        int MaxNumberOfPropertyValuesToUpload { get; }

        int MaxNumberOfItemsToUpload { get; }

        int ShowCodetableFilter { get; }
        void GenerateConnectionDependentDirectory();

        string SelectedBluetoothScannerMacAddress { get; set; }
        string BluetoothEndOfLineIndicatorAscii { get; }
        bool IsBluetoothEnabled { get; }
        bool WasLastBluetoothConnectAttemptSuccess { get; set; }
        bool ShowDefaultsWhenOpeningSheet { get; }
        string LastUsedUsername { get; set; }
        bool RememberUsername { get; set; }
        int MinPropertyViewWidth { get; set; }
        bool MovedPicturesToPrivateFolder { get; set; }
        bool HasShownTips { get; set; }
        bool ScanForValue { get; set; }
        string ScanIntentAction { get;  }
        string ScanIntentExtraBarcode { get;  }
    }
}
