using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public static class LogManager
    {
        /// <summary>
        /// Set once at app start; loggers made before that use it as soon as it is set.
        /// </summary>
        public static ILogFactory LogFactory { get; set; }

        /// <summary>
        /// The signed-in user, recorded with each log entry.
        /// </summary>
        public static string CurrentUser { get; set; }

        /// <summary>
        /// A logger named after the calling class. It asks the current LogFactory on each call,
        /// so it works in static fields initialised before the factory is set, and logs nothing
        /// while there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            var name = new StackFrame(1, false).GetMethod().DeclaringType.FullName;
            return new FactoryLogger(name);
        }

        private sealed class FactoryLogger : LoggerDecorator
        {
            private readonly string _name;

            public FactoryLogger(string name)
            {
                _name = name;
            }

            protected override void LogImpl(Action<ILogger> func)
            {
                var factory = LogFactory;
                func(factory == null ? NullLogger.Instance : factory.GetLogger(_name));
            }
        }
    }
}
