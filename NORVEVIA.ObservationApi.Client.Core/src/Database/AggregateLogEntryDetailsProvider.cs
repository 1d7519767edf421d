namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    /// <summary>
    /// Lets each of several providers add its details, in the order given.
    /// </summary>
    public class AggregateLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        private readonly ILogEntryDetailsProvider[] _providers;

        public AggregateLogEntryDetailsProvider(params ILogEntryDetailsProvider[] providers)
        {
            _providers = providers;
        }

        public void AttachDetailsTo(LogEntry logEntry)
        {
            foreach (var provider in _providers)
            {
                provider.AttachDetailsTo(logEntry);
            }
        }
    }
}
