using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Log factory that builds one logger per name and hands out that same logger on every later
    /// request for the name.
    /// </summary>
    public abstract class LogFactoryWithCache : ILogFactory
    {
        private readonly ConcurrentDictionary<string, Lazy<ILogger>> _loggers = new ConcurrentDictionary<string, Lazy<ILogger>>(StringComparer.Ordinal);

        /// <summary>
        /// Names are compared case-sensitively. CreateLogger runs at most once per name, also when
        /// several threads ask for a new name at the same time.
        /// </summary>
        public ILogger GetLogger(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            var lazyLogger = _loggers.GetOrAdd(name, n => new Lazy<ILogger>(() => CreateLogger(n)));
            try
            {
                return lazyLogger.Value;
            }
            catch (Exception)
            {
                // A failed creation is not kept, so the next request for the name tries again.
                _loggers.TryRemove(new KeyValuePair<string, Lazy<ILogger>>(name, lazyLogger));
                throw;
            }
        }

        /// <summary>
        /// Builds the logger for a name that has not been asked for before.
        /// </summary>
        protected abstract ILogger CreateLogger(string name);
    }
}
