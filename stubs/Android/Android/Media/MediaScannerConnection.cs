// Stand-in for the Android host: the media scanner has no gallery to update here.
using Android.Content;

namespace Android.Media
{
    public static class MediaScannerConnection
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, object callback)
        {
        }
    }
}
