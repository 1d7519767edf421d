/*
 * Custom FrameLayout that inflates a layout with two text views, one for a property name and one
 * for its default value, into itself and exposes a setter for each text.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public class DefaultPropertyValueDisplayItemView : FrameLayout
    {
        TextView _txtDefaultPropertyValuePropertyName;
        TextView _txtDefaultPropertyValueStringValue;

        public DefaultPropertyValueDisplayItemView(Context context) : base(context)
        {
            InitializeView();
        }

        public DefaultPropertyValueDisplayItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeView();
        }

        public DefaultPropertyValueDisplayItemView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitializeView();
        }

        void InitializeView()
        {
            // Every constructor runs this; with attachToRoot true the layout becomes this view's
            // child and Inflate returns this view, so FindViewById searches the inflated children.
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.DefaultPropertyValueDisplayItem, this, true);

            _txtDefaultPropertyValuePropertyName = view.FindViewById<TextView>(Resource.Id.txtDefaultPropertyValuePropertyName);
            _txtDefaultPropertyValueStringValue = view.FindViewById<TextView>(Resource.Id.txtDefaultPropertyValueStringValue);
        }

        /// <summary>
        /// The setters rely on InitializeView having found both TextViews; a layout without these
        /// ids leaves the fields null.
        /// </summary>
        public void SetDefaultPropertyNameText(string text)
        {
            _txtDefaultPropertyValuePropertyName.Text = text;
        }

        public void SetDefaultPropertyValueText(string text)
        {
            _txtDefaultPropertyValueStringValue.Text = text;
        }
    }
}
