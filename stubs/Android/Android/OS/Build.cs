// Stand-in for the Android host: the device's build information (Android cannot be had here).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static string Device => "stand-in";
        public static string Model => "Android stand-in device";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
            public static string Incremental => "stand-in";
            public static string Codename => "REL";
        }
    }
}
