using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    /// <summary>
    /// Adds the extra information values that the Observation API service sent at sign-in (stored
    /// in the ServiceInformation table of a context's database) to Error and Fatal log entries,
    /// each as a detail whose key is the value's key with a prefix.
    /// </summary>
    public class ServiceExtraInfoValuesLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        [ThreadStatic]
        private static bool _isAttaching;

        private readonly string _contextId;
        private readonly string _keyPrefix;

        /// <summary>
        /// The context is looked up by id at each entry, so it may be registered after this
        /// provider is created. The prefix (for example "# ") sets these details apart from the
        /// device details.
        /// </summary>
        public ServiceExtraInfoValuesLogEntryDetailsProvider(string contextId, string keyPrefix)
        {
            if (contextId == null)
            {
                throw new ArgumentNullException("contextId");
            }

            _contextId = contextId;
            _keyPrefix = keyPrefix ?? string.Empty;
        }

        /// <summary>
        /// Adds nothing when the context is not registered, its database does not exist yet, no
        /// service information is stored, or reading it fails. Reading the database may log an
        /// error itself; that nested entry gets no service details, which ends the recursion.
        /// </summary>
        public void AttachDetailsTo(LogEntry logEntry)
        {
            if (logEntry == null)
            {
                throw new ArgumentNullException("logEntry");
            }
            if (logEntry.LevelId < (int)LogLevel.Error || _isAttaching)
            {
                return;
            }

            _isAttaching = true;
            try
            {
                var context = ObservationApiContextManager.Instance.GetContext(_contextId);

                // The database is only read here, never created by a log call.
                if (context == null || !context.FileSystem.FileExists(context.DatabasePath))
                {
                    return;
                }

                Models.ServiceInformation serviceInformation;
                using (var dbContext = context.DbContextFactory.Create())
                {
                    serviceInformation = dbContext.GetServiceInformation();
                }

                if (serviceInformation == null)
                {
                    return;
                }

                foreach (var extraInfoValue in serviceInformation.ExtraInfoValues)
                {
                    logEntry.Details.Add(new LogEntryDetail
                    {
                        LogEntryDetailGuid = Guid.NewGuid().ToString(),
                        Key = _keyPrefix + extraInfoValue.Key,
                        Value = extraInfoValue.Value,
                    });
                }
            }
            catch (Exception)
            {
                // The entry is stored without these details rather than not at all.
            }
            finally
            {
                _isAttaching = false;
            }
        }
    }
}
