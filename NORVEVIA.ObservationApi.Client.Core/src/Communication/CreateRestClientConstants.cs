/*
 * Names of the custom HTTP headers the client can send: an API key, a session id, and a part index
 * with a total part count.
 */
using System;
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public static class CreateRestClientConstants
    {
        public const string HttpHeaderApiKey = "X-Api-Key";
        public const string HttpHeaderSessionId = "X-Session-Id";
        public const string HttpHeaderPartIndex = "X-Part-Index";
        public const string HttpHeaderTotalPartCount = "X-Total-Part-Count";
    }
}
