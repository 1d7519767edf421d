using Android.Content.Res;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// Density-independent pixels to pixels with the display's density, so callers need no
    /// context (it is used in field initialisers).
    /// </summary>
    public static class DpConverter
    {
        public static float DpToPixels(float dp)
        {
            return dp * Resources.System.DisplayMetrics.Density;
        }
    }
}
