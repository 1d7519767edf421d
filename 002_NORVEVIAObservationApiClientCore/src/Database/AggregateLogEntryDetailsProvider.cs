using System;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    /// <summary>
    /// Lets several providers add their details to one log entry, in the order they were given.
    /// </summary>
    public class AggregateLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        private readonly ILogEntryDetailsProvider[] _providers;

        public AggregateLogEntryDetailsProvider(params ILogEntryDetailsProvider[] providers)
        {
            if (providers == null)
            {
                throw new ArgumentNullException("providers");
            }
            if (Array.IndexOf(providers, null) >= 0)
            {
                throw new ArgumentException("providers must not contain null", "providers");
            }

            _providers = (ILogEntryDetailsProvider[])providers.Clone();
        }

        /// <summary>
        /// Runs inside the logging call of an Error or Fatal entry, so a provider that throws is
        /// skipped (and named in a detail) rather than letting the exception reach the code that
        /// logged.
        /// </summary>
        public void AttachDetailsTo(LogEntry logEntry)
        {
            if (logEntry == null)
            {
                throw new ArgumentNullException("logEntry");
            }

            foreach (var provider in _providers)
            {
                try
                {
                    provider.AttachDetailsTo(logEntry);
                }
                catch (Exception e)
                {
                    logEntry.Details.Add(new LogEntryDetail
                    {
                        LogEntryDetailGuid = Guid.NewGuid().ToString(),
                        Key = string.Format("Details provider failed ({0})", provider.GetType().Name),
                        Value = e.Message,
                    });
                }
            }
        }
    }
}
