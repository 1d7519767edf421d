using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// A text field that tells when the user closes the soft keyboard with Back, which the field
    /// sees before the keyboard does.
    /// </summary>
    public class EditTextHideKeyboardAction : EditText
    {
        public EditTextHideKeyboardAction(Context context) : base(context)
        {
        }

        public EditTextHideKeyboardAction(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event Action OnHideKeyboardAction;

        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && e.Action == KeyEventActions.Up)
            {
                OnHideKeyboardAction?.Invoke();
            }
            return base.OnKeyPreIme(keyCode, e);
        }
    }
}
