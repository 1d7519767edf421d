/*
 * Backs the configuration screen. After the user confirms, it flushes the log buffer, backs up the
 * main database and the log database, and shows one combined result message. Its read-only
 * properties format settings and database values for display, and put placeholder text in place of
 * empty settings.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.DataTransferObjects;
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public class ConfigurationPresenter : PresenterBase, IConfigurationPresenter
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		public ConfigurationPresenter(string contextId)
			: base(contextId)
		{
			Log.Debug(m => m("ConfigurationPresenter"));
		}

		public virtual void BackupDatabase(IConfigurationView view)
		{
			// The backup runs only from the confirmation callback, so declining the Yes/No alert
			// leaves both databases untouched.
			view.ShowYesNoAlertToUser("Backup", "Are you sure you want to backup the database?", () => ExecuteDatabaseBackup(view));
		}

		private void ExecuteDatabaseBackup(IConfigurationView view)
		{
			// The buffer is flushed before either backup starts, so log entries still held in
			// memory are written out before the log database is copied.
			DbLoggerBuffer.Instance.Flush();

			// Each backup result goes into its own variable before the two are combined, so the
			// log backup still runs when the main backup fails. Only both succeeding gives the
			// complete message.
			bool backupDatabaseSuccess = ObservationApiContext.BackupDatabase();
			bool backupLogDatbaseSuccess = ObservationApiContext.BackupLogDatabase();

			view.DisplayMessage(backupDatabaseSuccess && backupLogDatbaseSuccess ? BackupCompleteMessage : BackupFailedMessage);
		}

		private string getAfterBackupMessage(bool backupDatabaseSuccess, bool backupLogDatbaseSuccess)
		{
			if (backupDatabaseSuccess && backupLogDatbaseSuccess)
				return BackupCompleteMessage;
			if (backupDatabaseSuccess && !backupLogDatbaseSuccess)
				return BackupOnlyLogsFailedMessage;
			if (!backupDatabaseSuccess && backupLogDatbaseSuccess)
				return BackupOnlyLogsSucceededMessage;
			return BackupFailedMessage;
		}

		protected virtual string BackupCompleteMessage
		{
			get { return "Backup database & logs complete"; }
		}

		protected virtual string BackupFailedMessage
		{
			get { return "Backup failed"; }
		}

		protected virtual string BackupOnlyLogsFailedMessage
		{
			get { return "Backup database complete, backup logs failed"; }
		}

		protected virtual string BackupOnlyLogsSucceededMessage
		{
			get { return "Backup database failed, backup logs complete"; }
		}

		public virtual string VersionString
		{
			get { return ObservationApiContext.Settings.ApplicationVersion; }
		}

		public string BackendUri
		{
			get
			{
				var backend = ObservationApiContext.Settings.BackendUri;
				// Null and empty both map to the hint text, so this property never returns null.
				// ApiKey below follows the same rule.
				if (string.IsNullOrEmpty(backend))
				{
					backend = "No backend url set - Use your configuration link to load settings";
				}

				return backend;
			}
		}

		public string ApiKey
		{
			get {
				var apiKey = ObservationApiContext.Settings.ApiKey;
				if (string.IsNullOrEmpty(apiKey))
					apiKey = "No API key set";
				return apiKey;
			}
		}

		public string SqliteVersion
		{
			get { return DbContext.GetSqliteVersionString(); }
		}

		public bool AllowEditCompressImages
		{
			get
			{
				// Lowercasing makes the comparison case-insensitive, so this returns false for
				// that application name in any casing and true for every other name.
				return ObservationApiContext.Settings.ApplicationName.ToLower() != "ebridafield"; // Don't allow them to turn ON or OFF
			}
		}
	}
}
