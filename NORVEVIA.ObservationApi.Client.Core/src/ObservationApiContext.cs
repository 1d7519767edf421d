/*
 * Holds the services, paths and settings for one client context and runs the local database's
 * restore, upgrade and backup steps. The database factory, the synchronization service and the
 * validator map are built only on first use. Building the synchronization service reads
 * DbContextFactory, so it creates the factory as well. Restore and upgrade both call
 * BackupDatabase before they replace or change the database file. SheetItemLoader throws until
 * CreateSheetItemLoaderIfNotExists has run, and reads null again after CleanupSheetItemLoader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.Validators;
using NORVEVIA.ObservationApi.DataTransferObjects;
using IFileSystem = NORVEVIA.ObservationApi.Client.Core.Interfaces.IFileSystem;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationApiContext
    {
        /// <summary>
        /// One logger shared by every context instance.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly IFileSystem _fileSystem;
        private readonly string _contextId;
        private readonly IGetViewType _getViewType;
        private readonly string _databasePath;
        private readonly string _logDatabasePath;
        private readonly IObservationApiSettings _settings;
        /// <summary>
        /// These Lazy fields call the virtual Create methods on first access, so a subclass
        /// override decides what is built, and the result is then reused for the life of the
        /// context.
        /// </summary>
        private readonly Lazy<IDbContextFactory> _dbContextFactory;
        private readonly Lazy<ISynchronizationService> _synchronizationService;
        private readonly Type _bluetoothDeviceConnectorType;
        /// <summary>
        /// Built once, on the first GetValidatorStrategy call, from the built-in entries plus any
        /// custom ones.
        /// </summary>
        private readonly Lazy<Dictionary<string, IValidatorStrategy>> _lazyValidatorStrategyMap;

        /// <summary>
        /// Stays null until CreateSheetItemLoaderIfNotExists runs, and is set back to null by
        /// CleanupSheetItemLoader.
        /// </summary>
        private ObservationSheetItemsLoader _sheetItemLoader;
        /// <summary>
        /// Created on the first read of Translator, from Settings.ApplicationName.
        /// </summary>
        private Translator _translator;

        public IDbContextFactory DbContextFactory
        {
            get { return _dbContextFactory.Value; }
        }

        public ISynchronizationService SynchronizationService
        {
            get { return _synchronizationService.Value; }
        }
        public IGetViewType GetViewType
        {
            get { return _getViewType; }
        }

        public string ContextId
        {
            get { return _contextId; }
        }

        public IFileSystem FileSystem
        {
            get { return _fileSystem; }
        }

        public IObservationApiSettings Settings
        {
            get { return _settings; }
        }

        public string DatabasePath
        {
            get { return _databasePath; }
        }

        public string LogDatabasePath
        {
            get { return _logDatabasePath; }
        }

        public ObservationSheetItemsLoader SheetItemLoader
        {
            get
            {
                if (_sheetItemLoader == null)
                    throw new ApplicationException("SheetItemLoader not created. Call CreateSheetItemLoader first");
                return _sheetItemLoader;
            }
        }

        public Translator Translator
        {
            get
            {
                if (_translator == null)
                {
                    _translator = new Translator(Settings.ApplicationName);
                }
                return _translator;
            }
        }

        /// <summary>
        /// This file name is looked for inside Settings.PublicDirectory by RestoreDatabase.
        /// </summary>
        protected virtual string RestoreDatabaseFileName
        {
            get { return "restore.sqlite"; }
        }

        /// <summary>
        /// Name of the subdirectory of Settings.PublicDirectory that both backup methods write
        /// into.
        /// </summary>
        protected virtual string BackupDirectoryName
        {
            get { return "backups"; }
        }

        /// <summary>
        /// Only fileSystem, settings and getViewType are null-checked. A null
        /// bluetoothDeviceConnectorType is accepted and only fails later, in
        /// CreateBluetoothDeviceConnector. Creating the Lazy wrappers does not call the virtual
        /// factory methods yet.
        /// </summary>
        public ObservationApiContext(IFileSystem fileSystem,
            string contextId,
            string databasePath,
			string logDatabasePath,
			IObservationApiSettings settings,
            IGetViewType getViewType, Type bluetoothDeviceConnectorType)
        {
            if (fileSystem == null) throw new ArgumentNullException("fileSystem");
            if (settings == null) throw new ArgumentNullException("settings");
            if (getViewType == null) throw new ArgumentNullException("getViewType");

            _fileSystem = fileSystem;
            _contextId = contextId;
            _getViewType = getViewType;
            _databasePath = databasePath;
            _logDatabasePath = logDatabasePath;
            _settings = settings;
            _bluetoothDeviceConnectorType = bluetoothDeviceConnectorType;
            _dbContextFactory = new Lazy<IDbContextFactory>(CreateDbContextFactory);
            _synchronizationService = new Lazy<ISynchronizationService>(CreateSynchronizationService);
            _lazyValidatorStrategyMap = new Lazy<Dictionary<string, IValidatorStrategy>>(CreateValidatorStrategyMap);
        }

        /// <summary>
        /// Calling this again while a loader exists keeps the existing loader.
        /// </summary>
        internal void CreateSheetItemLoaderIfNotExists()
        {
            if (_sheetItemLoader == null)
                _sheetItemLoader = new ObservationSheetItemsLoader(ContextId);
        }

        internal void CleanupSheetItemLoader()
        {
            _sheetItemLoader = null;
        }

        /// <summary>
        /// Boolean, datetime and code table values get NullValidatorStrategy. Integer, string and
        /// decimal values get their own strategies. Entries from RegisterCustomValidatorStrategies
        /// are copied in afterwards, so a custom key replaces a built-in one and a new key is
        /// added.
        /// </summary>
        private Dictionary<string, IValidatorStrategy> CreateValidatorStrategyMap()
        {
// ReSharper disable RedundantBaseQualifier
            var strategyMap = new Dictionary<string, IValidatorStrategy>
            {
                {PropertyTypeConstants.Integer, new IntegerValidatorStrategy()},
                {PropertyTypeConstants.String, new StringValidatorStrategy()},
                {PropertyTypeConstants.Boolean, new NullValidatorStrategy()},
                {PropertyTypeConstants.Datetime, new NullValidatorStrategy()},
                {PropertyTypeConstants.Decimal, new DecimalValidatorStrategy()},
                {PropertyTypeConstants.Codetablevalue, new NullValidatorStrategy()}
            };
// ReSharper restore RedundantBaseQualifier
            var customStrategyMap = new Dictionary<string, IValidatorStrategy>();
            RegisterCustomValidatorStrategies(customStrategyMap);
            foreach (var strategyItem in customStrategyMap)
            {
                // The indexer overwrites an existing key, where Add would throw on a duplicate.
                strategyMap[strategyItem.Key] = strategyItem.Value;
            }
            return strategyMap;
        }

        /// <summary>
        /// An unknown property type id raises InvalidOperationException and never returns null.
        /// </summary>
        public virtual IValidatorStrategy GetValidatorStrategy(string propertyTypeId)
        {
            IValidatorStrategy strategy;
            if (!_lazyValidatorStrategyMap.Value.TryGetValue(propertyTypeId, out strategy))
                throw new InvalidOperationException(string.Format("invalid propertytype id: '{0}'", propertyTypeId));

            return strategy;
        }

        /// <summary>
        /// The DbContextFactory property calls this only once. Calling it directly returns a new
        /// factory that is not stored.
        /// </summary>
        public virtual IDbContextFactory CreateDbContextFactory()
        {
            return new DbContextFactory(FileSystem, _databasePath);
        }

        public virtual ISynchronizationService CreateSynchronizationService()
        {
            // Reading DbContextFactory here forces that lazy factory to be built before the
            // service.
            return new SynchronizationService(Settings, this.DbContextFactory, FileSystem);
        }

        /// <summary>
        /// Each Create method returns a new presenter bound to this context's id and does not cache
        /// it.
        /// </summary>
        public virtual IBootstrapperPresenter CreateBootstrapperPresenter()
        {
            return new BootstrapperPresenter(ContextId);
        }

        public virtual IAppLinkPresenter CreateAppLinkPresenter()
        {
            return new AppLinkPresenter(ContextId);
        }

        public virtual IBluetoothDeviceTestPresenter CreateBluetoothDeviceTestPresenter()
        {
            return new BluetoothDeviceTestPresenter(ContextId);
        }

        public virtual ILoginPresenter CreateLoginPresenter()
        {
            return new LoginPresenter(ContextId);
        }

        public virtual IObservationPresenter CreateObservationPresenter()
        {
            return new ObservationPresenter(ContextId);
        }
        public virtual IObservationOverviewPresenter CreateObservationOverviewPresenter()
        {
            return new ObservationOverviewPresenter(ContextId);
        }
        
        public virtual ISheetOverviewPresenter CreateSheetOverviewPresenter()
        {
            return new SheetOverviewPresenter(ContextId);
        }

        public virtual ITipsPresenter CreateTipsPresenter()
        {
            return new TipsPresenter(ContextId);
        }

        public virtual IConfigurationPresenter CreateConfigurationPresenter()
        {
            return new ConfigurationPresenter(ContextId);
        }

        public virtual IViewLogPresenter CreateViewLogPresenter()
        {
            return new ViewLogPresenter(ContextId);
        }

        public virtual IRefinePresenter CreateRefinePresenter()
        {
            return new RefinePresenter(ContextId);
        }

        /// <summary>
        /// Empty by default. An override adds or replaces entries before the map is cached.
        /// </summary>
        protected virtual void RegisterCustomValidatorStrategies(IDictionary<string, IValidatorStrategy> strategyMap)
        {
        }

        /// <summary>
        /// The return value of BackupDatabase is not checked here, so the restore goes ahead even
        /// when no backup was made. When the restore file is missing, only a debug message is
        /// logged.
        /// </summary>
        public virtual void RestoreDatabase()
        {
            string restoreFilePath = System.IO.Path.Combine(Settings.PublicDirectory, RestoreDatabaseFileName);
            if (System.IO.File.Exists(restoreFilePath))
            {
                BackupDatabase();
                RestoreDatabaseImpl(restoreFilePath);
                Log.Info(m => m("Database restored."));
            }
            else
            {
                Log.Debug(m => m("No database found to restore."));
            }
        }

        /// <summary>
        /// The database and log database paths are passed with false, the public directory with
        /// true.
        /// </summary>
        public void EnsureAllAppDirectoriesExist()
        {
            FileSystem.EnsureDirectoryExists(DatabasePath, false);
            FileSystem.EnsureDirectoryExists(Settings.PublicDirectory, true);
            FileSystem.EnsureDirectoryExists(LogDatabasePath, false);
        }

        /// <summary>
        /// The restored file is moved into place first, so the flag row is written into the
        /// restored database. InsertOrReplace overwrites a flag that is already there.
        /// </summary>
        private void RestoreDatabaseImpl(string fromDatabasePath)
        {
            MoveDatabaseToRestoreToApplicationDirectory(fromDatabasePath);
            using (var connection = DbContextFactory.Create())
            {
                connection.InsertOrReplace(new ApplicationInfo
                {
                    Name = ApplicationInfoConstants.IsRestoredDatabaseString,
                    Value = ApplicationInfoConstants.BooleanStringTrue
                });
            }
        }

        /// <summary>
        /// Any current database file is deleted first, then the restore file is moved over it, so
        /// the restore file is gone from the public directory afterwards.
        /// </summary>
        protected virtual void MoveDatabaseToRestoreToApplicationDirectory(string restoreDatabasePath)
        {
            if (System.IO.File.Exists(DatabasePath))
            {
                FileSystem.DeleteFile(DatabasePath);
            }
            FileSystem.MoveFile(restoreDatabasePath, DatabasePath);
        }

        /// <summary>
        /// Backs up and deletes the current file only if it exists, then writes the stream to
        /// DatabasePath. Unlike RestoreDatabaseImpl, it does not set the restored flag.
        /// </summary>
        public void RestoreDatabaseFromStream(System.IO.Stream fileStream)
        {
            if (System.IO.File.Exists(DatabasePath))
            {
                BackupDatabase();
                FileSystem.DeleteFile(DatabasePath);
            }
            FileSystem.CopyTo(DatabasePath, fileStream);
        }

        /// <summary>
        /// Does nothing when the file is missing or already at the current version. A backup that
        /// fails or is not made stops the upgrade with an exception.
        /// </summary>
        public virtual void UpgradeDatabase()
        {
            if (System.IO.File.Exists(DatabasePath) && IsDatabaseVersionDifferentFromCurrent())
            {
                if (BackupDatabase())
                {
                    string dbVersion;
                    DbContext.TryGetDBVersionString(DatabasePath, out dbVersion);
                    // A version that cannot be read is treated as 0, so the scripts start at
                    // upgrade-1.sql.
                    if (string.IsNullOrEmpty(dbVersion))
                    {
                        dbVersion = "0";
                    }
                    int version;
                    // If the text does not parse, version stays 0 as well.
                    int.TryParse(dbVersion, out version);
                    int newDatabaseVersion = VersionInfo.CurrentVersion.DBVersion;
                    // Example: the database is at 3 and the current version is 5, so upgrade-4.sql
                    // and then upgrade-5.sql run, each with its own connection. If the database is
                    // newer than the current version, the loop runs zero times and the check below
                    // throws.
                    for (int dbUpdate = (version + 1); dbUpdate <= newDatabaseVersion; dbUpdate++)
                    {
                        string dbScriptFilename = string.Format("upgrade-{0}.sql", dbUpdate);
                        using (var dbConnection = DbContextFactory.Create())
                        {
                            dbConnection.ExecuteDBScript(dbScriptFilename, true);
                        }
                    }

                    // The scripts must write the new version into the database. If the stored
                    // version still differs, this throws after all scripts have run.
                    if (IsDatabaseVersionDifferentFromCurrent())
                    {
                        throw new InvalidOperationException("Version has not been updated in database upgrade script");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Failed to backup database, you can't upgrade without saving the old DB");
                }
            }
        }

        /// <summary>
        /// A version that cannot be read counts as different. Any text other than the exact current
        /// number also counts as different.
        /// </summary>
        private bool IsDatabaseVersionDifferentFromCurrent()
        {
            string dbVersion;
            var result = DbContext.TryGetDBVersionString(DatabasePath, out dbVersion);
            if (result && dbVersion == VersionInfo.CurrentVersion.DBVersion.ToString())
                return false;
            return true;
        }

        /// <summary>
        /// Example: a stored "7" against 7 returns false, and against 8 returns true. A missing or
        /// non-numeric version always returns true.
        /// </summary>
        public bool IsDatabaseVersionSmallerThen(int compareVersion)
        {
            string dbVersion;
            var result = DbContext.TryGetDBVersionString(DatabasePath, out dbVersion);
            if (!result)
                return true; // when not available return it is smaller
            int dbVersionValue;
            if (int.TryParse(dbVersion, out dbVersionValue) && dbVersionValue >= compareVersion)
                return false;
            return true;
        }

        private static bool IsRestoredDatabase(string databasePath)
        {
            string isRestoredDatabaseValue;
            // True only when the flag can be read and equals BooleanStringTrue. A missing flag
            // gives false.
            return DbContext.TryGetApplicationInfoValue(databasePath, ApplicationInfoConstants.IsRestoredDatabaseString, out isRestoredDatabaseValue) && isRestoredDatabaseValue == ApplicationInfoConstants.BooleanStringTrue;
        }

        /// <summary>
        /// Returns false when there is no database file. Otherwise it returns the connection's
        /// backup result.
        /// </summary>
        public bool BackupDatabase()
        {
            if (System.IO.File.Exists(DatabasePath))
            {

                string databaseFileName = System.IO.Path.GetFileNameWithoutExtension(DatabasePath);
                var backupDirectory = System.IO.Path.Combine(Settings.PublicDirectory, BackupDirectoryName);
                FileSystem.EnsureDirectoryExists(backupDirectory, true);

                // The backup name is the database name without its extension, a dash, the UTC time
                // as yyyyMMddTHHmmss, and ".db3". Two backups in the same second get the same
                // name.
                var backupDatabasePath = System.IO.Path.Combine(backupDirectory, string.Format("{0}-{1:yyyyMMddTHHmmss}.db3", databaseFileName, DateTime.UtcNow));

                using (var dbConnection = DbContextFactory.Create())
                {
                    return dbConnection.BackupDatabase(backupDatabasePath, FileSystem);
                }
            }

            // backups not applicable
            return false;
        }

		/// <summary>
		/// Copies the log database as a plain file rather than through a connection. A copy error
		/// is logged and returns false instead of being thrown.
		/// </summary>
		public bool BackupLogDatabase()
		{
            if (!System.IO.File.Exists(LogDatabasePath))
            {
                return false;
            }

            string databaseFileName = System.IO.Path.GetFileNameWithoutExtension(LogDatabasePath);
            var backupDirectory = System.IO.Path.Combine(Settings.PublicDirectory, BackupDirectoryName);
            FileSystem.EnsureDirectoryExists(backupDirectory, true);

            var backupDatabasePath = System.IO.Path.Combine(backupDirectory, string.Format("{0}-{1:yyyyMMddTHHmmss}.db3", databaseFileName, DateTime.UtcNow));

			try
			{
				// overwrite: true lets a second backup in the same second replace the first.
				FileSystem.CopyFile(LogDatabasePath, backupDatabasePath, overwrite: true);
			}
			catch (Exception ex)
			{
				Log.Error(m => m("Unable to backup log database", ex));
				return false;
			}
			return true;
		}

        /// <summary>
        /// Any delete failure is rethrown as InvalidOperationException, with the original error
        /// kept as the inner exception.
        /// </summary>
        private void DeleteDatabase(string databasePath)
        {
            try
            {
                FileSystem.DeleteFile(databasePath);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("unable to delete database", ex);
            }
        }

        public void GenerateConnectionDependentDirectory()
        {
            // The photo and thumbnail paths are read only after
            // Settings.GenerateConnectionDependentDirectory has run.
            Settings.GenerateConnectionDependentDirectory();
            FileSystem.EnsureDirectoryExists(Settings.PhotoDirectory, true);
            FileSystem.EnsureDirectoryExists(Settings.ThumbnailDirectory, true);
        }

        public void MoveOldPictureDirectoryToPicturesFolder()
        {
            // Handles the older layout PublicDirectory/<connection directory>/pictures and moves
            // it to Settings.PhotoDirectory when it exists.
            var oldPhotoDirectory = System.IO.Path.Combine(System.IO.Path.Combine(Settings.PublicDirectory, Settings.ConnectionSettingsDependantDirectory), "pictures");
            if (FileSystem.DirectoryExists(oldPhotoDirectory))
            {
                FileSystem.MoveDirectory(oldPhotoDirectory, Settings.PhotoDirectory);
            }
        }

        public void MovePicturesToPrivateFolderIfNeeded()
        {
            // The flag is set only after a move actually happens. If the public folder is absent,
            // the check runs again on the next call.
            if (!Settings.MovedPicturesToPrivateFolder)
            {
                var publicPictureDirectory = System.IO.Path.Combine(Settings.PublicDirectory, "pictures",
                    Settings.ConnectionSettingsDependantDirectory);
                if (FileSystem.DirectoryExists(publicPictureDirectory))
                {
                    FileSystem.MoveDirectory(publicPictureDirectory, Settings.PhotoDirectory);
                    Settings.MovedPicturesToPrivateFolder = true;
                }
            }
        }

        /// <summary>
        /// Activator.CreateInstance(Type) needs a parameterless constructor. A failure to construct
        /// is wrapped with the type name, and an object that is not an IBluetoothDeviceConnector is
        /// rejected.
        /// </summary>
        public IBluetoothDeviceConnector CreateBluetoothDeviceConnector()
        {
            if (_bluetoothDeviceConnectorType == null)
                throw new ApplicationException("GetBluetoothDeviceConnector: Connector type not set in ObservationApiContext");

            object connectorObject;
            try
            {
                connectorObject = Activator.CreateInstance(_bluetoothDeviceConnectorType);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("unable to instantiate object of type: '{0}'", _bluetoothDeviceConnectorType.FullName), ex);
            }
            var connector = connectorObject as IBluetoothDeviceConnector;
            if (!(connectorObject is IBluetoothDeviceConnector))
            {
                throw new InvalidOperationException(string.Format("unable to cast instantiated object of type: '{0}' to a IBluetoothDeviceConnector",
                    _bluetoothDeviceConnectorType.FullName));
            }
            return connector;
        }
    }
}
