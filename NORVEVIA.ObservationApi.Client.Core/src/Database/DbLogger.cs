/*
 * Logger that forwards Info, Warn, Error and Fatal messages, with or without an exception, to the
 * shared DbLoggerBuffer under its own name, and drops Debug calls. The buffer does the formatting,
 * queueing and database writes. Every DbLogger instance therefore shares one queue, and nothing is
 * recorded until that buffer has been initialized.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	using Logging;
	using System;

	public class DbLogger : LoggerBase
	{
		public DbLogger (string name) : base (name)
		{
		}

		#region ILogger Members

		/// <summary>
		/// Debug is dropped without invoking the callback, so its message is never formatted.
		/// </summary>
		public override void Debug (Action<FormatMessageHandler> formatMessageCallback)
		{
			//ignore
		}

		public override void Info (Action<FormatMessageHandler> formatMessageCallback)
		{
			RecordLogEntry (LogLevel.Info, formatMessageCallback);
		}

		public override void Warn (Action<FormatMessageHandler> formatMessageCallback)
		{
			RecordLogEntry (LogLevel.Warn, formatMessageCallback);
		}

		public override void Error (Action<FormatMessageHandler> formatMessageCallback)
		{
			RecordLogEntry (LogLevel.Error, formatMessageCallback);
		}

		public override void Fatal (Action<FormatMessageHandler> formatMessageCallback)
		{
			RecordLogEntry (LogLevel.Fatal, formatMessageCallback);
		}

		public override void Debug (Action<FormatMessageHandler> formatMessageCallback, Exception e)
		{
			//ignore
		}

		public override void Info (Action<FormatMessageHandler> formatMessageCallback, Exception e)
		{
			RecordLogEntry (LogLevel.Info, formatMessageCallback, e);
		}

		public override void Warn (Action<FormatMessageHandler> formatMessageCallback, Exception e)
		{
			RecordLogEntry (LogLevel.Warn, formatMessageCallback, e);
		}

		public override void Error (Action<FormatMessageHandler> formatMessageCallback, Exception e)
		{
			RecordLogEntry (LogLevel.Error, formatMessageCallback, e);
		}

		public override void Fatal (Action<FormatMessageHandler> formatMessageCallback, Exception e)
		{
			RecordLogEntry (LogLevel.Fatal, formatMessageCallback, e);
		}

		/// <summary>
		/// The exception defaults to null for the overloads without one, and the buffer then leaves
		/// the entry's Exception column unset.
		/// </summary>
		private void RecordLogEntry (LogLevel logLevel, Action<FormatMessageHandler> formatMessageCallback, Exception e = null)
		{
			DbLoggerBuffer.Instance.RecordLogEntry (Name, logLevel, formatMessageCallback, e);
		}

		#endregion
	}
}
