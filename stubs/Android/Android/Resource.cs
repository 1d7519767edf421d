// Stand-in for the Android host: the platform's own resource ids (android.R).
namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}
