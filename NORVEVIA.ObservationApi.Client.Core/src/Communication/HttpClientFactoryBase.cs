/*
 * Creates configured HttpClient instances for the backend. CreateHttpClient picks the handler by
 * Android version and sets the timeout and base address. It then applies three layers in order:
 * the subclass hook InitializeHttpClient, the optional API-key header with a JSON Accept header,
 * and last the swappable Initializer. Callers such as a multipart session replace that Initializer
 * between calls.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	using Android.OS;
	using Logging;
	using System;
	using System.Net.Http;
	using Xamarin.Android.Net;

	public abstract class HttpClientFactoryBase : ICreateHttpClient
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger ();
		private readonly string _backendUri;
		private readonly TimeSpan _timeout;
		private readonly string _apiKey;
		private IHttpClientInitalizer _initializer;

		protected HttpClientFactoryBase (string backendUri, TimeSpan timeout, string apiKey)
		{
			_backendUri = backendUri;
			_timeout = timeout;
			_apiKey = apiKey;
		}

		public IHttpClientInitalizer Initializer
		{
			get
			{
				// Falls back to the shared no-op initializer, so callers never get null, even
				// after null is assigned.
				return _initializer ?? NullHttpClientInitalizer.Instance;
			}
			set
			{
				_initializer = value;
			}
		}

		public HttpClient CreateHttpClient ()
		{
			HttpClient httpClient;

			// On Lollipop and later, the Android native handler is used, and its ReadTimeout is
			// set to the same value as the client timeout.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				var handler = new AndroidClientHandler ();
				handler.ReadTimeout = _timeout;

				httpClient =
					new HttpClient (handler)
					{
						Timeout = _timeout,
						BaseAddress = new Uri (string.Format ("{0}/", _backendUri))
					};
			}
			else
			{
				httpClient =
					new HttpClient
					{
						Timeout = _timeout,
						BaseAddress = new Uri (string.Format ("{0}/", _backendUri))
					};
			}

			// The subclass hook runs before the shared headers and before the Initializer, so the
			// Initializer sees and may override all of them.
			InitializeHttpClient (httpClient);

			if (_apiKey != null)
			{
				Log.Debug (m => m ("CreateRestClient - setting API-key", new object[] { }));
				httpClient.DefaultRequestHeaders.Add (CreateRestClientConstants.HttpHeaderApiKey, _apiKey);
			}

			httpClient.DefaultRequestHeaders.Accept.Add (
				new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue ("application/json"));

			Initializer.Initialize (httpClient);

			return httpClient;
		}

		protected virtual void InitializeHttpClient (HttpClient httpClient)
		{
		}
	}
}
