// Stand-in for the Android host: text views, buttons and compound buttons. The device types by
// setting Text on a focused text field (after Tap) and ends with OnEditorAction.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;
        private IInputFilter[] _filters = new IInputFilter[0];

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// Setting the text raises TextChanged (as Android's text watchers see every change) and
        /// passes the input filters (a length filter cuts the text).
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                var text = value ?? string.Empty;
                // Only length filters act here; Android runs every input filter on the new text.
                foreach (var filter in _filters.OfType<InputFilterLengthFilter>())
                {
                    if (text.Length > filter.Max)
                        text = text.Substring(0, filter.Max);
                }
                var before = _text.Length;
                _text = text;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(_text);
            set => Text = value?.ToString();
        }

        public string Hint { get; set; }

        public GravityFlags Gravity { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        /// <summary>
        /// Defaults to Done here, while Android's text view starts with no IME action.
        /// </summary>
        public ImeAction ImeOptions { get; set; } = ImeAction.Done;

        public InputTypes InputType { get; set; }

        public string ImeActionLabel { get; private set; }

        public Color? TextColor { get; private set; }

        public float TextSize { get; private set; }

        public int MaxLines { get; private set; }

        public Drawable[] CompoundDrawables { get; private set; }

        public void Append(string text)
        {
            // The whole text is replaced, so TextChanged reports start 0 and the old length as
            // replaced, where Android reports only the appended part.
            Text = _text + text;
        }

        public void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            // The unit is ignored and the number is stored as given, while Android converts it to
            // pixels.
            TextSize = size;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
            ImeActionLabel = label;
        }

        public void SetFilters(IInputFilter[] filters)
        {
            // Null becomes no filters here, while Android throws an IllegalArgumentException.
            _filters = filters ?? new IInputFilter[0];
        }

        public void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            CompoundDrawables = new[] { left, top, right, bottom };
        }

        /// <summary>
        /// The keyboard's action key (Done, Search...): the app's EditorAction handlers first;
        /// unhandled, Done closes the keyboard.
        /// </summary>
        public bool OnEditorAction(ImeAction actionCode)
        {
            var args = new EditorActionEventArgs(actionCode);
            EditorAction?.Invoke(this, args);
            if (!args.Handled && actionCode == ImeAction.Done)
                Device.KeyboardShown = false;
            return args.Handled;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool FocusableInTouchMode => true;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        /// <summary>
        /// What a click does when the app set no handler (a dialog's button answers the dialog).
        /// </summary>
        internal Action DefaultClick { get; set; }

        public override bool PerformClick()
        {
            if (base.PerformClick())
                return true;
            if (DefaultClick == null)
                return false;
            DefaultClick();
            return true;
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;
        private EventHandler<CheckedChangeEventArgs> _checkedChange;
        private bool _checkedFromEvent;
        private IOnCheckedChangeListener _listener;

        public CompoundButton(Context context) : base(context)
        {
        }

        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange
        {
            add
            {
                _checkedChange += value;
                _checkedFromEvent = true;
            }
            remove
            {
                _checkedChange -= value;
            }
        }

        /// <summary>
        /// A change raises CheckedChange (or the listener), whoever made it.
        /// </summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                if (_checkedFromEvent && _checkedChange != null)
                    _checkedChange(this, new CheckedChangeEventArgs(value));
                else
                    _listener?.OnCheckedChanged(this, value);
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener)
        {
            _listener = listener;
            _checkedFromEvent = false;
        }

        public void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>
        /// A tap toggles the button, then runs its click handling.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            Drawable = bm == null ? null : new BitmapDrawable(bm);
        }

        public void SetImageResource(int resId)
        {
            Drawable = Resources.GetDrawable(resId);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public Color? ColorFilter { get; private set; }

        public void SetColorFilter(Color color)
        {
            ColorFilter = color;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            // The token and flags are ignored, so this hides the keyboard for any window, unlike
            // Android.
            var wasShown = Device.KeyboardShown;
            Device.KeyboardShown = false;
            return wasShown;
        }
    }
}
