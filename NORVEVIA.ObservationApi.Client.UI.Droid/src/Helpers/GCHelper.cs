using System;
using Android.OS;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// Android 7 (Nougat) frees the native side of released views and bitmaps late; a collection
    /// after large list and dialog changes keeps the app within its memory there.
    /// </summary>
    public static class GCHelper
    {
        public static void CollectOnNougat()
        {
            var sdk = Build.VERSION.SdkInt;
            if ((int)sdk == 24 || (int)sdk == 25)
            {
                GC.Collect();
            }
        }
    }
}
