// Stand-in for the Android host: the media store and secure settings the app reads.
using Android.Content;
using Android.StandIn;

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                // Only android_id gets a value here; Android answers any secure setting that
                // exists.
                return name == AndroidId ? Device.AndroidId : null;
            }
        }
    }
}
