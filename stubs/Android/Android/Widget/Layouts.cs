// Stand-in for the Android host: the layout containers. Sizes follow the parent (the window is
// the device's screen) unless fixed in the layout parameters; nothing is measured.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        AlignParentLeft = 9,
        AlignParentRight = 11,
        CenterVertical = 15,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// The attributes are ignored here, whereas Android reads the layout XML attributes in this
        /// constructor.
        /// </summary>
        public FrameLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height)
        {
            return new LayoutParams(width, height);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(int width, int height)
        {
            return new LayoutParams(width, height);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            // Rules only place views on a real screen; the stand-in places none.
            public void AddRule(LayoutRules verb)
            {
            }

            public void AddRule(LayoutRules verb, int subject)
            {
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public bool FullScroll(FocusSearchDirection direction)
        {
            // Nothing scrolls, and true is always returned. Android returns whether the scroll
            // actually moved.
            return true;
        }
    }
}
