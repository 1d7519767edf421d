/*
 * Reads and writes the observation client's settings, mostly from Android's default shared
 * preferences, plus device state such as network, Bluetooth and the Android id. Preference-backed
 * properties read the preferences on every access, so a change made elsewhere shows up at once.
 * Numeric settings are stored as strings: some invalid values throw ApplicationException, while
 * MinPropertyViewWidth falls back to its default. Photo paths combine the app's external files
 * folder with a per-connection folder name, which GenerateConnectionDependentDirectory stores
 * under a key built from the backend URI and the API key. Subclasses supply the login image names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.Res;
using Android.Net;

using Android.Preferences;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Droid;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
	public abstract class AndroidObservationApiSettings : IObservationApiSettings
	{
		protected readonly Context _applicationContext;
		private readonly string _applicationName;
		private readonly string _applicationVersion;
		private readonly string _logManagerUri;
		private readonly string _publicDirectory;

		/// <summary>
		/// Returned by ConnectionType when Android reports no active network.
		/// </summary>
		private const string ConnectionTypeNotConnected = "NOT CONNECTED";

		public AndroidObservationApiSettings(Context applicationContext, string applicationName, string applicationVersion, string logManagerUri, string publicDirectory)
		{
			this._applicationContext = applicationContext;
			this._applicationName = applicationName;
			this._applicationVersion = applicationVersion;
			this._logManagerUri = logManagerUri;
			this._publicDirectory = publicDirectory;
		}

		/// <summary>
		/// Empty string when unset, so the per-connection directory key then begins with ':'.
		/// </summary>
		public string BackendUri
		{
			get { 
				return PreferenceManager
					.GetDefaultSharedPreferences(_applicationContext)
					.GetString("configuration_connection_backenduri", "");
			}
		}

	    /// <summary>
	    /// Looks up the folder name stored for the current backend and API key. The lookup key is
	    /// "{BackendUri}:{ApiKey}" with a null key taken as empty, so backend B without an API key
	    /// uses "B:". Until GenerateConnectionDependentDirectory has stored a GUID for that key,
	    /// the shared name "appdata" is returned, so different connections only get separate photo
	    /// folders after that call.
	    /// </summary>
	    public string ConnectionSettingsDependantDirectory
	    {
	        get
	        {
	            var settings = PreferenceManager
	                .GetDefaultSharedPreferences(_applicationContext);
	            var apikey = ApiKey ?? "";
	            var completeKey = $"{BackendUri}:{apikey}";
	            return settings.GetString(completeKey, "appdata");
	        }
	    }

		public abstract string LoginBackgroundName { get; }

		public abstract string LoginLogoName { get; }

		public string LogManagerUri
		{
			get { return this._logManagerUri; }
		}

		public virtual string ApplicationName
		{
			get { return this._applicationName; }
		}

		public virtual string ApplicationVersion
		{
			get { return this._applicationVersion; }
		}
		
		/// <summary>
		/// Null when unset; code that builds the directory key replaces null with an empty string.
		/// </summary>
		public string ApiKey
		{
			get
			{
				return PreferenceManager
					.GetDefaultSharedPreferences(_applicationContext)
					.GetString("configuration_api_key", null);
			}
		}

		/// <summary>
		/// The getter has a side effect: a stored address that BluetoothHelper cannot resolve to a
		/// device is removed from preferences and null is returned, so later reads return null
		/// without another lookup. An empty stored string also yields null but is left in place.
		/// </summary>
		public string SelectedBluetoothScannerMacAddress
		{
			get 
			{
				var settings = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
				var macAddress = settings.GetString("selectedBluetoothDevice", null);
				if (!String.IsNullOrEmpty(macAddress))
				{
					var storedDevice = BluetoothHelper.FindBluetoothDevice(macAddress);
					if (storedDevice != null)
					{
						return macAddress;
					}
					
					//delete invalid string
					var editor = settings.Edit();
					editor.Remove("selectedBluetoothDevice");
					editor.Apply();
				}

				return null;
			}

			set 
			{
				var settings = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
				var editor = settings.Edit();
				editor.PutString("selectedBluetoothDevice", value);
				// Apply updates the in-memory preferences at once and writes to disk in the
				// background, unlike the Commit calls in the later setters.
				editor.Apply();
			}
		}

		public string BluetoothEndOfLineIndicatorAscii
		{
			get 
			{
				// Returned as the raw string, default "10", without parsing or validation.
				return PreferenceManager.GetDefaultSharedPreferences(_applicationContext).GetString(
					"configuration_bluetooth_endofline_indicator", 
					"10");
			}
		}

		public bool IsBluetoothEnabled
		{
			get 
			{				
				// DefaultAdapter is null on devices without Bluetooth, so that case reports false
				// instead of throwing.
				var adapter = BluetoothAdapter.DefaultAdapter;
				return adapter != null && adapter.IsEnabled;
			}
		}

		public bool WasLastBluetoothConnectAttemptSuccess
		{
			get {
				return PreferenceManager.GetDefaultSharedPreferences(_applicationContext).GetBoolean("configuration_was_last_bluetooth_connection_attempt_successful", false);
			}
			set {
				var editor = PreferenceManager.GetDefaultSharedPreferences(_applicationContext).Edit();
				editor.PutBoolean("configuration_was_last_bluetooth_connection_attempt_successful", value);
				editor.Apply();
			}
		}

		/// <summary>
		/// Stored as a number of minutes in text form: the default "2" gives two minutes and "0.5"
		/// gives thirty seconds. Double.TryParse uses the current culture, and non-numeric text
		/// throws instead of falling back.
		/// </summary>
		public TimeSpan ConnectionTimeout
		{
			get
			{
				double timeout;
				if (!Double.TryParse(PreferenceManager
										.GetDefaultSharedPreferences(_applicationContext)
										.GetString("configuration_connection_timeout", "2"),
									out timeout))
				{
					throw new ApplicationException("unable to retrieve 'configuration_connection_timeout' from preferences");
				}

				return TimeSpan.FromMinutes(timeout);
			}
		}
		
		public virtual bool CompressImages
		{
			get
			{
				return PreferenceManager
					.GetDefaultSharedPreferences(_applicationContext)
					.GetBoolean("configuration_image_compression", false);
			}
		}

		/// <summary>
		/// Zero or less means no limit and maps to Int32.MaxValue: "0" and "-1" both return
		/// Int32.MaxValue, while the default "100" returns 100. Non-numeric text throws
		/// ApplicationException.
		/// </summary>
		public int MaxNumberOfPropertyValuesToUpload
		{
			get
			{
				int maxValues;
				if (!Int32.TryParse(PreferenceManager
										.GetDefaultSharedPreferences(_applicationContext)
										.GetString("configuration_connection_max_nr_pv_upload", "100"),
									out maxValues))
				{
					throw new ApplicationException("unable to retrieve 'configuration_connection_max_nr_pv_upload' from preferences");
				}

				if (maxValues <= 0) return Int32.MaxValue;
				return maxValues;
			}			
		}

        /// <summary>
        /// Same rules as MaxNumberOfPropertyValuesToUpload, with a default of "20": non-positive
        /// values map to Int32.MaxValue and non-numeric text throws.
        /// </summary>
        public int ShowCodetableFilter
        {
            get
            {
                int numberOfItems;
                if (!Int32.TryParse(PreferenceManager
                                        .GetDefaultSharedPreferences(_applicationContext)
                                        .GetString("configuration_obervation_show_codetable_filter", "20"),
                                    out numberOfItems))
                {
                    throw new ApplicationException("unable to retrieve 'configuration_obervation_show_codetable_filter' from preferences");
                }

                if (numberOfItems <= 0) return Int32.MaxValue;
                return numberOfItems;
            }
        }

		/// <summary>
		/// Fixed at 100 and not read from preferences.
		/// </summary>
		public int MaxNumberOfItemsToUpload
		{
			get
			{
				return 100;
			}
		}

		public virtual bool IsOnline
		{
			get
			{
				var activeNetworkInfo = GetConnectivityManager().ActiveNetworkInfo;

				// IsConnectedOrConnecting also counts a network that is still connecting as
				// online.
				return activeNetworkInfo != null && activeNetworkInfo.IsConnectedOrConnecting;
			}
		}

		/// <summary>
		/// Gives the active network's type name, or the "NOT CONNECTED" constant when there is no
		/// active network.
		/// </summary>
		public string ConnectionType
		{
			get
			{
				var activeNetworkInfo = GetConnectivityManager().ActiveNetworkInfo;

				if (activeNetworkInfo == null)
				{
					return ConnectionTypeNotConnected;
				}

				return activeNetworkInfo.TypeName;
			}
		}

		public string PublicDirectory
		{
			get { return _publicDirectory; }
		}

		/// <summary>
		/// Root of the app's own folder on external storage; PhotoDirectory builds on it.
		/// </summary>
		private string PersonalDirectory
		{
			get
			{
				return _applicationContext.GetExternalFilesDir(null).AbsolutePath;
			}
		}

	    /// <summary>
	    /// Result is {external files dir}/pictures/{folder}/, where folder is the GUID or "appdata"
	    /// from ConnectionSettingsDependantDirectory. The trailing '/' marks the result as a
	    /// directory.
	    /// </summary>
	    public string PhotoDirectory
	    {
	        get
	        {				
	            return System.IO.Path.Combine(
	                PersonalDirectory,
                    "pictures",
                    ConnectionSettingsDependantDirectory + "/"
	            );
	        }
	    }

		/// <summary>
		/// Thumbnails sit in a thumbs/ subfolder of the current connection's photo folder, so they
		/// change along with the backend and API key.
		/// </summary>
		public string ThumbnailDirectory
		{
			get
			{
				return System.IO.Path.Combine(PhotoDirectory, "thumbs/");
			}
		}

		private ConnectivityManager GetConnectivityManager()
		{
			return (ConnectivityManager)_applicationContext.GetSystemService(Context.ConnectivityService);
		}

		/// <summary>
		/// Android's per-device id from secure settings.
		/// </summary>
		public string DeviceId
		{
			get { return Android.Provider.Settings.Secure.GetString(_applicationContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId); }
		}

		public bool ShowDefaultsWhenOpeningSheet
		{
			get {
				return PreferenceManager
					.GetDefaultSharedPreferences(_applicationContext)
					.GetBoolean("show_defaults_on_sheet_open", false);
			}
		}

		public string LastUsedUsername
	    {
	        get
	        {
	            return PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext)
                    .GetString("configuration_signin_remembered_username", null);
	        }
	        // Commit writes synchronously, so the value is on disk when the setter returns.
	        set
	        {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
	            var editor = settings.Edit();
	            editor.PutString("configuration_signin_remembered_username", value);
	            editor.Commit();
	        }
	    }

	    public bool RememberUsername
	    {
	        get
	        {
                return PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext)
                    .GetBoolean("configuration_signin_remember_username", false);
	        }
	        set
	        {
                var settings = PreferenceManager
	                .GetDefaultSharedPreferences(_applicationContext);
	            var editor = settings.Edit();
	            editor.PutBoolean("configuration_signin_remember_username", value);
	            editor.Commit();
	        }
	    }

	    /// <summary>
	    /// Stored as a string like the other numeric settings, but non-integer text falls back to
	    /// 200 instead of throwing. Zero and negative values are returned as they are.
	    /// </summary>
	    public int MinPropertyViewWidth
        {
	        get
	        {
                if (Int32.TryParse(PreferenceManager
                                        .GetDefaultSharedPreferences(_applicationContext)
                                        .GetString("configuration_min_property_view_width", 
                                                    "200"),
                                   out var width))
                {
                    return width;
                }

                return 200;
	        }
	        set
            {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
                var editor = settings.Edit();

                // Written back as a string so that the getter's string parse can read it.
                var strValue = Convert.ToString(value);
                editor.PutString("configuration_min_property_view_width", strValue);
                editor.Commit();
            }
	    }

        public bool MovedPicturesToPrivateFolder
        {
            get
            {
                return PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext)
                    .GetBoolean("picturesmovedtoprivatedir", false);
            }
            set
            {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
                var editor = settings.Edit();
                editor.PutBoolean("picturesmovedtoprivatedir", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// The preference key is computed by PreferenceKeyNames on each access and is not a fixed
        /// string.
        /// </summary>
        public bool HasShownTips
        {
            get
            {
                return PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext)
                    .GetBoolean(PreferenceKeyNames.GetHasShownTipsKeyForCurrentAppVersion(), false);
            }
            set
            {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
                var editor = settings.Edit();

                editor.PutBoolean(PreferenceKeyNames.GetHasShownTipsKeyForCurrentAppVersion(), value);

                editor.Commit();
            }
        }

        public bool ScanForValue
        {
            get
            {
                return PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext)
                    .GetBoolean("config_scan_for_value", false);
            }
            set
            {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
                var editor = settings.Edit();

                editor.PutBoolean("config_scan_for_value", value);

                editor.Commit();
            }
        }

        /// <summary>
        /// When the preference is unset, the default comes from a string resource.
        /// </summary>
        public string ScanIntentAction
        {
            get
            {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
                var actionDefault = _applicationContext.GetString(Resource.String.configuration_scan_intent_action_default);

                return settings.GetString("config_scan_intent_action", actionDefault);
            }
        }


        public string ScanIntentExtraBarcode
        {
            get
            {
                var settings = PreferenceManager
                    .GetDefaultSharedPreferences(_applicationContext);
                var extraBarcodeDefault = _applicationContext.GetString(Resource.String.configuration_scan_intent_extra_barcode_name_default);

                return settings.GetString("config_scan_intent_extra_barcode", extraBarcodeDefault);
            }
        }

        /// <summary>
        /// Creates and stores a new GUID folder name for the current "{BackendUri}:{ApiKey}" key
        /// only if none exists yet, so repeated calls keep the same folder.
        /// ConnectionSettingsDependantDirectory returns "appdata" until this has run for that
        /// connection.
        /// </summary>
        public void GenerateConnectionDependentDirectory()
        {
            var settings = PreferenceManager
                .GetDefaultSharedPreferences(_applicationContext);
            var apikey = this.ApiKey ?? "";
            var completeKey = $"{this.BackendUri}:{apikey}";
            // Default null here, not "appdata" as in the property, so that a missing entry can be
            // detected.
            var remoteName = settings.GetString(completeKey, null);
            if (remoteName == null)
            {
                var guid = Guid.NewGuid().ToString();
                var editor = settings.Edit();
                editor.PutString(completeKey, guid);
                editor.Commit();
            }
        }
    }
}
