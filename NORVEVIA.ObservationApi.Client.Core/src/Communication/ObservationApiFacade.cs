/*
 * Wraps each REST call to the observation service in a Task.Run that gets an HttpClient from the
 * passed crc and sends one HttpRequestMessage through ExecuteRequestImpl, blocking on the result
 * inside that task. ExecuteRequestImpl checks the status code and either returns the response or
 * logs and throws. Callers then read the body as JSON into data transfer objects or raw bytes.
 * List resources all go through Get<T>, which expects a JSON array. Every JSON body is read with a
 * fresh settings object from DeserializeSettings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.DataTransferObjects;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public class ObservationApiFacade : IObservationApiFacade
	{
		/// <summary>
		/// 15000 ms, applied only to the IsAlive client's Timeout.
		/// </summary>
		private const int IsAliveTimeoutInMilliseconds = 15000;
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		public Task<User> Signin(ICreateHttpClient crc, string username, string password)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.Signin);
				// Null credentials are sent as empty form fields rather than omitted.
				request.Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "username", username ?? string.Empty }, { "password", password ?? string.Empty } });
				Log.Debug(m => m("Executing REST request with base url: '{0}'", httpClient.BaseAddress));
				// Passing true makes a 401 come back as a response instead of throwing, so its
				// body is deserialized like a success body.
				var result = ExecuteRequestImpl(httpClient, request, () => "Unable to sign in.", true);
				return JsonConvert.DeserializeObject<User>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		public Task<IEnumerable<Item>> Items(ICreateHttpClient crc)
		{
			return Get<Item>(crc, ResourceNames.Items);
		}

		public Task<byte[]> Photo(ICreateHttpClient crc, string photoId)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var resource = string.Format("{0}/{1}", ResourceNames.Photos, photoId);
				var request = new HttpRequestMessage(HttpMethod.Get, resource);
				var response = ExecuteRequestImpl(httpClient, request, () => "Unable to download photo.");
				// Task.Run unwraps the inner Task<byte[]>, so callers await the byte array
				// directly.
				return response.Content.ReadAsByteArrayAsync();
			});
		}

		public Task<IEnumerable<Property>> Properties(ICreateHttpClient crc)
		{
			return Get<Property>(crc, ResourceNames.Properties);
		}

		public Task<IEnumerable<PropertySet>> PropertySets(ICreateHttpClient crc)
		{
			return Get<PropertySet>(crc, ResourceNames.PropertySets);
		}

		public Task<IEnumerable<PropertyType>> PropertyTypes(ICreateHttpClient crc)
		{
			return Get<PropertyType>(crc, ResourceNames.PropertyTypes);
		}

		public Task<IEnumerable<ObservationRound>> ObservationRounds(ICreateHttpClient crc)
		{
			return Get<ObservationRound>(crc, ResourceNames.ObservationRounds);
		}

		public Task<IEnumerable<Sheet>> Sheets(ICreateHttpClient crc)
		{
			return Get<Sheet>(crc, ResourceNames.Sheets);
		}

		public Task<IEnumerable<CodeTable>> CodeTables(ICreateHttpClient crc)
		{
			return Get<CodeTable>(crc, ResourceNames.CodeTables);
		}

		public Task<IsAliveResult> IsAlive(ICreateHttpClient crc)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				// Sets the timeout on the client this call just created, not on any shared one.
				httpClient.Timeout = new TimeSpan(0, 0, 0, 0, IsAliveTimeoutInMilliseconds);

				var request = new HttpRequestMessage(HttpMethod.Get, ResourceNames.IsAlive);
				try
				{
					var response = ExecuteRequestImpl(httpClient, request, () => "Unable to reach IsAlive endpoint.", true);

					// Other non-OK statuses never reach here, because ExecuteRequestImpl throws
					// for them. The catch below turns those into IsAlive = false.
					if (response.StatusCode == HttpStatusCode.OK)
					{
						return new IsAliveResult { IsAlive = true };
					}
					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						return new IsAliveResult { IsAlive = false, Unauthorized = true };
					}
					return new IsAliveResult { IsAlive = false };
				}
				catch (Exception ex)
				{
					Log.Error(m => m("Exception during IsAlive"), ex);
					return new IsAliveResult { IsAlive = false };
				}
			});
		}

		public Task<ServiceInformation> ServiceInformation(ICreateHttpClient crc)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Get, ResourceNames.ServiceInformation);
				var result = ExecuteRequestImpl(httpClient, request, () => "Unable to download service information.");
				return JsonConvert.DeserializeObject<ServiceInformation>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		public Task<PostPropertyValuesResponse> PropertyValues(ICreateHttpClient crc, PostPropertyValuesRequest requestContent)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.PropertyValues);
				var json = JsonConvert.SerializeObject(requestContent);
				request.Content = new StringContent(json, Encoding.UTF8, "application/json");
				var result = ExecuteRequestImpl(httpClient, request, () => "Unable to upload property values.");
				return JsonConvert.DeserializeObject<PostPropertyValuesResponse>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		public Task<PostItemsResponse> Items(ICreateHttpClient crc, PostItemsRequest requestContent)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.Items);
				var json = JsonConvert.SerializeObject(requestContent);
				request.Content = new StringContent(json, Encoding.UTF8, "application/json");
				var result = ExecuteRequestImpl(httpClient, request, () => "Unable to upload items.");
				return JsonConvert.DeserializeObject<PostItemsResponse>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		public Task<PostItemPropertyPhotosResponse> ItemPropertyPhotos(ICreateHttpClient crc, PostItemPropertyPhotosRequest requestContent)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Post, ResourceNames.ItemPropertyPhotos);
				var json = JsonConvert.SerializeObject(requestContent);
				request.Content = new StringContent(json, Encoding.UTF8, "application/json");
				var result = ExecuteRequestImpl(httpClient, request, () => "Unable to upload photo.");
				return JsonConvert.DeserializeObject<PostItemPropertyPhotosResponse>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		public Task<Sheet> DeleteSheet(ICreateHttpClient crc, string sheetId)
		{
			return Task.Run(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var resource = string.Format("{0}/{1}", ResourceNames.Sheets, sheetId);
				var request = new HttpRequestMessage(HttpMethod.Delete, resource);
				var result = ExecuteRequestImpl(httpClient, request, () => "Unable to mark sheet as final.");
				return JsonConvert.DeserializeObject<Sheet>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		public Task<IEnumerable<Photo>> Photos(ICreateHttpClient crc)
		{
			return Get<Photo>(crc, ResourceNames.Photos);
		}

		/// <summary>
		/// Returns the response only for 200 OK, or for 401 when returnUnauthorizedRespone is true.
		/// Any other status is logged and thrown. errorMessageFunc is invoked only on failure, so
		/// callers pay for the message text only then.
		/// </summary>
		private HttpResponseMessage ExecuteRequestImpl(HttpClient httpClient, HttpRequestMessage restRequest, Func<string> errorMessageFunc, bool returnUnauthorizedRespone = false)
		{
			// Blocks on the send. Each caller already runs this on a Task.Run thread.
			HttpResponseMessage restResponse = httpClient.SendAsync(restRequest).Result;
			Log.Debug(m => m("{0} {1}",
				restRequest.Method,
				CreateMessage(restRequest.RequestUri.ToString().Split('?')[0], restResponse)));

			if (restResponse.StatusCode != HttpStatusCode.OK)
			{
				var unauthorized = restResponse.StatusCode == HttpStatusCode.Unauthorized;

				// Only 401 can be returned early. A 403 or 500 with the flag set still throws.
				if (returnUnauthorizedRespone && unauthorized)
				{
					return restResponse;
				}

				var errorText = errorMessageFunc.Invoke();
				string message = CreateMessage(errorText, restResponse);
				Log.Error(m => m(message));

				// 401 gets its own exception type so callers can tell an expired or missing
				// session from other failures.
				if (unauthorized)
				{
					throw new UnauthorizedException(message);
				}

				throw new ApplicationException(message);
			}
			return restResponse;
		}

		/// <summary>
		/// Builds "text [('Name' - 'Reason')]", for example 404 with reason "Not Found" gives "text
		/// [('NotFound' - 'Not Found')]". Enum.GetName returns null for a code with no enum member,
		/// and if the reason phrase is also empty the raw code value is printed instead, for
		/// example "text [499]".
		/// </summary>
		private static string CreateMessage(string messageText, HttpResponseMessage restResponse)
		{
			var statusCodeText = Enum.GetName(typeof(HttpStatusCode), restResponse.StatusCode);
			if (string.IsNullOrEmpty(statusCodeText) && string.IsNullOrEmpty(restResponse.ReasonPhrase))
			{
				return string.Format("{0} [{1}]", messageText, restResponse.StatusCode);
			}
			return string.Format("{0} [('{1}' - '{2}')]", messageText, statusCodeText, restResponse.ReasonPhrase);
		}

		/// <summary>
		/// Public so callers can fetch any list resource by name. The JSON is read as T[], so the
		/// body must be an array, and an empty array yields an empty sequence.
		/// </summary>
		public Task<IEnumerable<T>> Get<T>(ICreateHttpClient crc, string resource)
		{
			return Task.Run<IEnumerable<T>>(() =>
			{
				var httpClient = crc.CreateHttpClient();
				var request = new HttpRequestMessage(HttpMethod.Get, resource);
				var result = ExecuteRequestImpl(httpClient, request, () => string.Format("Unable to download resource '{0}'.", resource));
				return JsonConvert.DeserializeObject<T[]>(result.Content.ReadAsStringAsync().Result, DeserializeSettings);
			});
		}

		/// <summary>
		/// Builds a new settings object on each access, so no instance is shared between concurrent
		/// calls.
		/// </summary>
		private JsonSerializerSettings DeserializeSettings
		{
			get { return new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }; }
		}
	}
}
