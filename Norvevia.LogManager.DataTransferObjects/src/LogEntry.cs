/*
 * Carries one log record: its ID and optional parent ID, creation time and level, the source
 * application, device and user, the message and exception text, and key/value details.
 */
using System;

namespace Norvevia.LogManager.DataTransferObjects
{
    public class LogEntry
    {
        private LogEntryDetail[] _details;

        public string LogEntryId { get; set; }
        public string ParentLogEntryId { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public LogLevel LogLevel { get; set; }

        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }

        public string BackendUri { get; set; }
        public string ApiKey { get; set; }
        public string DeviceId { get; set; }
        public string Username { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public LogEntryDetail[] Details { get
            {
                // Reading never yields null: an unset or null-assigned array comes back as a new
                // empty array, so callers can iterate without a null check.
                return _details ?? new LogEntryDetail[0];
            }
            set
            {
                _details = value;
            }
        }
    }
}
