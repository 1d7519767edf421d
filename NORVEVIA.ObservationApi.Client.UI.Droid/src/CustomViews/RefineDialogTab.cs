/*
 * Custom tab view with a label and an underline strip whose color marks whether the tab is
 * selected.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public class RefineDialogTab : FrameLayout
    {
        TextView _txtTabText;
        LinearLayout _llSelectedLine;

        public RefineDialogTab(Context context) : base(context)
        {
            InitializeView();
        }

        public RefineDialogTab(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeView();
        }

        public RefineDialogTab(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitializeView();
        }

        void InitializeView()
        {
            // Inflated into this FrameLayout by every constructor, so both fields are set before
            // any setter is called.
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.RefineDialogTab, this, true);

            _txtTabText = view.FindViewById<TextView>(Resource.Id.txtTabText);
            _llSelectedLine = view.FindViewById<LinearLayout>(Resource.Id.llSelectedLine);
        }

        /// <summary>
        /// Replaces only the label text; the strip's selection color is kept.
        /// </summary>
        public void SetText(string text)
        {
            _txtTabText.Text = text;
        }

        /// <summary>
        /// Only the strip's background color changes, to blue_focus when selected and to
        /// background_color_darker otherwise; the label text is untouched.
        /// </summary>
        public void SetSelected(bool selected)
        {
            if (selected)
            {
                _llSelectedLine.SetBackgroundColor(Context.Resources.GetColor(Resource.Color.blue_focus));
            }
            else
            {
                _llSelectedLine.SetBackgroundColor(Context.Resources.GetColor(Resource.Color.background_color_darker));
            }
        }
    }
}
