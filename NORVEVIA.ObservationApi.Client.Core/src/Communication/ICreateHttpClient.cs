/*
 * Hands out HttpClient instances and carries a settable IHttpClientInitalizer next to them.
 */
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface ICreateHttpClient
    {
        IHttpClientInitalizer Initializer { get; set; }
        HttpClient CreateHttpClient();
    }
}
