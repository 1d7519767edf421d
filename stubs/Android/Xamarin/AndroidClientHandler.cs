// Stand-in for the Android host: Xamarin.Android's native HTTP handler, here the framework's own.
using System;
using System.Net.Http;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        public TimeSpan ReadTimeout { get; set; }
    }
}
