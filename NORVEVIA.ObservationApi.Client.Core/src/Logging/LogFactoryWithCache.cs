using System.Collections.Concurrent;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Creates one logger per name and hands out that same logger for the name afterwards.
    /// </summary>
    public abstract class LogFactoryWithCache : ILogFactory
    {
        private readonly ConcurrentDictionary<string, ILogger> _loggers = new ConcurrentDictionary<string, ILogger>();

        public ILogger GetLogger(string name)
        {
            return _loggers.GetOrAdd(name, CreateLogger);
        }

        protected abstract ILogger CreateLogger(string name);
    }
}
