// Stand-in for the Android host: AppCompat's activity and action bar, the toolbar, the search view
// and the recycler view. A recycler view binds the rows from its layout manager's first position
// (Device.VisibleRows of them) on the device's layout pass and rebinds changed rows; the device
// scrolls it with SwipeTo, which raises the scroll listeners as a swipe does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool HomeButtonEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUpEnabled = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        public bool DisplayShowTitleEnabled { get; private set; } = true;

        public void SetDisplayShowTitleEnabled(bool showTitle)
        {
            DisplayShowTitleEnabled = showTitle;
        }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        private ActionBar _supportActionBar;

        /// <summary>
        /// The bar is made on first read with the activity's title at that moment. It is not tied
        /// to the toolbar passed to SetSupportActionBar, whereas AppCompat makes that toolbar the
        /// action bar.
        /// </summary>
        public ActionBar SupportActionBar => _supportActionBar ?? (_supportActionBar = new ActionBar { Title = Title });

        public Android.Support.V7.Widget.Toolbar Toolbar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context)
        {
        }
    }

    /// <summary>
    /// The device types a query with SetQuery.
    /// </summary>
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public string Query { get; private set; } = string.Empty;

        /// <summary>
        /// Submits even an empty query, unlike Android, which calls onQueryTextSubmit only when
        /// submit is true and the query is not empty.
        /// </summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? string.Empty;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
            if (submit)
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;

        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private readonly Dictionary<int, ViewHolder> _bound = new Dictionary<int, ViewHolder>();
        /// <summary>
        /// The pool keeps every recycled holder, with no per-type cap such as the five that
        /// Android's RecycledViewPool keeps by default.
        /// </summary>
        private readonly List<ViewHolder> _pool = new List<ViewHolder>();
        private readonly HashSet<int> _changed = new HashSet<int>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _dirty;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public int ScrollState { get; private set; }

        public ItemAnimator Animator { get; private set; }

        public Adapter GetAdapter()
        {
            return _adapter;
        }

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
            {
                _adapter.Attached.Remove(this);
                _adapter.OnDetachedFromRecyclerView(this);
            }
            RemoveAllViews();
            _bound.Clear();
            _pool.Clear();
            _adapter = adapter;
            if (_adapter != null)
            {
                _adapter.Attached.Add(this);
                _adapter.OnAttachedToRecyclerView(this);
            }
            _dirty = true;
        }

        public LayoutManager GetLayoutManager()
        {
            return _layoutManager;
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            // A null layout throws NullReferenceException here, where Android accepts null to
            // remove the layout manager.
            layout.RecyclerView = this;
            _dirty = true;
        }

        public void SetItemAnimator(ItemAnimator animator)
        {
            Animator = animator;
        }

        public void AddOnScrollListener(OnScrollListener listener)
        {
            _scrollListeners.Add(listener);
        }

        public void ClearOnScrollListeners()
        {
            _scrollListeners.Clear();
        }

        /// <summary>
        /// The device's swipe (a move touch): the rows from position show, and the scroll
        /// listeners hear of a drag, the scroll and the list coming to rest.
        /// </summary>
        public void SwipeTo(int position)
        {
            DispatchTouchEvent(new MotionEvent(MotionEventActions.Move) { ScrollPosition = position });
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action != MotionEventActions.Move)
                return base.OnTouchEvent(e);
            if (_layoutManager == null || _adapter == null)
                return false;
            var before = _layoutManager.FirstPosition;
            ScrollState = ScrollStateDragging;
            foreach (var listener in _scrollListeners.ToArray())
                listener.OnScrollStateChanged(this, ScrollStateDragging);
            _layoutManager.FirstPosition = Math.Max(0, Math.Min(e.ScrollPosition, _adapter.ItemCount - 1));
            _dirty = true;
            Populate();
            foreach (var listener in _scrollListeners.ToArray())
                listener.OnScrolled(this, 0, (_layoutManager.FirstPosition - before) * 48);
            ScrollState = ScrollStateIdle;
            foreach (var listener in _scrollListeners.ToArray())
                listener.OnScrollStateChanged(this, ScrollStateIdle);
            return true;
        }

        /// <summary>
        /// The row view bound at an adapter position, or null when that row is not shown.
        /// </summary>
        public View FindViewByPosition(int position)
        {
            return _bound.TryGetValue(position, out var holder) ? holder.ItemView : null;
        }

        /// <summary>
        /// The holder of a row view (the device taps rows through their views).
        /// </summary>
        public ViewHolder GetChildViewHolder(View child)
        {
            // A view that is not a bound row gives null here, unlike Android, which throws
            // IllegalArgumentException for a view that is not a direct child.
            return _bound.Values.FirstOrDefault(h => h.ItemView == child);
        }

        internal int FirstShown => _adapter == null || _adapter.ItemCount == 0 ? NoPosition : Math.Max(0, Math.Min(_layoutManager?.FirstPosition ?? 0, _adapter.ItemCount - 1));

        internal int LastShown => FirstShown == NoPosition ? NoPosition : Math.Min(_adapter.ItemCount - 1, FirstShown + Device.VisibleRows - 1);

        internal void DataSetChanged()
        {
            _dirty = true;
        }

        internal void ItemsChanged(int start, int count)
        {
            for (int i = start; i < start + count; i++)
                _changed.Add(i);
        }

        internal override bool Populate()
        {
            if (_adapter == null || _layoutManager == null)
                return false;
            if (!_dirty)
            {
                var changed = _changed.Where(_bound.ContainsKey).ToList();
                _changed.Clear();
                foreach (var position in changed)
                    Bind(_bound[position], position);
                return changed.Count > 0;
            }
            _dirty = false;
            _changed.Clear();
            foreach (var holder in _bound.Values)
            {
                holder.LayoutPosition = NoPosition;
                _pool.Add(holder);
            }
            _bound.Clear();
            RemoveAllViews();
            var first = FirstShown;
            var last = LastShown;
            for (int position = first; position >= 0 && position <= last; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                var holder = _pool.FirstOrDefault(h => h.ItemViewType == viewType);
                if (holder != null)
                    _pool.Remove(holder);
                else
                    holder = _adapter.OnCreateViewHolder(this, viewType);
                holder.ItemViewType = viewType;
                _bound[position] = holder;
                holder.ItemView.Top = (position - first) * 48;
                AddView(holder.ItemView);
                Bind(holder, position);
            }
            return true;
        }

        private void Bind(ViewHolder holder, int position)
        {
            holder.LayoutPosition = position;
            _adapter.OnBindViewHolder(holder, position);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal List<RecyclerView> Attached { get; } = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public void NotifyDataSetChanged()
            {
                foreach (var view in Attached)
                    view.DataSetChanged();
            }

            public void NotifyItemChanged(int position)
            {
                NotifyItemRangeChanged(position, 1);
            }

            public void NotifyItemRangeChanged(int positionStart, int itemCount)
            {
                foreach (var view in Attached)
                    view.ItemsChanged(positionStart, itemCount);
            }

            /// <summary>
            /// Insertion and removal are treated as a full data-set change, so all shown rows are
            /// rebound on the next Populate. There is no item animation as in Android, and the
            /// animator from SetItemAnimator is only stored.
            /// </summary>
            public void NotifyItemInserted(int position)
            {
                NotifyDataSetChanged();
            }

            public void NotifyItemRemoved(int position)
            {
                NotifyDataSetChanged();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            public View ItemView { get; }

            public int ItemViewType { get; internal set; }

            public int LayoutPosition { get; internal set; } = NoPosition;

            /// <summary>
            /// Always equal to the layout position here. In Android the adapter position can differ
            /// while updates are pending.
            /// </summary>
            public int AdapterPosition => LayoutPosition;

            public int Position => LayoutPosition;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            internal int FirstPosition { get; set; }
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        public int FindFirstVisibleItemPosition()
        {
            return RecyclerView?.FirstShown ?? RecyclerView.NoPosition;
        }

        public int FindLastVisibleItemPosition()
        {
            return RecyclerView?.LastShown ?? RecyclerView.NoPosition;
        }

        public View FindViewByPosition(int position)
        {
            return RecyclerView?.FindViewByPosition(position);
        }

        /// <summary>
        /// offset is ignored, unlike Android, which places the row that many pixels from the top. A
        /// position past the end is clamped only when rows are filled.
        /// </summary>
        public void ScrollToPositionWithOffset(int position, int offset)
        {
            FirstPosition = Math.Max(0, position);
            RecyclerView?.DataSetChanged();
        }
    }
}
