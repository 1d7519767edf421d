/*
 * Holds one key/value pair attached to a log entry's details.
 */
namespace Norvevia.LogManager.DataTransferObjects
{
    public class LogEntryDetail
    {
        public string LogEntryDetailId { get; set; }
        public string Key { get;  set; }
        public string Value { get; set; }
    }
}
