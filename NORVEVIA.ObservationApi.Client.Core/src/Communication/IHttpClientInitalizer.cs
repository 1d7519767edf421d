/*
 * Single hook that applies setup to an already created HttpClient.
 */
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface IHttpClientInitalizer
    {
        void Initialize(HttpClient httpClient);
    }
}
