using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;

namespace QuaviNor.Tests
{
    /// <summary>
    /// The replacement Observation API server with its seed, in process on a free loopback port.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public const string ApiKey = "K-123";
        private readonly WebApplication _app;

        /// <summary>
        /// A server on a free port, or on the address given (a restart), from the shipped seed or
        /// the seed given.
        /// </summary>
        public TestServer(string uri = null, string seed = null)
        {
            if (uri == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                uri = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            Uri = uri;
            _app = ObservationApiServer.ObservationApiServer.Build(seed == null ? new[] { "--urls", Uri } : new[] { "--urls", Uri, "--seed", seed });
            _app.StartAsync().Wait();
        }

        public string Uri { get; }

        public string Get(string path)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("X-Api-Key", ApiKey);
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("alice:alice-pw")));
                return client.GetStringAsync(Uri + "/" + path).Result;
            }
        }

        public void Dispose()
        {
            _app.StopAsync().Wait();
        }
    }
}
