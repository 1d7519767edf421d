using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Logger that drops every entry without running the callback. Used where logging must not
    /// happen (the file system that the file logger writes through) and by LogManager while no
    /// LogFactory is set.
    /// </summary>
    public sealed class NullLogger : ILogger
    {
        private static readonly NullLogger InstanceImpl = new NullLogger();

        private NullLogger()
        {
        }

        public static NullLogger Instance
        {
            get { return InstanceImpl; }
        }

        public void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        public void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }

        public void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
        }
    }
}
