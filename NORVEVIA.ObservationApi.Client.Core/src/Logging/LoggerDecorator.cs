using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Base class of loggers that hand every call on to one or more other loggers. A subclass only
    /// decides, in LogImpl, which loggers the call is applied to.
    /// </summary>
    public abstract class LoggerDecorator : ILogger
    {
        protected LoggerDecorator()
        {
        }

        /// <summary>
        /// Applies the call to the decorated logger(s). The callback is passed on unchanged, so each
        /// logger decides for itself whether the message is built.
        /// </summary>
        protected abstract void LogImpl(Action<ILogger> func);

        public void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(l => l.Debug(formatMessageCallback));
        }

        public void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(l => l.Info(formatMessageCallback));
        }

        public void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(l => l.Warn(formatMessageCallback));
        }

        public void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(l => l.Error(formatMessageCallback));
        }

        public void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            LogImpl(l => l.Fatal(formatMessageCallback));
        }

        public void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(l => l.Debug(formatMessageCallback, e));
        }

        public void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(l => l.Info(formatMessageCallback, e));
        }

        public void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(l => l.Warn(formatMessageCallback, e));
        }

        public void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(l => l.Error(formatMessageCallback, e));
        }

        public void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            LogImpl(l => l.Fatal(formatMessageCallback, e));
        }
    }
}
