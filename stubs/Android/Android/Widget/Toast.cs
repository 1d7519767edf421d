// Stand-in for the Android host: toasts, recorded for the device's screen (Device.Toasts).
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }

        public ToastLength Duration { get; }

        public GravityFlags Gravity { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
            Gravity = gravity;
        }

        public void Show()
        {
            // Only records the toast, which stays until ClearToasts whatever its Duration, unlike
            // Android.
            Device.ShowToast(this);
        }
    }
}
