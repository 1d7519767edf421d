// Stand-in for the Android host: toasts, recorded for the device's screen (Android cannot be had here).
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public partial class Toast : Java.Lang.Object
    {
        /// <summary>
        /// Toasts shown since the device last read them.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(_text);
            }
        }
    }
}
