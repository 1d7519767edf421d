/*
 * Presents the app's settings from the default shared preferences as a preference screen.
 * Summaries show the stored values, and some entries open other screens (event log, tips,
 * Bluetooth device test) or ask the presenter to back up the database. The presenter is built in
 * OnActivityCreated from the context id in the host activity's intent, before the preferences are
 * inflated and their summaries filled. While resumed, the fragment listens for preference changes:
 * it refreshes the matching summary, or writes back a default for the two scan-intent settings
 * when they are cleared. The presenter also supplies the component version text and whether image
 * compression may be edited, and it reports back through DisplayMessage and ShowYesNoAlertToUser.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Log;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Tips;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Configuration
{
    /// <summary>
    /// Fragment for modifying users configuration
    /// http://developer.xamarin.com/guides/android/application_fundamentals/preferences/
    /// </summary>
    public class ConfigurationFragment : PreferenceFragment, IConfigurationView, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        /// <summary>
        /// Key of the context id extra in the host activity's intent; this fragment only reads it.
        /// </summary>
        public const string ParameterContextId = "ContextId";

        private IConfigurationPresenter _presenter;

        /// <summary>
        /// Throws until CreateConfigurationPresenter has run in OnActivityCreated.
        /// </summary>
        private IConfigurationPresenter Presenter
        {
            get
            {
                if (_presenter == null)
                {
                    throw new ApplicationException("Presenter cannot be null");
                }

                return _presenter;
            }
            set { _presenter = value; }
        }

        /// <summary>
        /// Reads the host activity's intent, so it only works while the fragment is attached; the
        /// same id is forwarded to every activity opened from here.
        /// </summary>
        private string ContextId
        {
            get
            {
                return Activity.Intent.GetStringExtra(ParameterContextId);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The presenter must exist first, because InitializePreferences reads
            // AllowEditCompressImages and VersionString, and the XML must be inflated before any
            // FindPreference lookup.
            CreateConfigurationPresenter();
            AddPreferencesFromResource(Resource.Xml.preferences);
            InitializePreferences();
        }

        private void CreateConfigurationPresenter()
        {
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);

            if (context == null)
            {
                throw new ApplicationException(string.Format("Unable to create presenter. No context with id {0}", ContextId));
            }

            Presenter = context.CreateConfigurationPresenter();
        }

        private void InitializePreferences()
        {
            ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Activity.ApplicationContext);

            // Summaries are filled once here, because the change listener registered in OnResume
            // only reports later changes.
            UpdateBackendUriSummary(sharedPreferences, "configuration_connection_backenduri");
            UpdateConnectionTimeoutSummary(sharedPreferences, "configuration_connection_timeout");
            UpdateApiKeySummary(sharedPreferences, "configuration_api_key");
            UpdateMinimumPropertyViewWidthSummary(sharedPreferences, "configuration_min_property_view_width");

            FindPreference("configuration_database_backup").PreferenceClick += HandleDatabaseBackupPreferenceClick;
            FindPreference("configuration_event_log").PreferenceClick += EventLogOnPreferenceClick;
            FindPreference("configuration_whats_new").PreferenceClick += WhatsNewPreferenceClick;
            FindPreference("configuration_test_bluetooth_device").PreferenceClick += HandleTestBluetoothDevicePreferenceClick;

            // When the presenter disallows editing, the image compression entry is disabled;
            // nothing in this class enables it again.
            if (!Presenter.AllowEditCompressImages)
            {
                FindPreference("configuration_image_compression").Enabled = false;
            }

            UpdateAppInfoRegCompVersionSummary("configuration_app_info_regcomp_version");
            UpdateAppInfoVersionSummary("configuration_app_info_version");
        }

        private void HandleDatabaseBackupPreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            Presenter.BackupDatabase(this);
        }

        private void HandleTestBluetoothDevicePreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // The context id is passed on so the test activity resolves the same context and
            // presenter.
            var intent = new Intent(Activity, typeof(BluetoothDeviceTestActivity));
            intent.PutExtra(BluetoothDeviceTestActivity.ParameterContextId, ContextId);
            StartActivity(intent);
        }

        public void ShowYesNoAlertToUser(string title, string message, Action positiveButtonAction)
        {
            // Not cancelable, so the user must choose: Yes runs the given action, and No only
            // closes the dialog.
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("Yes", (sender, args) => positiveButtonAction())
                .SetNegativeButton("No", (sender, args) => { })
                .Show();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Registration in OnResume is paired with unregistration in OnPause, so the fragment
            // only receives change events while it is in the foreground.
            PreferenceManager.GetDefaultSharedPreferences(Activity.ApplicationContext)
                .RegisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnPause()
        {
            base.OnPause();

            PreferenceManager.GetDefaultSharedPreferences(Activity.ApplicationContext)
                .UnregisterOnSharedPreferenceChangeListener(this);
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // Keys not listed are ignored; the four display keys refresh their summary, and the
            // two scan-intent keys are checked for emptiness.
            switch (key)
            {
                case "configuration_connection_backenduri":
                    UpdateBackendUriSummary(sharedPreferences, key);
                    break;
                case "configuration_connection_timeout":
                    UpdateConnectionTimeoutSummary(sharedPreferences, key);
                    break;
                case "configuration_api_key":
                    UpdateApiKeySummary(sharedPreferences, key);
                    break;
                case "configuration_min_property_view_width":
                    UpdateMinimumPropertyViewWidthSummary(sharedPreferences, key);
                    break;
                case "config_scan_intent_action":
                    ValidateScanIntentActionSetting(sharedPreferences);
                    break;
                case "config_scan_intent_extra_barcode":
                    ValidateScanIntentExtraBarcodeSetting(sharedPreferences);
                    break;
            }
        }

        private void ValidateScanIntentActionSetting(ISharedPreferences sharedPreferences)
        {
            // A cleared or missing value is replaced by the resource default and committed, and
            // the EditTextPreference text is set so the field shows it. A change event caused by
            // this write finds a non-empty value and stops.
            if (string.IsNullOrEmpty(sharedPreferences.GetString("config_scan_intent_action", null)))
            {
                var editor = sharedPreferences.Edit();
                var preference = FindPreference("config_scan_intent_action") as EditTextPreference;
                var defaultValue = Context.GetString(Resource.String.configuration_scan_intent_action_default);
                editor.PutString("config_scan_intent_action", defaultValue);
                editor.Commit();

                preference.Text = defaultValue;
            }
        }

        private void ValidateScanIntentExtraBarcodeSetting(ISharedPreferences sharedPreferences)
        {
            // Same rule as the scan action: an empty barcode extra name is reset to its resource
            // default in both the stored preferences and the preference field.
            if (string.IsNullOrEmpty(sharedPreferences.GetString("config_scan_intent_extra_barcode", null)))
            {
                var editor = sharedPreferences.Edit();
                var preference = FindPreference("config_scan_intent_extra_barcode") as EditTextPreference;
                var defaultValue = Context.GetString(Resource.String.configuration_scan_intent_extra_barcode_name_default);
                editor.PutString("config_scan_intent_extra_barcode", defaultValue);
                editor.Commit();

                preference.Text = defaultValue;
            }
        }

        void UpdateAppInfoRegCompVersionSummary(string key)
        {
            // Shows the presenter's version string rather than anything stored in preferences.
            FindPreference(key).Summary = Presenter.VersionString;
        }

        void UpdateAppInfoVersionSummary(string key)
        {
            var preference = FindPreference(key);

            // The app's versionName is read from the package manager (flags 0) for this package.
            var versionString = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0).VersionName;

            preference.Summary = versionString;
        }

        private void EventLogOnPreferenceClick(object sender, Preference.PreferenceClickEventArgs preferenceClickEventArgs)
        {
            var intent = ViewLogActivity.NewInstance(Activity, ContextId);
            StartActivity(intent);           
        }

        private void WhatsNewPreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            var intent = TipsActivity.CreateIntent(Activity, ContextId);
            StartActivity(intent);
        }

        private Preference FindPreference(string key)
        {
            // Wraps the key as a Java string to call the base overload that takes a character
            // sequence.
            return base.FindPreference(new Java.Lang.String(key));
        }

        void UpdateConnectionTimeoutSummary(ISharedPreferences sharedPreferences, string key)
        {
            Preference preference = FindPreference(key);

            // The stored value, or "2" when unset, is looked up in the entry values array, and the
            // entry at the same index becomes the summary. The two arrays must therefore be
            // parallel and contain the stored value.
            string value = sharedPreferences.GetString(key, "2");

            string[] entries = Resources.GetTextArray(Resource.Array.configuration_connection_timeout_dialog_entries);
            int index = Array.IndexOf<string>(Resources.GetTextArray(Resource.Array.configuration_connection_timeout_dialog_entryvalues), value);

            preference.Summary = entries[index];
        }

        void UpdateBackendUriSummary(ISharedPreferences sharedPreferences, string key)
        {
            Preference preference = FindPreference(key);

            // The stored backend URI is shown as-is, and is empty when it has never been set.
            string value = sharedPreferences.GetString(key, string.Empty);

            preference.Summary = value;
        }

        void UpdateApiKeySummary(ISharedPreferences sharedPreferences, string key)
        {
            Preference preference = FindPreference(key);

            // The summary shows the stored value itself, or an empty string when unset.
            string value = sharedPreferences.GetString(key, string.Empty);

            preference.Summary = value;
        }

        void UpdateMinimumPropertyViewWidthSummary(ISharedPreferences sharedPreferences, string key)
        {
            Preference preference = FindPreference(key);
			
            string value = sharedPreferences.GetString(key, "200"); //200
			
            // The values and titles arrays are parallel: the index of the stored value selects the
            // title.
            string[] widthValues = Resources.GetTextArray(Resource.Array.configuration_min_property_view_width_values);
            string[] widthTitles = Resources.GetTextArray(Resource.Array.configuration_min_property_view_width_titles);
			
            var index = Array.IndexOf<string>(widthValues, value);
			
			// A value not present in the values array shows as text instead, e.g. a stored "250"
			// that is not listed gives "Unsupported: 250".
			if (index == -1)
            {
                preference.Summary = string.Format("Unsupported: {0}", value);
			    return;
			}

            preference.Summary = widthTitles[index];
        }

        public void DisplayMessage(string message)
        {
            // A null message is ignored; otherwise a short toast is shown using the application
            // context.
            if (message == null)
            {
                return;
            }

            Toast.MakeText(Activity.ApplicationContext, message, ToastLength.Short).Show();
        }
    }
}
