/*
 * Temporarily replaces the Initializer on an ICreateHttpClient with a session-id initializer, then
 * restores the previous one on Dispose.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public class SessionManager : IDisposable
	{
		private readonly ICreateHttpClient _createHttpClient;
		private readonly IHttpClientInitalizer _originalInitializer;

		public SessionManager(ICreateHttpClient createHttpClient, string sessionId)
		{
			if (createHttpClient == null) throw new ArgumentNullException("createHttpClient");
			_createHttpClient = createHttpClient;
			// Stored before replacement so Dispose can put it back, even if it was null.
			_originalInitializer = createHttpClient.Initializer;
			_createHttpClient.Initializer = new HttpClientInitalizer(sessionId);
		}

		public void Dispose()
		{
			_createHttpClient.Initializer = _originalInitializer;
		}
	}
}
