/*
 * Waits until first use to resolve both the context id and the context. The context is looked up
 * by id from ObservationApiContextManager.Instance the first time Context is read.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public class ObservationApiContextHolder
	{
		private readonly Lazy<string> _contextId;
		private readonly Lazy<ObservationApiContext> _context;

		public string ContextId
		{
			get { return _contextId.Value; }
		}

		public ObservationApiContext Context
		{
			get { return _context.Value; }
		}

		public ObservationApiContextHolder(string contextId)
			: this(() => contextId)
		{
		}

		public ObservationApiContextHolder(Func<string> contextId)
		{
			if (contextId == null)
				throw new ArgumentNullException("contextId");

			_contextId = new Lazy<string>(contextId);
			_context = new Lazy<ObservationApiContext>(CreateObservationApiContext);
		}

		private ObservationApiContext CreateObservationApiContext()
		{
			// Runs once through Lazy. If the id is not registered, Lazy caches the
			// ApplicationException and rethrows it on every later Context access, even after the
			// context is registered.
			var context = ObservationApiContextManager.Instance.GetContext(ContextId);
			if (context == null)
				throw new ApplicationException(string.Format("context '{0}' is not registered", ContextId));
			return context;
		}
	}
}
