using System;
using System.Diagnostics;
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Helpers around ILogger: timing a block, showing null strings, and logging a crash.
    /// </summary>
    public static class LogUtils
    {
        private const string NullDisplayString = "<null>";

        /// <summary>
        /// Starts timing at once and logs at Debug level when the result is disposed. The message
        /// function is called only then, with the elapsed milliseconds, so variables it captures
        /// hold their final values. It is called at most once, and only if a logger builds the
        /// message.
        /// </summary>
        public static IDisposable TimedDebugLog(this ILogger log, Func<long, string> message)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            return new TimedDebugLogScope(log, message);
        }

        /// <summary>
        /// Returns the value itself, or "&lt;null&gt;" for null, for use in log messages.
        /// </summary>
        public static string ToDisplayString(string value)
        {
            return value ?? NullDisplayString;
        }

        /// <summary>
        /// Logs the exception at Fatal level and then writes out every buffered log entry, because
        /// the process may end right after. It never throws.
        /// </summary>
        public static void LogFatalUnhandledException(ILogger log, Exception e)
        {
            try
            {
                if (log != null)
                {
                    log.Fatal(m => m("Unhandled exception: {0}", e == null ? NullDisplayString : e.Message), e);
                }
            }
            catch (Exception)
            {
                // The entry is lost, but the buffers below are still written out.
            }

            try
            {
                var bufferedLogger = log as IBufferedLogger;
                if (bufferedLogger != null)
                {
                    bufferedLogger.Flush();
                }
            }
            catch (Exception)
            {
            }

            try
            {
                FileSystemLogger.FlushAll();
            }
            catch (Exception)
            {
            }

            try
            {
                DbLoggerBuffer.Instance.Flush();
            }
            catch (Exception)
            {
            }
        }

        private sealed class TimedDebugLogScope : IDisposable
        {
            private readonly ILogger _log;
            private readonly Func<long, string> _message;
            private readonly Stopwatch _stopwatch;
            private bool _disposed;

            public TimedDebugLogScope(ILogger log, Func<long, string> message)
            {
                _log = log;
                _message = message;
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _stopwatch.Stop();

                var elapsedMilliseconds = _stopwatch.ElapsedMilliseconds;
                var text = default(string);

                // Several loggers may run the callback; the message is built for the first only.
                // The text is passed as an argument, so braces in it are not read as placeholders.
                _log.Debug(m =>
                {
                    if (text == null)
                    {
                        text = BuildMessage(elapsedMilliseconds);
                    }

                    m("{0}", text);
                });
            }

            /// <summary>
            /// Dispose runs in the finally of a using block, so a failing message function must not
            /// throw from there and hide the block's own exception.
            /// </summary>
            private string BuildMessage(long elapsedMilliseconds)
            {
                try
                {
                    return _message(elapsedMilliseconds) ?? string.Empty;
                }
                catch (Exception e)
                {
                    return string.Format("Timed block finished in {0} ms; building its log message failed: {1}", elapsedMilliseconds, e.Message);
                }
            }
        }
    }
}
