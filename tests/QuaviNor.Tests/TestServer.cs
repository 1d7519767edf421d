using System;
using System.Linq;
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
        /// the seed given, answering after delay ms.
        /// </summary>
        public TestServer(string uri = null, string seed = null, int delay = 0)
        {
            if (uri == null)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                uri = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            Uri = uri;
            var args = new[] { "--urls", Uri, "--delay", delay.ToString() };
            _app = ObservationApiServer.ObservationApiServer.Build(seed == null ? args : args.Concat(new[] { "--seed", seed }).ToArray());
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
