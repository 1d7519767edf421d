/*
 * Key/value row attached to a LogEntry through LogEntryId, which is filled in only after the
 * parent entry has been inserted.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	using SQLite;

	public class LogEntryDetail
	{
		[PrimaryKey]
		[AutoIncrement]
		public int LogEntryDetailId { get; set; }

		public string LogEntryDetailGuid { get; set; }

		public int LogEntryId { get; set; }

		public string Key { get; set; }

		public string Value { get; set; }
	}
}
