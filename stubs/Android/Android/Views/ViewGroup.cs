// Stand-in for the Android host: view groups, layout parameters and the window's root view.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Views
{
    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public int IndexOfChild(View child)
        {
            return _children.IndexOf(child);
        }

        public void AddView(View child)
        {
            AddView(child, -1);
        }

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (child.LayoutParameters == null)
                child.LayoutParameters = GenerateLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Parent = this;
            // An index past the end is appended here, whereas Android throws
            // IndexOutOfBoundsException for an index greater than the child count.
            if (index < 0 || index > _children.Count)
                _children.Add(child);
            else
                _children.Insert(index, child);
        }

        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child, -1);
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
                Detach(view);
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
                RemoveView(child);
        }

        public virtual void RequestChildFocus(View child, View focused)
        {
            Parent?.RequestChildFocus(this, focused);
        }

        /// <summary>
        /// Makes the layout parameters of a child element of this group in layout XML.
        /// </summary>
        internal virtual LayoutParams GenerateLayoutParams(int width, int height)
        {
            return new MarginLayoutParams(width, height);
        }

        internal virtual bool IsChildShown(View child)
        {
            return true;
        }

        internal virtual int ChildWidth(View child)
        {
            return Width;
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
                return this;
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        private void Detach(View view)
        {
            var root = GetRootView();
            var focused = root.FocusedView;
            for (var v = focused; v != null; v = v.Parent)
            {
                if (v == view)
                {
                    // Focus is dropped without raising FocusChange(false) on the removed view,
                    // whereas Android tells the focused view that it lost focus.
                    root.FocusedView = null;
                    break;
                }
            }
            view.Parent = null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>
    /// The root of a window (an activity's or a dialog's): it holds the window's focus and its
    /// size is the device's screen.
    /// </summary>
    public class DecorView : ViewGroup, IBinder
    {
        internal DecorView(Context context, Window window) : base(context)
        {
            Window = window;
        }

        public Window Window { get; }

        /// <summary>
        /// True while the window shows (its activity is on the stack, its dialog is open).
        /// </summary>
        public bool IsAttached { get; internal set; }

        internal override int RootWidth => Device.ScreenWidth;

        internal override int RootHeight => Device.ScreenHeight;
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new DecorView(context, this);
        }

        public DecorView DecorView { get; }

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public View CurrentFocus => DecorView.FocusedView;

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }

        public bool RequestFeature(WindowFeatures featureId)
        {
            // Always true, and the feature is not recorded. Android reports whether the feature is
            // supported and throws if this is called after the content is set.
            return true;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>
        /// Builds the view tree of the layout's XML (see LayoutBuilder).
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return LayoutBuilder.Inflate(Context, resource, root, attachToRoot);
        }
    }
}
