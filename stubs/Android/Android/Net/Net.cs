// Stand-in for the Android host: URIs and the device's network state (Android cannot be had here).
using Android.StandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text, string path)
        {
            _text = text;
            Path = path;
        }

        /// <summary>
        /// For file and content URIs the device hands out, the file's absolute path.
        /// </summary>
        public string Path { get; }

        public static Uri Parse(string uriString)
        {
            var path = uriString;
            if (System.Uri.TryCreate(uriString, System.UriKind.Absolute, out var parsed))
                path = parsed.IsFile ? parsed.LocalPath : parsed.AbsolutePath;
            return new Uri(uriString, path);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        }

        internal static Uri ForContent(string authority, string path)
        {
            return new Uri("content://" + authority + path, path);
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnectedOrConnecting => true;
        public string TypeName => "WIFI";
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Null while the device is offline (Device.Online).
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => Device.Online ? new NetworkInfo() : null;
    }
}
