/*
 * HttpClient factory that passes backend address, timeout and API key to HttpClientFactoryBase and
 * adds nothing else.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class UnauthenticatedHttpClientFactory : HttpClientFactoryBase
    {
        public UnauthenticatedHttpClientFactory(string backendUri, TimeSpan timeout, string apiKey)
            :base(backendUri, timeout, apiKey)
        {
        }
    }
}
