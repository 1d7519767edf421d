// Stand-in for the Android host: list views and their adapters. A list makes one row view per
// adapter position on the device's layout pass; the device taps a row with PerformItemClick and
// long-presses one with PerformItemLongClick.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        MultipleModal = 3,
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        private readonly IList<T> _objects;
        private readonly int _resource;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            Context = context;
            _resource = textViewResourceId;
            _objects = objects;
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects)
        {
        }

        public Context Context { get; }

        public override int Count => _objects.Count;

        /// <summary>
        /// This stub always gives null, unlike Android's ArrayAdapter, whose filter keeps the items
        /// whose text starts with the constraint.
        /// </summary>
        public virtual Filter Filter => null;

        public T GetItem(int position)
        {
            return _objects[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(_resource, parent, false);
            // A row view that is not a TextView is returned unchanged here, where Android's
            // ArrayAdapter throws an IllegalStateException.
            if (view is TextView text)
                text.Text = _objects[position]?.ToString();
            return view;
        }
    }

    /// <summary>
    /// Filters on the thread pool and publishes on the UI thread, as Android's filter does.
    /// </summary>
    public abstract class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(ICharSequence constraint);

        protected abstract void PublishResults(ICharSequence constraint, FilterResults results);

        public void InvokeFilter(string constraint)
        {
            InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));
        }

        public void InvokeFilter(ICharSequence constraint)
        {
            Device.RunInBackground(() =>
            {
                var results = PerformFiltering(constraint);
                UiThread.Post(() => PublishResults(constraint, results));
            });
        }

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }
            public int Count { get; set; }
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>
        /// The device's tap on row position (as Android's list does on a click).
        /// </summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null)
                return false;
            handler(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        private IListAdapter _adapter;
        private bool _dirty;
        private ActionMode _actionMode;

        public AbsListView(Context context) : base(context)
        {
        }

        public interface IMultiChoiceModeListener
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
            void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked);
        }

        public IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter oldAdapter)
                    oldAdapter.Changed -= MarkDirty;
                _adapter = value;
                if (_adapter is BaseAdapter newAdapter)
                    newAdapter.Changed += MarkDirty;
                RemoveAllViews();
                MarkDirty();
            }
        }

        public ChoiceMode ChoiceMode { get; set; }

        public SparseBooleanArray CheckedItemPositions { get; } = new SparseBooleanArray();

        internal IMultiChoiceModeListener MultiChoiceModeListener { get; private set; }

        public void SetMultiChoiceModeListener(IMultiChoiceModeListener listener)
        {
            MultiChoiceModeListener = listener;
        }

        public bool IsItemChecked(int position)
        {
            return CheckedItemPositions.Get(position);
        }

        /// <summary>
        /// In multiple-choice-modal mode the first check starts the action mode (the device shows
        /// its menu) and every check is told to the listener.
        /// </summary>
        public void SetItemChecked(int position, bool value)
        {
            // In single mode an uncheck is ignored here, while Android clears the row if it was
            // checked.
            if (ChoiceMode == ChoiceMode.None || ChoiceMode == ChoiceMode.Single && !value)
                return;
            if (ChoiceMode == ChoiceMode.Single)
                CheckedItemPositions.Clear();
            if (ChoiceMode == ChoiceMode.MultipleModal && value && _actionMode == null && MultiChoiceModeListener != null)
            {
                var mode = new ActionMode(Context, this);
                if (MultiChoiceModeListener.OnCreateActionMode(mode, mode.Menu))
                {
                    _actionMode = mode;
                    Device.ActionMode = mode;
                }
            }
            CheckedItemPositions.Put(position, value);
            if (_actionMode != null)
                MultiChoiceModeListener.OnItemCheckedStateChanged(_actionMode, position, position, value);
            MarkDirty();
        }

        /// <summary>
        /// Every row is laid out and on the device's screen, so there is nothing to scroll.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        /// <summary>
        /// While the action mode is on, a tap checks or unchecks the row.
        /// </summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (_actionMode != null)
            {
                SetItemChecked(position, !IsItemChecked(position));
                return true;
            }
            return base.PerformItemClick(view, position, id);
        }

        /// <summary>
        /// The device's long press on a row: in multiple-choice-modal mode it checks the row.
        /// </summary>
        public bool PerformItemLongClick(int position)
        {
            if (ChoiceMode != ChoiceMode.MultipleModal)
                return false;
            SetItemChecked(position, true);
            return true;
        }

        internal void OnActionModeFinished(ActionMode mode)
        {
            if (_actionMode != mode)
                return;
            _actionMode = null;
            if (Device.ActionMode == mode)
                Device.ActionMode = null;
            MultiChoiceModeListener.OnDestroyActionMode(mode);
            CheckedItemPositions.Clear();
            MarkDirty();
        }

        private void MarkDirty()
        {
            _dirty = true;
        }

        internal override bool Populate()
        {
            if (!_dirty)
                return false;
            _dirty = false;
            var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            var count = _adapter?.Count ?? 0;
            for (int position = 0; position < count; position++)
            {
                var view = _adapter.GetView(position, position < old.Count ? old[position] : null, this);
                if (view.Parent != null)
                    view.Parent.RemoveView(view);
                AddView(view);
            }
            return true;
        }
    }

    public class ListView : AbsListView
    {
        public const int InvalidPosition = -1;

        public ListView(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// A drop-down choice: it shows its adapter's rows; the device's tap on a row selects it
    /// (ItemSelected is raised when the selection changes, also for SetSelection).
    /// </summary>
    public class Spinner : AbsListView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Nothing is selected until SetSelection or a tap, unlike Android's spinner, which selects
        /// position 0 of a non-empty adapter on layout and reports it to ItemSelected.
        /// </summary>
        public int SelectedItemPosition { get; private set; } = ListView.InvalidPosition;

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, position, position));
        }

        public override bool PerformItemClick(View view, int position, long id)
        {
            SetSelection(position);
            return true;
        }
    }
}
