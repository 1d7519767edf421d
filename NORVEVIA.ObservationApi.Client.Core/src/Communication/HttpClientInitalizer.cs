/*
 * Writes a session id header to an HttpClient's default request headers, plus part index and total
 * part count headers when the three-argument constructor was used.
 */
using System;
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
	public class HttpClientInitalizer : IHttpClientInitalizer
	{
		private readonly string _sessionId;
		private readonly int? _partIndex;
		private readonly int? _totalPartCount;

		public HttpClientInitalizer(string sessionid)
		{
			_sessionId = sessionid;
		}
		public HttpClientInitalizer(string sessionid, int partIndex, int totalPartCount)
		{
			_sessionId = sessionid;
			_partIndex = partIndex;
			_totalPartCount = totalPartCount;
		}

		public void Initialize(HttpClient httpClient)
		{
			httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderSessionId, _sessionId);
			// Part fields stay null after the one-argument constructor, so these headers are
			// skipped. Add appends, so calling Initialize twice on one client repeats each value.
			if (_partIndex != null)
			{
				httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderPartIndex, string.Format("{0}", _partIndex));
			}
			if (_totalPartCount != null)
			{
				httpClient.DefaultRequestHeaders.Add(CreateRestClientConstants.HttpHeaderTotalPartCount, string.Format("{0}", _totalPartCount));
			}
		}
	}
}
