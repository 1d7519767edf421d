// Stand-in for the Android host: Xamarin.Android's native HTTP handler, here the framework's own.
// A request counts as the device's background work while it runs, so the device program waits
// for it before it reads the screen.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        public TimeSpan ReadTimeout { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Device.BackgroundWorkStarted();
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                Device.BackgroundWorkEnded();
            }
        }
    }
}
