/*
 * Keeps one process-wide registry of contexts keyed by ContextId, created on the first read of
 * Instance. The registry is a ConcurrentDictionary, so contexts can be registered, looked up and
 * removed from several threads. Register returns false and keeps the earlier context when the id
 * is already taken. Unregister and GetContext return null for an unknown id. A null ContextId
 * makes the dictionary throw ArgumentNullException.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationApiContextManager
    {
        private static readonly Lazy<ObservationApiContextManager> LazyInstance = new Lazy<ObservationApiContextManager>(() => new ObservationApiContextManager());

        public static ObservationApiContextManager Instance => LazyInstance.Value;

        private readonly ConcurrentDictionary<string, ObservationApiContext> _observationApiContextCache = new ConcurrentDictionary<string, ObservationApiContext>();

        private ObservationApiContextManager()
        {
        }

        public bool Register(ObservationApiContext context)
        {
            return _observationApiContextCache.TryAdd(context.ContextId, context);
        }

        public ObservationApiContext Unregister(string contextId)
        {
            ObservationApiContext context;

            // Returns the removed context, or null if no context was registered under that id.
            return TryUnregister(contextId, out context) ? context : null;
        }

        public bool TryUnregister(string contextId, out ObservationApiContext context)
        {
            return _observationApiContextCache.TryRemove(contextId, out context);
        }

        public ObservationApiContext GetContext(string contextId)
        {
            ObservationApiContext context;
            return _observationApiContextCache.TryGetValue(contextId, out context) ? context : null;
        }
    }
}
