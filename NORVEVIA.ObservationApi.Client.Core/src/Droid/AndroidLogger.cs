/*
 * Logger that writes to Android's log under a fixed tag and prefixes each message with the
 * logger's name. Messages are built lazily: each level method hands the caller's callback a
 * formatter, and the text is formatted and written only when the callback invokes it. The Debug
 * methods never invoke the callback, so debug messages produce no output.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Android.Util;
using Java.Lang;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AndroidLogger : LoggerBase
    {
        private readonly string _tag;

        public AndroidLogger(string name, string tag)
            : base(name)
        {
            // A blank or whitespace-only tag is rejected with ArgumentNullException, not only
            // null.
            if (string.IsNullOrWhiteSpace(tag))
                throw new ArgumentNullException("tag");
            this._tag = tag;
        }

        private string Tag => _tag;

        public override void Debug(Action<FormatMessageHandler> formatMessageCallback)
        {
        }

        /// <summary>
        /// System.Exception is spelled out because Java.Lang, imported for Throwable, also defines
        /// Exception.
        /// </summary>
        public override void Debug(Action<FormatMessageHandler> formatMessageCallback, System.Exception e)
        {
        }

        public override void Info(Action<FormatMessageHandler> formatMessageCallback)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Info(Tag, FormatMessage(format, args)));
        }

        public override void Info(Action<FormatMessageHandler> formatMessageCallback, System.Exception e)
        {
            // The .NET exception is wrapped as a Java Throwable so the Android log prints it with
            // the message.
            formatMessageCallback((format, args) => Android.Util.Log.Info(Tag, Throwable.FromException(e), FormatMessage(format, args)));
        }

        public override void Warn(Action<FormatMessageHandler> formatMessageCallback)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Warn(Tag, FormatMessage(format, args)));
        }

        public override void Warn(Action<FormatMessageHandler> formatMessageCallback, System.Exception e)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Warn(Tag, Throwable.FromException(e), FormatMessage(format, args)));
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Error(Tag, FormatMessage(format, args)));
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback, System.Exception e)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Error(Tag, Throwable.FromException(e), FormatMessage(format, args)));
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            // Fatal maps to Log.Wtf, Android's level for conditions that should never occur.
            formatMessageCallback((format, args) => Android.Util.Log.Wtf(Tag, FormatMessage(format, args)));
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback, System.Exception e)
        {
            formatMessageCallback((format, args) => Android.Util.Log.Wtf(Tag, Throwable.FromException(e), FormatMessage(format, args)));
        }

        /// <summary>
        /// Example: Name "Sync", format "Got {0}" and args {3} give "[Sync] Got 3"; a placeholder
        /// with no matching argument throws FormatException.
        /// </summary>
        private string FormatMessage(string format, params object[] args)
        {
            return string.Format("[{0}] {1}", Name, string.Format(format, args));
        }
    }
}
