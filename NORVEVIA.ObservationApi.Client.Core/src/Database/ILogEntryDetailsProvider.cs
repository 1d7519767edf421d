/*
 * Lets a platform add its own key-value details to a LogEntry.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public interface ILogEntryDetailsProvider
    {
        void AttachDetailsTo(LogEntry logEntry);
    }
}
