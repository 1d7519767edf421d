/*
 * Builds HTTP clients that send Basic credentials on every request. The base factory creates and
 * configures each client, then calls InitializeHttpClient, which sets the Authorization header
 * from the stored username and password.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	using System;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Text;

	public class BasicHttpAuthenticationHttpClientFactory : HttpClientFactoryBase
	{
		private readonly string _username;
		private readonly string _password;

		public BasicHttpAuthenticationHttpClientFactory (
			string backendUri,
			TimeSpan timeout,
			string username,
			string password,
			string apiKey) : base (backendUri, timeout, apiKey)
		{
			_username = username;
			_password = password;
		}

		public string Username
		{
			get
			{
				return _username;
			}
		}

		protected override void InitializeHttpClient (HttpClient httpClient)
		{
			var encoding = new UTF8Encoding ();
			// The credentials are joined as "user:password", encoded as UTF-8 and then Base64. For
			// example, user "a" with password "b" gives "a:b", which becomes "YTpi".
			byte[] textBytes = encoding.GetBytes (string.Format ("{0}:{1}", _username, _password));

			httpClient.DefaultRequestHeaders.Authorization =
				new AuthenticationHeaderValue ("Basic", Convert.ToBase64String (textBytes));
		}
	}
}
