/*
 * Builds the core's ObservationApiContext as the app does, over a fresh temporary folder per
 * instance. The static constructor runs once per process and sets up the mappings and one log
 * database shared by every instance; each instance then creates its own settings and database file
 * and registers its context with ObservationApiContextManager.
 */
using System;
using System.IO;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The core joined as the app joins it (file system, mappings, a registered context), over a
    /// fresh folder of its own.
    /// </summary>
    public sealed class CoreContext : IDisposable
    {
        /// <summary>
        /// The mappings and the log database are set up once per process, as the app does at start.
        /// </summary>
        public static readonly string LogDatabasePath = Path.Combine(Path.GetTempPath(), "quavinor-tests", "log-" + Environment.ProcessId + ".sqlite");

        /// <summary>
        /// The process id in LogDatabasePath keeps test processes running at the same time from
        /// sharing one log file.
        /// </summary>
        static CoreContext()
        {
            // The folder must exist before the log database is created in it.
            Directory.CreateDirectory(Path.GetDirectoryName(LogDatabasePath));
            MappingConfiguration.ConfigureMappings();
            DbLoggerBuffer.Instance.Initialize(new AndroidFileSystem(new Android.Content.ContextWrapper()), LogDatabasePath, new AggregateLogEntryDetailsProvider(), 3, 30, 1000);
        }

        /// <summary>
        /// Both values default to null, so tests that never reach a server leave them unset in
        /// TestSettings.
        /// </summary>
        public CoreContext(string backendUri = null, string apiKey = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "quavinor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Settings = new TestSettings(Folder) { BackendUri = backendUri, ApiKey = apiKey };
            Context = new ObservationApiContext(
                new AndroidFileSystem(new Android.Content.ContextWrapper()),
                Guid.NewGuid().ToString(),
                Path.Combine(Folder, "ebridafield.db3"),
                LogDatabasePath,
                Settings,
                new NullGetViewType(),
                typeof(Norvevia.ObservationApi.Client.Core.Droid.Bluetooth.AndroidBluetoothDeviceConnector));
            ObservationApiContextManager.Instance.Register(Context);
        }

        public string Folder { get; }
        public TestSettings Settings { get; }
        public ObservationApiContext Context { get; }

        public void Dispose()
        {
            // Only the instance folder is deleted; the log database at LogDatabasePath stays, as
            // all instances in the process use it.
            Directory.Delete(Folder, true);
        }

        private class NullGetViewType : IGetViewType
        {
            /// <summary>
            /// Gives null for every property type id, so no view type is ever resolved.
            /// </summary>
            public Type GetViewTypeForPropertyTypeId(string propertyTypeId)
            {
                return null;
            }
        }
    }
}
