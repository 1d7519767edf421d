// Stand-in for the Android host: the design library's coordinator layout, tab layout and
// snackbar. A shown snackbar is on the device's screen (Device.Snackbars) until dismissed or its
// action is taken (PerformAction).
using System;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : FrameLayout
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }
    }

    /// <summary>
    /// Tabs of a view pager, one per page; the device picks a tab by selecting the pager's page.
    /// </summary>
    public class TabLayout : FrameLayout
    {
        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public Android.Support.V4.View.ViewPager ViewPager { get; private set; }

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            ViewPager = viewPager;
        }
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthLong = 0;

        private Action<View> _action;

        private Snackbar(View view, string text, int duration)
        {
            View = view;
            Text = text;
            Duration = duration;
        }

        public View View { get; }
        public string Text { get; }
        public int Duration { get; }
        public string ActionText { get; private set; }

        public static Snackbar Make(View view, string text, int duration)
        {
            return new Snackbar(view, text, duration);
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            _action = clickHandler;
            return this;
        }

        public void Show()
        {
            Device.AddSnackbar(this);
        }

        public void Dismiss()
        {
            Device.RemoveSnackbar(this);
        }

        /// <summary>
        /// The device taps the snackbar's action; it goes away.
        /// </summary>
        public void PerformAction()
        {
            Dismiss();
            _action?.Invoke(View);
        }
    }
}
