/*
 * Defers both the context lookup and the presenter creation until first use. Reading Presenter
 * resolves ObservationApiContext first: it calls the id function and asks the shared context
 * manager for that context, then passes the context to the presenter factory. Both Lazy instances
 * use ExecutionAndPublication, so each factory runs at most once, even when several threads read
 * at the same moment.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class PresenterHolder<TPresenter>
    {
        private readonly Func<string> _getGetContextIdFunc;

        /// <summary>
        /// The id function runs again on every read of this property. Only the context Lazy reads
        /// it, so it is called once in practice.
        /// </summary>
        private string ContextId => _getGetContextIdFunc();

        private readonly Lazy<ObservationApiContext> _context;

        public ObservationApiContext ObservationApiContext => _context.Value;

        private readonly Lazy<TPresenter> _presenter;

        public TPresenter Presenter => _presenter.Value;

        public PresenterHolder(Func<string> getContextIdFunc,
            Func<ObservationApiContext, TPresenter> getPresenterFunc)
        {
            _getGetContextIdFunc = getContextIdFunc;

            _context = new Lazy<ObservationApiContext>(() => ObservationApiContextManager.Instance.GetContext(ContextId),
                System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

            _presenter = new Lazy<TPresenter>(() => getPresenterFunc(ObservationApiContext), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }
    }
}
