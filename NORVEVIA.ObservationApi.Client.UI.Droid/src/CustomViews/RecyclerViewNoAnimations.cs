using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// A recycler view whose rows change without item animations, so rebinding a row does not
    /// flicker.
    /// </summary>
    public class RecyclerViewNoAnimations : RecyclerView
    {
        public RecyclerViewNoAnimations(Context context) : base(context)
        {
            SetItemAnimator(null);
        }

        public RecyclerViewNoAnimations(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetItemAnimator(null);
        }
    }
}
