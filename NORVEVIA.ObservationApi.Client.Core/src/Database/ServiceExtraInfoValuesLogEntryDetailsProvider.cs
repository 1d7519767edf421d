using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    /// <summary>
    /// Adds the extra info values the service sent at sign-in to the entries it is given (the log
    /// buffer gives it error and fatal entries), each key with the given prefix. The context is looked up when an entry is logged, since the provider
    /// is made before the context is registered.
    /// </summary>
    public class ServiceExtraInfoValuesLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        private readonly string _contextId;
        private readonly string _keyPrefix;

        public ServiceExtraInfoValuesLogEntryDetailsProvider(string contextId, string keyPrefix)
        {
            _contextId = contextId;
            _keyPrefix = keyPrefix;
        }

        public void AttachDetailsTo(LogEntry logEntry)
        {
            var context = ObservationApiContextManager.Instance.GetContext(_contextId);
            // Without a context or a database there is no service information yet; a log call
            // must not create the database.
            if (context == null || !context.FileSystem.FileExists(context.DatabasePath))
            {
                return;
            }

            Models.ServiceInformation serviceInformation;
            using (var dbContext = context.DbContextFactory.Create())
            {
                serviceInformation = dbContext.GetServiceInformation();
            }
            if (serviceInformation?.ExtraInfoValues == null)
            {
                return;
            }

            foreach (var extraInfoValue in serviceInformation.ExtraInfoValues)
            {
                logEntry.Details.Add(new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = _keyPrefix + extraInfoValue.Key, Value = extraInfoValue.Value });
            }
        }
    }
}
