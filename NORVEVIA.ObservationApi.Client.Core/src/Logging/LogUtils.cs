using System;
using System.Diagnostics;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public static class LogUtils
    {
        /// <summary>
        /// Times the block of a using statement. The message is built when the block ends, so the
        /// variables it captures hold their final values, and it is logged at Debug level.
        /// </summary>
        public static IDisposable TimedDebugLog(this ILogger log, Func<long, string> message)
        {
            return new TimedDebugLogScope(log, message);
        }

        public static string ToDisplayString(string value)
        {
            return value ?? "<null>";
        }

        /// <summary>
        /// The app is about to end; the database logger writes a fatal entry out at once, with the
        /// entries buffered before it.
        /// </summary>
        public static void LogFatalUnhandledException(ILogger log, Exception e)
        {
            log.Fatal(m => m("Unhandled exception: {0}", e.Message), e);
        }

        private sealed class TimedDebugLogScope : IDisposable
        {
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
            private readonly ILogger _log;
            private readonly Func<long, string> _message;

            public TimedDebugLogScope(ILogger log, Func<long, string> message)
            {
                _log = log;
                _message = message;
            }

            public void Dispose()
            {
                var elapsedMilliseconds = _stopwatch.ElapsedMilliseconds;
                _log.Debug(m => m("{0}", _message(elapsedMilliseconds)));
            }
        }
    }
}
