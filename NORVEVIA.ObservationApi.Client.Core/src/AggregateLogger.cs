/*
 * Fans one logging action out to several loggers: LogImpl runs the given action on each logger in
 * the array, in the order they were passed to the constructor.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class AggregateLogger : LoggerDecorator
    {
        public AggregateLogger(params ILogger[] loggers)
        {
            if (loggers == null)
            {
                throw new ArgumentNullException("loggers");
            }

            // The array is kept as passed, not copied, and an empty array turns every log call
            // into a no-op.
            _loggers = loggers;
        }

        protected override void LogImpl(Action<ILogger> func)
        {
            foreach (var logger in _loggers)
            {
                func(logger);
            }
        }

        readonly ILogger[] _loggers;
    }
}
