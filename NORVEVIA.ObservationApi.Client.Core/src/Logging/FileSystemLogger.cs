/*
 * Writes log entries as text lines appended to a daily file. Every level method funnels into
 * Write, which formats and writes a line only if the caller's callback invokes the handler it is
 * given. One static lock is shared by all instances, so loggers with different names that append
 * to the same day's file never write at the same time. The constructor also takes that lock while
 * it creates the directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Appends log lines, all levels including Debug, to one file per day ("yyyy-MM-dd.log") in
    /// the log directory.
    /// </summary>
    public class FileSystemLogger : LoggerBase
    {
        /// <summary>
        /// Static, so it serialises file access across every FileSystemLogger instance in the
        /// process, not only within one logger.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly string _logDirectory;

        public FileSystemLogger(IFileSystem fileSystem, string name, string logDirectory)
            : base(name)
        {
            // fileSystem is used only here to create the directory; later writes go through File
            // directly.
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");
            _logDirectory = logDirectory;
            lock (FileLock)
            {
                fileSystem.EnsureDirectoryExists(_logDirectory, true);
            }
        }

        public override void Debug(Action<FormatMessageHandler> formatMessageCallback) => Write(LogLevel.Debug, formatMessageCallback, null);
        public override void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e) => Write(LogLevel.Debug, formatMessageCallback, e);
        public override void Info(Action<FormatMessageHandler> formatMessageCallback) => Write(LogLevel.Info, formatMessageCallback, null);
        public override void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e) => Write(LogLevel.Info, formatMessageCallback, e);
        public override void Warn(Action<FormatMessageHandler> formatMessageCallback) => Write(LogLevel.Warn, formatMessageCallback, null);
        public override void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e) => Write(LogLevel.Warn, formatMessageCallback, e);
        public override void Error(Action<FormatMessageHandler> formatMessageCallback) => Write(LogLevel.Error, formatMessageCallback, null);
        public override void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e) => Write(LogLevel.Error, formatMessageCallback, e);
        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback) => Write(LogLevel.Fatal, formatMessageCallback, null);
        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e) => Write(LogLevel.Fatal, formatMessageCallback, e);

        /// <summary>
        /// A line is written only when the callback calls the handler it is given, for example
        /// "2024-05-01 13:45:12.345 INFO  [7] Some.Class - text", and the exception on the lines
        /// after it.
        /// </summary>
        private void Write(LogLevel level, Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback((format, args) =>
            {
                var now = DateTime.Now;
                // With no args the format is written as it is, so braces in a plain message don't
                // make string.Format throw. With args it is formatted in the current culture. The
                // exception text, when there is one, follows on the next lines and ends with a
                // newline.
                var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3} - {4}\n{5}",
                    now, level.ToString().ToUpperInvariant(), Thread.CurrentThread.ManagedThreadId, Name,
                    args == null || args.Length == 0 ? format : string.Format(format, args), e == null ? "" : e + "\n");
                // The file name is taken from the same timestamp as the line, so an entry stamped
                // just after midnight goes into the new day's file.
                var path = Path.Combine(_logDirectory, now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
                lock (FileLock)
                {
                    File.AppendAllText(path, line);
                }
            });
        }
    }
}
