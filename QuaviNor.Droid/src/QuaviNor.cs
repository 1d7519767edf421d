/*
 * Sets up logging, settings and the observation API context once per process, in OnCreate, which
 * Android runs before any activity starts. The order in OnCreate matters. Mappings are configured
 * first, then the database log buffer is initialised, then the log factory is installed. After
 * that the settings are built, and the context is created and registered under the shared context
 * id. Default preferences are seeded last. A handler hooked in the constructor logs uncaught
 * managed exceptions as fatal.
 */
using System;
using System.IO;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.UI.Droid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using Norvevia.ObservationApi.Client.Core.Droid.Bluetooth;
using Android.App;
using Android.Content;
using Java.IO;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using ILogger = NORVEVIA.ObservationApi.Client.Core.Logging.ILogger;

namespace QuaviNor.Droid
{
    [Application]
    public class QuaviNor : Application
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built-in log manager address, used when the preference below holds no value.
        /// </summary>
        private const string LogManagerUri = "https://test.logs.example/MockLogManager/api/";
        /// <summary>
        /// A shared preference that points the log uploads at another log manager for a run.
        /// </summary>
        public const string LogManagerUriPreferenceKey = "log_manager_uri";
        private const string LogDatabaseFileName = "logging.sqlite";
        public const string DalmeliaFieldContextId = "dalmelia-field";

		public QuaviNor(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // The handler is attached in the constructor, so it is already in place before
            // OnCreate runs.
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // code to log the unhandled exception.
            LogUtils.LogFatalUnhandledException(Log, e.Exception);
        }

        public override void OnCreate()
        {
            base.OnCreate();
            var fileSystem = new AndroidFileSystem(ApplicationContext);
            MappingConfiguration.ConfigureMappings();

			// The main database and the log database both live in the personal folder, while the
			// public path points at external storage. For a personal folder P, these are
			// P/ebridafield.db3 and P/DalmeliaAppLogDb.sqlite.
			string databasePath = GetDatabasePath();
			string publicPath = GetPublicPath();
            string personalFolder = GetPersonalFolderPath();
            string logDatabasePath = System.IO.Path.Combine(personalFolder, "DalmeliaAppLogDb.sqlite");

            var logEntryDetailsProvider = new AggregateLogEntryDetailsProvider(AndroidLogEntryDetailsProvider.Instance, new ServiceExtraInfoValuesLogEntryDetailsProvider(DalmeliaFieldContextId, "# "));
            // The buffer is initialised here, before the factory below begins handing out loggers
            // that include a DbLogger.
            DbLoggerBuffer.Instance.Initialize(fileSystem, logDatabasePath, logEntryDetailsProvider, 3, 30, 2083328);

            // The personal folder, not the external public path, is passed as the factory's
            // directory. File logs therefore land in the personal folder's "logging" subfolder.
            LogManager.LogFactory = new DalmeLiaLogFactory(fileSystem, personalFolder);

            // A stored log_manager_uri preference overrides the built-in log manager address for
            // this run; without one, the constant is used.
            var dalmeliaFieldSettings = new DalmeliaObservationApiSettings(
                                                                    Application.Context,
                                                                    "DalmeLiaField",
                                                                    VersionInfo.CurrentVersion.VersionString,
                                                                    PreferenceManager.GetDefaultSharedPreferences(ApplicationContext).GetString(LogManagerUriPreferenceKey, LogManagerUri),
                                                                    publicPath);

            // The Bluetooth connector is passed as a type rather than an instance.
            var dalmeliaFieldContext = new ObservationApiContext(
                fileSystem,
                DalmeliaFieldContextId,
                databasePath,
                logDatabasePath,
                dalmeliaFieldSettings,
                new DefaultGetViewType(),
                typeof(AndroidBluetoothDeviceConnector));
            ObservationApiContextManager.Instance.Register(dalmeliaFieldContext);

            InitializeSharedPreferences();
        }

        /// <summary>
        /// The timeout and show-defaults keys are written only when absent, which keeps values
        /// already stored. Image compression, by contrast, is set to true on every start and
        /// overwrites any stored value. The timeout is stored as the string "15", not as a number.
        /// </summary>
        private void InitializeSharedPreferences()
        {
            ISharedPreferences sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);

            using (var editor = sharedPrefs.Edit())
            {
                if (!sharedPrefs.Contains("configuration_connection_timeout"))
                {
                    editor.PutString("configuration_connection_timeout", "15");
                }

                editor.PutBoolean("configuration_image_compression", true);

                if (!sharedPrefs.Contains("show_defaults_on_sheet_open"))
                {
                    editor.PutBoolean("show_defaults_on_sheet_open", false);
                }
                // Commit writes synchronously, before the editor is disposed at the end of the
                // using block.
                editor.Commit();
            }
        }

        private static string GetPublicPath()
        {
            // Appends "ebridafieldapp" to the external storage root. The directory is not created
            // here.
            var path = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "ebridafieldapp");
            return path.AbsolutePath;
        }

        private static string GetDatabasePath()
        {
            var personalFolder = GetPersonalFolderPath();
            return System.IO.Path.Combine(personalFolder, "ebridafield.db3");
        }

        private static string GetPersonalFolderPath()
        {
            // The .NET personal folder path is wrapped in a Java File only to read its absolute
            // path.
            var files = new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));
            return files.AbsolutePath;
        }

    }
}
