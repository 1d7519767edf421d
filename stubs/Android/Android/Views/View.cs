// Stand-in for the Android host: the view. Views keep their state and raise the events the app
// subscribes to when the device acts on them (Tap, LongTap, typing through TextView.Text).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private EventHandler _click;
        private bool _clickFromEvent;
        private IOnClickListener _clickListener;
        private ViewTreeObserver _viewTreeObserver;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public event EventHandler Click
        {
            add
            {
                _click += value;
                _clickFromEvent = true;
            }
            remove
            {
                _click -= value;
            }
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        public ViewGroup Parent { get; internal set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public float Alpha { get; set; } = 1;

        public string ContentDescription { get; set; }

        public Drawable Background { get; private set; }

        public Color? BackgroundColor { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// The width in pixels: the layout width when fixed, otherwise the parent's (the window's
        /// for a window's root, 0 for a view in no window).
        /// </summary>
        public int Width => LayoutParameters != null && LayoutParameters.Width >= 0 ? LayoutParameters.Width : Parent?.ChildWidth(this) ?? RootWidth;

        public int Height => LayoutParameters != null && LayoutParameters.Height >= 0 ? LayoutParameters.Height : Parent?.Height ?? RootHeight;

        public int Top { get; internal set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        /// <summary>
        /// True for views that take focus when tapped (text fields).
        /// </summary>
        public virtual bool FocusableInTouchMode => false;

        public bool IsFocused => GetRootView().FocusedView == this;

        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                var root = GetRootView();
                // The observer is kept on the root view, so listeners added while a view is
                // detached stay with that old root. Android merges them into the window's observer
                // on attach.
                return root._viewTreeObserver ?? (root._viewTreeObserver = new ViewTreeObserver());
            }
        }

        public IBinder WindowToken => GetRootView() as IBinder;

        /// <summary>
        /// True when this view and its parents are visible up to a window that shows (the device
        /// prints these).
        /// </summary>
        public bool IsShown
        {
            get
            {
                View view = this;
                while (view.Parent != null)
                {
                    if (view.Visibility != ViewStates.Visible || !view.Parent.IsChildShown(view))
                        return false;
                    view = view.Parent;
                }
                return view.Visibility == ViewStates.Visible && view is DecorView decor && decor.IsAttached;
            }
        }

        internal View FocusedView { get; set; }

        internal virtual int RootWidth => 0;

        internal virtual int RootHeight => 0;

        internal ViewTreeObserver ObserverIfAny => _viewTreeObserver;

        public View GetRootView()
        {
            View view = this;
            while (view.Parent != null)
                view = view.Parent;
            return view;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return id == Id ? this : null;
        }

        public void SetOnClickListener(IOnClickListener listener)
        {
            _clickListener = listener;
            _clickFromEvent = false;
        }

        /// <summary>
        /// Runs the view's click handling; false when it has none.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (_clickFromEvent && _click != null)
            {
                _click(this, EventArgs.Empty);
                return true;
            }
            if (_clickListener != null)
            {
                _clickListener.OnClick(this);
                return true;
            }
            return false;
        }

        public bool PerformLongClick()
        {
            var handler = LongClick;
            if (handler == null)
                return false;
            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// The device's tap: a touch (to the app's Touch handlers if it has any, else to
        /// OnTouchEvent, which focuses text fields and clicks). False when the view is disabled or
        /// not shown.
        /// </summary>
        public bool Tap()
        {
            if (!Enabled || Visibility != ViewStates.Visible)
                return false;
            return DispatchTouchEvent(new MotionEvent(MotionEventActions.Up));
        }

        /// <summary>
        /// A touch goes to the app's Touch handlers when it has any (they consume it), otherwise
        /// to OnTouchEvent.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                // Unlike Android, a handler that sets Handled to false does not pass the touch on
                // to OnTouchEvent; false is returned instead.
                return args.Handled;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// The device's long press.
        /// </summary>
        public bool LongTap()
        {
            return Enabled && Visibility == ViewStates.Visible && PerformLongClick();
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Only an Up does anything here, and it clicks at once. On Android, a click needs a
            // Down first, and only clickable views return true.
            if (e.Action != MotionEventActions.Up || !Enabled)
                return false;
            if (FocusableInTouchMode)
            {
                RequestFocus();
                Device.KeyboardShown = true;
            }
            PerformClick();
            return true;
        }

        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public bool RequestFocus()
        {
            // Any view takes focus and gets true here, even a hidden or non-focusable one. Android
            // refuses such views and returns false.
            var root = GetRootView();
            var old = root.FocusedView;
            if (old == this)
                return true;
            root.FocusedView = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            Parent?.RequestChildFocus(this, this);
            return true;
        }

        public virtual void ClearFocus()
        {
            var root = GetRootView();
            if (root.FocusedView != this)
                return;
            root.FocusedView = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            // Android makes the background a ColorDrawable, so Background would not be null; here
            // the color is kept only in BackgroundColor.
            Background = null;
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            Background = drawable;
            BackgroundColor = null;
        }

        public void SetBackgroundResource(int resid)
        {
            Background = Resources.GetDrawable(resid);
            BackgroundColor = null;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Called on the device's layout pass; lists and pagers fill in their children here.
        /// </summary>
        internal virtual bool Populate()
        {
            return false;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        /// <summary>
        /// The selected state (a chosen option among several buttons); the device's screen shows
        /// it.
        /// </summary>
        public bool Selected { get; set; }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener
        {
            void OnGlobalLayout();
        }

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Remove(listener);
        }

        /// <summary>
        /// Tells the listeners that a layout pass ended; false when there were none.
        /// </summary>
        internal bool DispatchOnGlobalLayout()
        {
            if (_listeners.Count == 0)
                return false;
            foreach (var listener in _listeners.ToArray())
                listener.OnGlobalLayout();
            return true;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }

        /// <summary>
        /// For a move (the device's swipe on a list): the list position it scrolls to.
        /// </summary>
        internal int ScrollPosition { get; set; }
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 0x1,
        Left = 0x3,
        Right = 0x5,
        CenterVertical = 0x10,
        Center = 0x11,
        Top = 0x30,
        Bottom = 0x50,
    }

    public enum FocusSearchDirection
    {
        Up = 33,
        Down = 130,
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateVisible = 4,
        AdjustResize = 0x10,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
    }
}
