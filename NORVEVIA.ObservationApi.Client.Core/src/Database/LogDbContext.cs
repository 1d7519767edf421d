/*
 * Wraps one SQLite connection to the log database and creates the LogEntry and LogEntryDetail
 * tables on open. Create first checks that an existing file can be opened, replacing it if not,
 * then returns a fresh context that the caller must dispose. Every operation takes one static
 * lock, so contexts in the same process serialize their work. Insert writes entries and details,
 * then marks the rows before each error with that error's Guid. The delete and query methods treat
 * rows with a parent Guid as kept for synchronization.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	using NORVEVIA.ObservationApi.Client.Core.Interfaces;
	using NORVEVIA.ObservationApi.Client.Core.Logging;
	using SQLite;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class LogDbContext : IDisposable
	{
		/// <summary>
		/// The lock is static, so it is shared across all contexts, not just this connection.
		/// </summary>
		private static readonly object LockObject = new object ();
		private readonly SQLiteConnection _connection;

		protected SQLiteConnection Connection
		{
			get
			{
				return _connection;
			}
		}

		public static LogDbContext Create (IFileSystem fileSystem, string databasePath)
		{
			EnsureDatabaseExists (fileSystem, databasePath);

			return new LogDbContext (databasePath);
		}

		private static void EnsureDatabaseExists (
			IFileSystem fileSystem,
			string databasePath)
		{
			// A missing file is created by opening it, and no modification notice is sent on this
			// path.
			if (!fileSystem.FileExists (databasePath))
			{
				OpenDatabase (databasePath);
				return;
			}

			//verify that database is valid, delete if not
			try
			{
				// An unreadable file is deleted and recreated empty, and its entries are gone.
				OpenDatabase (databasePath);
			}
			catch (Exception)
			{
				fileSystem.DeleteFile (databasePath);
				OpenDatabase (databasePath);
			}

			fileSystem.NotifyFileModification (new string[] { databasePath });
		}

		private static void OpenDatabase (string databasePath)
		{
			using (new LogDbContext (databasePath))
			{
				/*just loading will ensure tables are created*/
			}
		}

		private LogDbContext (string databasePath)
		{
			// Dates are stored as ticks, so the date comparisons in the SQL below compare tick
			// values.
			_connection = new SQLiteConnection (databasePath, storeDateTimeAsTicks: true);

			_connection.CreateTable<LogEntry> ();
			_connection.CreateTable<LogEntryDetail> ();
		}

		public void BeginTransaction ()
		{
			lock (LockObject)
			{
				_connection.BeginTransaction ();
			}
		}

		public void Commit ()
		{
			lock (LockObject)
			{
				_connection.Commit ();
			}
		}

		public void Rollback ()
		{
			lock (LockObject)
			{
				_connection.Rollback ();
			}
		}

		public int Insert (List<LogEntry> logEntries, int prefixRowCount)
		{
			lock (LockObject)
			{
				var result = _connection.InsertAll (logEntries, typeof (LogEntry));

				// InsertAll fills each entry's auto-increment LogEntryId, which is copied into its
				// details before they are inserted.
				foreach (var logEntry in logEntries)
				{
					foreach (var detail in logEntry.Details)
					{
						detail.LogEntryId = logEntry.LogEntryId;
					}
				}

				var details =
					logEntries.SelectMany (x => x.Details);

				result = _connection.InsertAll (details, typeof (LogEntryDetail));

				// Selects only top-level errors; entries already marked by an earlier error are
				// skipped.
				var failedLogEntries =
					from logEntry in logEntries
					where logEntry.LevelId >= (int)LogLevel.Error && logEntry.ParentLogEntryGuid == null
					orderby logEntry.LogEntryId
					select logEntry;

				foreach (var logEntry in failedLogEntries.ToArray ())
				{
					// Marks the error row and up to prefixRowCount-1 earlier rows that are still
					// unmarked. For example, error id 100 with a count of 30 covers ids 71 to 100.
					// Ascending order lets an earlier error claim overlapping rows first.
					_connection.Execute (
						"UPDATE LogEntry SET ParentLogEntryGuid = ? WHERE ParentLogEntryGuid IS NULL AND LogEntryId > ? AND LogEntryId <= ?",
						new object[]
						{
							logEntry.LogEntryGuid,
							logEntry.LogEntryId - prefixRowCount,
							logEntry.LogEntryId,
						});
				}

				return result;
			}
		}

		public int DeleteOldLogEntries (int maxAgeInDays)
		{
			lock (LockObject)
			{
				// Details are deleted first, while their parent rows still exist for the subquery,
				// and marked rows are kept at any age. The cutoff is midnight UTC: a maximum age
				// of 3 days run on the 10th removes rows before the 7th.
				_connection.Execute (
					"DELETE FROM LogEntryDetail WHERE LogEntryId IN (SELECT LogEntryId FROM LogEntry WHERE DateTimeCreated < ? AND ParentLogEntryGuid IS NULL)",
					new object[]
					{
						DateTime.UtcNow.Date.AddDays (-maxAgeInDays),
					});

				return _connection.Execute (
					"DELETE FROM LogEntry WHERE DateTimeCreated < ? AND ParentLogEntryGuid IS NULL",
					new object[]
					{
						DateTime.UtcNow.Date.AddDays (-maxAgeInDays),
					});
			}
		}

		public int DeleteAllLogEntries ()
		{
			lock (LockObject)
			{
				_connection.Execute (
					"DELETE FROM LogEntryDetail",
					new object[] { });

				return _connection.Execute (
					"DELETE FROM LogEntry",
					new object[] { });
			}
		}

		public int DeleteUnmarkedLogEntries ()
		{
			lock (LockObject)
			{
				_connection.Execute (
					"DELETE FROM LogEntryDetail WHERE LogEntryId IN (SELECT LogEntryId FROM LogEntry WHERE ParentLogEntryGuid IS NULL)",
					new object[] { });

				return _connection.Execute (
					"DELETE FROM LogEntry WHERE ParentLogEntryGuid IS NULL",
					new object[] { });
			}
		}

		public List<LogEntry> GetLogEntries (DateTime date, bool showDebugEntries)
		{
			lock (LockObject)
			{
				// The clause (Level <> 'DEBUG' OR showDebugEntries = true) hides DEBUG rows unless
				// they are asked for. The day range runs from date up to, but not including, date
				// plus one day.
				return _connection.Query<LogEntry> (
					@"SELECT * FROM LogEntry WHERE DateTimeCreated >= ? AND DateTimeCreated < ? AND (Level <> ? OR ? = ?) ORDER BY DateTimeCreated DESC",
					new object[]
					{
						date.Date,
						date.Date.AddDays (1),
						"DEBUG",
						showDebugEntries,
						true,
					});
			}
		}

		public List<LogEntry> GetLogEntriesToSynchronize ()
		{
			lock (LockObject)
			{
				var result = _connection.Query<LogEntry> (
					"SELECT * FROM LogEntry WHERE ParentLogEntryGuid IS NOT NULL");

				// Details are fetched in one joined query and matched to their entries in memory.
				var details = _connection.Query<LogEntryDetail> (
					"SELECT * FROM LogEntryDetail INNER JOIN LogEntry ON LogEntry.LogEntryId = LogEntryDetail.LogEntryId WHERE LogEntry.ParentLogEntryGuid IS NOT NULL");

				foreach (var logEntry in result)
				{
					logEntry.Details = details.Where (x => x.LogEntryId == logEntry.LogEntryId).ToList ();
				}

				return result;
			}
		}

		public virtual void Dispose ()
		{
			_connection.Dispose ();
		}
	}
}
