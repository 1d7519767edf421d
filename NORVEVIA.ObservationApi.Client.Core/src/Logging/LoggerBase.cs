using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Base class of the concrete log sinks. It holds the logger name; each sink decides per level
    /// what it does with an entry.
    /// </summary>
    public abstract class LoggerBase : ILogger
    {
        private readonly string _name;

        protected LoggerBase(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            _name = name;
        }

        /// <summary>
        /// The name the logger was created with, usually the full name of the class that logs.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        public abstract void Debug(Action<FormatMessageHandler> formatMessageCallback);

        public abstract void Info(Action<FormatMessageHandler> formatMessageCallback);

        public abstract void Warn(Action<FormatMessageHandler> formatMessageCallback);

        public abstract void Error(Action<FormatMessageHandler> formatMessageCallback);

        public abstract void Fatal(Action<FormatMessageHandler> formatMessageCallback);

        public abstract void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e);

        public abstract void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e);

        public abstract void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e);

        public abstract void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e);

        public abstract void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e);
    }
}
