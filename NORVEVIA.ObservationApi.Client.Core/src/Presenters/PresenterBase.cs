/*
 * Gives each presenter access to a shared observation API context through an
 * ObservationApiContextHolder built from a context id. The context and its translator are read
 * through the holder on each access rather than stored.
 */
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public abstract class PresenterBase
    {
        private readonly ObservationApiContextHolder _observationApiContextHolder;

        protected ObservationApiContext ObservationApiContext => _observationApiContextHolder.Context;

        public Translator Translator => ObservationApiContext.Translator;

        public string ContextId => _observationApiContextHolder.ContextId;

        protected PresenterBase(string contextId)
        {
            _observationApiContextHolder = new ObservationApiContextHolder(contextId);
        }
    }
}
