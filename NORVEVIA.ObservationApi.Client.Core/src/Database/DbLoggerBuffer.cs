/*
 * Process-wide buffer that turns log calls into LogEntry rows and writes them in batches to a
 * SQLite log database. Nothing happens until Initialize is called with the file system, database
 * path and details provider; before that, every public method returns early or empty.
 * RecordLogEntry formats and queues entries. Flush drains the queue into one transaction that also
 * purges old unmarked rows. Error and Fatal entries flush at once and mark their preceding rows
 * for synchronization, which GetLogEntriesToSynchronize later reads back after its own flush.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	using NORVEVIA.ObservationApi.Client.Core.Interfaces;
	using NORVEVIA.ObservationApi.Client.Core.Logging;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	public class DbLoggerBuffer
	{
		private static readonly DbLoggerBuffer InstanceImpl = new DbLoggerBuffer ();
		private readonly ConcurrentQueue<LogEntry> _queue = new ConcurrentQueue<LogEntry> ();
		private ILogEntryDetailsProvider _logEntryDetailsProvider;
		private bool _initialized;
		private IFileSystem _fileSystem;
		private string _logDatabasePath;
		private int _maxLogEntryAgeInDays;
		private int _prefixRowCount;
		private int _maxBufferSize;

		private DbLoggerBuffer ()
		{
		}

		public static DbLoggerBuffer Instance
		{
			get
			{
				return InstanceImpl;
			}
		}

		public IFileSystem FileSystem
		{
			get
			{
				return _fileSystem;
			}
		}

		public string LogDatabasePath
		{
			get
			{
				return _logDatabasePath;
			}
		}

		public ILogEntryDetailsProvider LogEntryDetailsProvider
		{
			get
			{
				return _logEntryDetailsProvider;
			}
		}

		public bool IsInitialized
		{
			get
			{
				return _initialized;
			}
		}

		public void Initialize (
			IFileSystem fileSystem,
			string logDatabasePath,
			ILogEntryDetailsProvider detailsProvider,
			int maxLogEntryAgeInDays = 3,
			int prefixRowCount = 30,
			int maxBufferSize = 512)
		{
			// Later calls are ignored, so the first caller's settings win even if later ones
			// differ.
			if (IsInitialized)
			{
				return;
			}

			if (fileSystem == null)
			{
				throw new ArgumentNullException ("fileSystem");
			}
			if (logDatabasePath == null)
			{
				throw new ArgumentNullException ("logDatabasePath");
			}
			if (detailsProvider == null)
			{
				throw new ArgumentNullException ("detailsProvider");
			}

			_fileSystem = fileSystem;
			_logDatabasePath = logDatabasePath;
			_maxLogEntryAgeInDays = maxLogEntryAgeInDays;
			_prefixRowCount = prefixRowCount;
			_maxBufferSize = maxBufferSize;
			_logEntryDetailsProvider = detailsProvider;
			_initialized = true;
		}

		public void RecordLogEntry (
			string loggerName,
			LogLevel logLevel,
			Action<FormatMessageHandler> formatMessageCallback,
			Exception e = null)
		{
			// An uninitialized buffer drops entries instead of queueing them.
			if (!IsInitialized)
			{
				return;
			}

			var logMessage = default (string);

			// The callback receives a handler that captures the formatted text. If the callback
			// never calls the handler, Message stays null.
			formatMessageCallback (
				delegate (string format, object[] args)
				{
					logMessage = string.Format (format, args);
				});

			var level = string.Format ("{0}", logLevel).ToUpper ();

			var logEntry =
				new LogEntry
				{
					LogEntryGuid = Guid.NewGuid ().ToString (),
					LevelId = (int)logLevel,
					Level = level, //this involves substantial amount of allocations
					Name = loggerName,
					Message = logMessage,
					Username = LogManager.CurrentUser,
					DateTimeCreated = DateTime.UtcNow,
					AppVersion = VersionInfo.CurrentVersion.VersionString,
				};

			if (e != null)
			{
				logEntry.Exception = e.ToString ();
			}

			var forceFlush = false;

			// Error and above get extra details attached and trigger an immediate flush.
			if (logLevel >= LogLevel.Error)
			{
				forceFlush = true;
				LogEntryDetailsProvider.AttachDetailsTo (logEntry);
			}

			_queue.Enqueue (logEntry);

			// With the default limit of 512, the flush happens when the queue reaches 513 entries.
			if (forceFlush || _queue.Count > _maxBufferSize)
			{
				Flush ();
			}
		}

		public List<LogEntry> GetLogEntriesToSynchronize ()
		{
			if (!IsInitialized)
			{
				return new List<LogEntry> (0);
			}

			// Flushes first so that entries still queued are written, and marked, before the query
			// runs.
			Flush ();

			using (var dbContext = CreateLogDbContext ())
			{
				return dbContext.GetLogEntriesToSynchronize ();
			}
		}

		public int DeleteAllLogEntries ()
		{
			if (!IsInitialized)
			{
				return 0;
			}

			using (var dbContext = CreateLogDbContext ())
			{
				return dbContext.DeleteAllLogEntries ();
			}
		}

		public int DeleteUnmarkedLogEntries ()
		{
			if (!IsInitialized)
			{
				return 0;
			}

			using (var dbContext = CreateLogDbContext ())
			{
				return dbContext.DeleteUnmarkedLogEntries ();
			}
		}

		private LogDbContext CreateLogDbContext ()
		{
			return LogDbContext.Create (FileSystem, LogDatabasePath);
		}

		public void Flush ()
		{
			if (!IsInitialized)
			{
				return;
			}

			try
			{
				var logEntries = new List<LogEntry> ();

				LogEntry logEntry;
				// Drains everything queued at this moment; entries added afterwards wait for the
				// next flush.
				while (_queue.TryDequeue (out logEntry))
				{
					logEntries.Add (logEntry);
				}

				using (var dbContext = CreateLogDbContext ())
				{
					// Old-entry cleanup and the insert share one transaction, and on failure both
					// are rolled back.
					dbContext.BeginTransaction ();
					try
					{
						dbContext.DeleteOldLogEntries (_maxLogEntryAgeInDays);
						dbContext.Insert (logEntries, _prefixRowCount);
						dbContext.Commit ();
					}
					catch (Exception)
					{
						dbContext.Rollback ();
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
