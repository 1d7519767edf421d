using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Writes log lines, all levels including Debug, to one file per day ("yyyy-MM-dd.log", local
    /// date) in a log directory, through IFileSystem. Lines are buffered and written out on Flush,
    /// at once for Error and Fatal, when 200 lines are waiting, and otherwise 5 seconds after the
    /// first waiting line. All loggers of one directory share one buffer, so their lines reach the
    /// file in the order they were logged.
    /// </summary>
    public class FileSystemLogger : LoggerBase, IBufferedLogger
    {
        private const int MaxBufferedLines = 200;
        private const string LogFileExtension = ".log";
        private static readonly TimeSpan FlushDelay = TimeSpan.FromSeconds(5);
        private static readonly ConcurrentDictionary<string, LogFileBuffer> Buffers = new ConcurrentDictionary<string, LogFileBuffer>(StringComparer.Ordinal);

        private readonly LogFileBuffer _buffer;

        static FileSystemLogger()
        {
            // Lines still waiting when the process ends normally are written out then.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => FlushAll();
        }

        /// <summary>
        /// The file system should not log through LogManager itself, or each write would log again.
        /// When several loggers share a directory, the file system of the first one is used.
        /// </summary>
        public FileSystemLogger(IFileSystem fileSystem, string name, string logDirectory)
            : base(name)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem");
            }
            if (string.IsNullOrWhiteSpace(logDirectory))
            {
                throw new ArgumentNullException("logDirectory");
            }

            _buffer = Buffers.GetOrAdd(logDirectory, directory => new LogFileBuffer(fileSystem, directory));
        }

        public override void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
            Write(LogLevel.Debug, formatMessageCallback, null);
        }

        public override void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
            Write(LogLevel.Info, formatMessageCallback, null);
        }

        public override void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
            Write(LogLevel.Warn, formatMessageCallback, null);
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            Write(LogLevel.Error, formatMessageCallback, null);
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            Write(LogLevel.Fatal, formatMessageCallback, null);
        }

        public override void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            Write(LogLevel.Debug, formatMessageCallback, e);
        }

        public override void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            Write(LogLevel.Info, formatMessageCallback, e);
        }

        public override void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            Write(LogLevel.Warn, formatMessageCallback, e);
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            Write(LogLevel.Error, formatMessageCallback, e);
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            Write(LogLevel.Fatal, formatMessageCallback, e);
        }

        /// <summary>
        /// Writes out the waiting lines of this logger's directory, those of other loggers for the
        /// same directory included.
        /// </summary>
        public void Flush()
        {
            _buffer.Flush();
        }

        /// <summary>
        /// Writes out the waiting lines of every log directory.
        /// </summary>
        internal static void FlushAll()
        {
            foreach (var buffer in Buffers.Values)
            {
                buffer.Flush();
            }
        }

        /// <summary>
        /// As in the other loggers, a line is written only when the callback calls the handler it
        /// is given. Example: "2024-05-01 13:45:12.345 INFO  [7] Some.Class - text", followed by
        /// the exception's text on the next lines.
        /// </summary>
        private void Write(LogLevel logLevel, Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback((format, args) =>
            {
                var timestamp = DateTime.Now;
                var line = new StringBuilder();
                line.Append(timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                line.Append(' ');
                line.Append(logLevel.ToString().ToUpperInvariant().PadRight(5));
                line.Append(" [");
                line.Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture));
                line.Append("] ");
                line.Append(Name);
                line.Append(" - ");
                line.Append(FormatMessage(format, args));
                line.Append('\n');
                if (e != null)
                {
                    line.Append(e);
                    line.Append('\n');
                }

                _buffer.Append(timestamp.Date, line.ToString(), logLevel >= LogLevel.Error);
            });
        }

        /// <summary>
        /// A format that does not fit its arguments is written as it is rather than thrown, so a
        /// bad message never stops the caller.
        /// </summary>
        private static string FormatMessage(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args ?? new object[0]);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>
        /// Waiting lines of one log directory, and the writing of them to the daily files.
        /// </summary>
        private sealed class LogFileBuffer
        {
            private readonly object _linesLock = new object();
            private readonly object _writeLock = new object();
            private readonly IFileSystem _fileSystem;
            private readonly string _directory;
            private readonly List<KeyValuePair<DateTime, string>> _lines = new List<KeyValuePair<DateTime, string>>();
            private readonly Timer _flushTimer;
            private bool _flushScheduled;

            public LogFileBuffer(IFileSystem fileSystem, string directory)
            {
                _fileSystem = fileSystem;
                _directory = directory;
                _flushTimer = new Timer(state => Flush(), null, Timeout.Infinite, Timeout.Infinite);
            }

            public void Append(DateTime day, string text, bool flushNow)
            {
                lock (_linesLock)
                {
                    _lines.Add(new KeyValuePair<DateTime, string>(day, text));
                    if (!flushNow && _lines.Count < MaxBufferedLines)
                    {
                        if (!_flushScheduled)
                        {
                            _flushScheduled = true;
                            _flushTimer.Change(FlushDelay, Timeout.InfiniteTimeSpan);
                        }
                        return;
                    }
                }

                Flush();
            }

            /// <summary>
            /// IFileSystem has no append, so each daily file is read, extended and written back.
            /// Failures are swallowed and the lines taken are lost, as in DbLoggerBuffer; this also
            /// runs on a timer thread, where an exception would end the process.
            /// </summary>
            public void Flush()
            {
                lock (_writeLock)
                {
                    KeyValuePair<DateTime, string>[] lines;
                    lock (_linesLock)
                    {
                        _flushScheduled = false;
                        lines = _lines.ToArray();
                        _lines.Clear();
                    }

                    foreach (var day in lines.GroupBy(x => x.Key))
                    {
                        try
                        {
                            var text = string.Concat(day.Select(x => x.Value));
                            AppendToFile(GetFilePath(day.Key), new UTF8Encoding(false).GetBytes(text));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            private string GetFilePath(DateTime day)
            {
                return Path.Combine(_directory, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + LogFileExtension);
            }

            private void AppendToFile(string path, byte[] bytes)
            {
                if (_fileSystem.FileExists(path))
                {
                    var existing = _fileSystem.ReadAllBytes(path);
                    var combined = new byte[existing.Length + bytes.Length];
                    Buffer.BlockCopy(existing, 0, combined, 0, existing.Length);
                    Buffer.BlockCopy(bytes, 0, combined, existing.Length, bytes.Length);
                    bytes = combined;
                }

                // WriteAllBytes creates the log directory when it is missing.
                _fileSystem.WriteAllBytes(path, bytes);
            }
        }
    }
}
