using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    /// <summary>
    /// Hands out class loggers and holds the process-wide logging settings: the factory that builds
    /// the real loggers and the user name written into log entries.
    /// </summary>
    public static class LogManager
    {
        private static volatile ILogFactory _logFactory;
        private static volatile string _currentUser;

        /// <summary>
        /// The factory that builds the real loggers. It may be set after class loggers have been
        /// handed out; they use it from then on. While it is null, entries are dropped.
        /// </summary>
        public static ILogFactory LogFactory
        {
            get { return _logFactory; }
            set { _logFactory = value; }
        }

        /// <summary>
        /// User name of the signed-in user, written into each log database entry; null when
        /// nobody is signed in.
        /// </summary>
        public static string CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        /// <summary>
        /// Returns a logger named after the full name of the calling class. It can be created in a
        /// static field initialiser, before LogFactory is set: every call asks the LogFactory of
        /// that moment for the logger of that name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            var name = default(string);
            MethodBase method = new StackFrame(1, false).GetMethod();
            if (method != null && method.DeclaringType != null)
            {
                name = method.DeclaringType.FullName ?? method.DeclaringType.Name;
            }

            return new DeferredLogger(name ?? "Unknown");
        }

        /// <summary>
        /// Forwards each call to the logger that the current LogFactory gives for its name, or to
        /// NullLogger while no factory is set. The logger of the last factory seen is kept, so a
        /// new factory is picked up at the next call.
        /// </summary>
        private sealed class DeferredLogger : LoggerDecorator
        {
            private readonly string _name;
            private volatile ResolvedLogger _resolved;

            public DeferredLogger(string name)
            {
                _name = name;
            }

            protected override void LogImpl(Action<ILogger> func)
            {
                func(Resolve());
            }

            private ILogger Resolve()
            {
                var factory = LogFactory;
                if (factory == null)
                {
                    return NullLogger.Instance;
                }

                var resolved = _resolved;
                if (resolved != null && ReferenceEquals(resolved.Factory, factory))
                {
                    return resolved.Logger;
                }

                var logger = factory.GetLogger(_name) ?? NullLogger.Instance;
                _resolved = new ResolvedLogger(factory, logger);
                return logger;
            }
        }

        private sealed class ResolvedLogger
        {
            public ResolvedLogger(ILogFactory factory, ILogger logger)
            {
                Factory = factory;
                Logger = logger;
            }

            public ILogFactory Factory { get; private set; }

            public ILogger Logger { get; private set; }
        }
    }
}
