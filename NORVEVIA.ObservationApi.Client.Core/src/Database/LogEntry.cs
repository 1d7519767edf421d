/*
 * Row of the LogEntry table. A non-null ParentLogEntryGuid marks the row for synchronization, and
 * Details is held in memory only, not stored as a column.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	using SQLite;
	using System;
	using System.Collections.Generic;

	public class LogEntry
	{
		/// <summary>
		/// Starts empty, so entries without details pass through Insert without special handling.
		/// </summary>
		private List<LogEntryDetail> _details = new List<LogEntryDetail> ();

		[AutoIncrement]
		[PrimaryKey]
		public int LogEntryId { get; set; }

		public string LogEntryGuid { get; set; }

		public string ParentLogEntryGuid { get; set; }

		public int LevelId { get; set; }

		[MaxLength (5)]
		public string Level { get; set; }

		public string Name { get; set; }

		public string Message { get; set; }

		public string Exception { get; set; }

		public string Username { get; set; }

		public string AppVersion { get; set; }

		[Ignore]
		public List<LogEntryDetail> Details
		{
			get
			{
				return _details;
			}
			set
			{
				_details = value;
			}
		}

		public DateTime DateTimeCreated { get; set; }

		/// <summary>
		/// Renders the local time, a "*" if the row is marked, then the level, logger name and
		/// message.
		/// </summary>
		public override string ToString ()
		{
			return string.Format (
				"{0:dd-MM-yyyy HH:mm:ss}{4} {1} {2} {3}",
				DateTimeCreated.ToLocalTime (),
				Level,
				Name,
				Message,
			string.IsNullOrEmpty (ParentLogEntryGuid) ? "" : "*"
			);
		}
	}
}
