using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// The fixed item column of the overview grid. Its scroll gestures go to the values list of
    /// the current page (held weakly, the pager may drop that page), whose scroll listener moves
    /// this column along, so both columns scroll together. Taps stay here.
    /// </summary>
    public class FixedGridRecyclerView : RecyclerView
    {
        public FixedGridRecyclerView(Context context) : base(context)
        {
            SetItemAnimator(null);
        }

        public FixedGridRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetItemAnimator(null);
        }

        public WeakReference<RecyclerView> DispatchTouchRecyclerViewWeak { get; set; }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            RecyclerView target = null;
            if (e.Action == MotionEventActions.Move && DispatchTouchRecyclerViewWeak != null && DispatchTouchRecyclerViewWeak.TryGetTarget(out target) && target != this)
            {
                return target.DispatchTouchEvent(e);
            }
            return base.DispatchTouchEvent(e);
        }
    }
}
