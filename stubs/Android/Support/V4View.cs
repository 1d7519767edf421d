// Stand-in for the Android host: the view pager and its adapter. The pager holds the pages within
// OffscreenPageLimit of the current one; the device swipes with SwipeTo, which raises
// PageScrolled and PageSelected as a swipe does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal event Action Changed;

        public abstract int Count { get; }

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new NotSupportedException("Required method InstantiateItem was not overridden");
        }

        /// <summary>
        /// Does nothing when not overridden, unlike Android's PagerAdapter, which throws
        /// UnsupportedOperationException.
        /// </summary>
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        /// <summary>
        /// Android's isViewFromObject is abstract. This stub compares by reference instead, so an
        /// adapter whose items are their page views works without overriding it.
        /// </summary>
        public virtual bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == @object;
        }

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }

        public virtual float GetPageWidth(int position)
        {
            return 1f;
        }

        public void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }
    }

    public class ViewPager : ViewGroup
    {
        private readonly SortedDictionary<int, Java.Lang.Object> _items = new SortedDictionary<int, Java.Lang.Object>();
        private PagerAdapter _adapter;
        private int _currentItem;
        private bool _dirty;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(null)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.Changed -= OnDataSetChanged;
                    foreach (var item in _items.ToList())
                        _adapter.DestroyItem(this, item.Key, item.Value);
                    _items.Clear();
                }
                _adapter = value;
                _currentItem = 0;
                if (_adapter != null)
                {
                    _adapter.Changed += OnDataSetChanged;
                    Fill();
                }
            }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set => SetCurrentItem(value, false);
        }

        /// <summary>
        /// Values below 1 are kept here, unlike Android, which uses 1 instead. A limit of 0 here
        /// keeps only the current page.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        /// <summary>
        /// smoothScroll is ignored. The page is selected at once and no PageScrolled is raised.
        /// </summary>
        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            SelectPage(item);
        }

        /// <summary>
        /// A swipe selects its page here, as Android's does, not through SetCurrentItem.
        /// </summary>
        private void SelectPage(int item)
        {
            if (_adapter == null || _adapter.Count == 0)
                return;
            item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
            var changed = item != _currentItem;
            _currentItem = item;
            Fill();
            if (changed)
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        /// <summary>
        /// The device's swipe to a page: the scroll goes by, then the page is selected.
        /// </summary>
        public void SwipeTo(int page)
        {
            if (_adapter == null || page == _currentItem || page < 0 || page >= _adapter.Count)
                return;
            var from = page > _currentItem ? _currentItem : page;
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(from, 0.5f, Width / 2));
            SelectPage(page);
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(page, 0f, 0));
        }

        internal override bool IsChildShown(View child)
        {
            if (_adapter == null)
                return false;
            var width = 0f;
            foreach (var item in _items.Where(i => i.Key >= _currentItem))
            {
                if (width >= 1f)
                    break;
                if (_adapter.IsViewFromObject(child, item.Value))
                    return true;
                width += _adapter.GetPageWidth(item.Key);
            }
            return false;
        }

        internal override int ChildWidth(View child)
        {
            var item = _items.FirstOrDefault(i => _adapter.IsViewFromObject(child, i.Value));
            return item.Value == null ? Width : (int)(Width * _adapter.GetPageWidth(item.Key));
        }

        internal override bool Populate()
        {
            if (!_dirty)
                return false;
            Fill();
            return true;
        }

        /// <summary>
        /// Unlike Android, the current item does not follow its page to a new position. It is only
        /// clamped to the new count, which gives 0 when the adapter is empty.
        /// </summary>
        private void OnDataSetChanged()
        {
            foreach (var item in _items.ToList())
            {
                var position = _adapter.GetItemPosition(item.Value);
                if (position == PagerAdapter.PositionUnchanged)
                    continue;
                _items.Remove(item.Key);
                if (position == PagerAdapter.PositionNone)
                    _adapter.DestroyItem(this, item.Key, item.Value);
                else
                    _items[position] = item.Value;
            }
            _currentItem = Math.Max(0, Math.Min(_currentItem, _adapter.Count - 1));
            _dirty = true;
        }

        private void Fill()
        {
            _dirty = false;
            if (_adapter == null)
                return;
            var first = Math.Max(0, _currentItem - OffscreenPageLimit);
            var last = Math.Min(_adapter.Count - 1, _currentItem + OffscreenPageLimit);
            foreach (var item in _items.Where(i => i.Key < first || i.Key > last).ToList())
            {
                _items.Remove(item.Key);
                _adapter.DestroyItem(this, item.Key, item.Value);
            }
            for (int position = first; position <= last; position++)
            {
                if (!_items.ContainsKey(position))
                    _items[position] = _adapter.InstantiateItem(this, position);
            }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }
    }

    public static class MenuItemCompat
    {
        public const int ShowAsActionCollapseActionView = 8;

        public static View GetActionView(IMenuItem item)
        {
            return item.ActionView;
        }

        public static void SetShowAsAction(IMenuItem item, int actionEnum)
        {
            item.SetShowAsAction((ShowAsAction)actionEnum);
        }
    }
}
