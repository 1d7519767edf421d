/*
 * Binds a list of sheet items to rows that show a display value, an optional description, a
 * selection highlight and a left indent that is larger for subitems, and reports row taps through
 * an event. OnCreateViewHolder inflates a row, stores its holder in the view's Tag and registers
 * the adapter as the row's click listener. OnClick reads the Tag back to find the item at the
 * holder's position. Text comes from the presenter when one is given, otherwise from the item
 * itself. OnBindViewHolder reads the item list and SelectedItemIndex on every bind, so callers
 * replace the list through SetSheetItems and must trigger a notify after changing the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ListViewSheetItemRecyclerViewAdapter : Android.Support.V7.Widget.RecyclerView.Adapter, View.IOnClickListener
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// value is null when the clicked holder's position lies outside the current list, but
        /// position is still passed as it is.
        /// </summary>
        public delegate void ListViewSheetItemClickedDelegate(ListViewSheetItem value, int position);
        public event ListViewSheetItemClickedDelegate ListViewSheetItemClicked;

        private readonly IObservationPresenterBase _presenter;
        private readonly int marginLeftSubItem;
        private readonly int marginLeftItem;
        private List<ListViewSheetItem> _sheetItems;
        private Android.Content.Context _context;

        /// <summary>
        /// Compared with the position on each bind, so setting it redraws nothing until the
        /// affected rows are rebound, for example through NotifyDataSetChanged.
        /// </summary>
        public int SelectedItemIndex { get; set; }

        public ListViewSheetItemRecyclerViewAdapter(List<ListViewSheetItem> sheetItems, IObservationPresenterBase presenter, Android.Content.Context context)
        {
            _sheetItems = sheetItems;
            _presenter = presenter;
            _context = context;

            // Computed once here: items start 16dp from the left and subitems 46dp, so a subitem
            // sits 30dp further in.
            marginLeftItem = (int)DpConverter.DpToPixels(16);
            marginLeftSubItem = (int)DpConverter.DpToPixels(46);
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ListViewSheetItemViewHolder;

            if (viewHolder == null)
            {
                throw new ApplicationException("list view sheet item holder not set");
            }

            var item = _sheetItems[position];

            // With no presenter the row falls back to the item's own display value and
            // description.
            viewHolder.DisplayValueTextView.Text = _presenter != null ? _presenter.GetDisplayValue(item) : item.Item.DisplayValue;

            var desc = _presenter != null ? _presenter.GetDescription(item) : item.Item.Description;

            // Gone rather than Invisible, so a row without a description takes no space; both
            // branches set visibility because a recycled holder may still show the previous row's
            // state.
            if (string.IsNullOrEmpty(desc))
            {
                viewHolder.DescriptionTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                viewHolder.DescriptionTextView.Visibility = ViewStates.Visible;
                viewHolder.DescriptionTextView.Text = desc;
            }

            // Every branch sets both the background and the indicator, so a recycled view never
            // keeps a highlight from an earlier position.
            if (position == this.SelectedItemIndex)
            {
                viewHolder.ItemView.SetBackgroundColor(_context.Resources.GetColor(Resource.Color.itemlist_highlight_background));
                viewHolder.SelectedItemIndicator.Visibility = ViewStates.Visible;
            } 
            else
            {
                // Invisible keeps the indicator's space, so unselected rows line up with the
                // selected one.
                viewHolder.SelectedItemIndicator.Visibility = ViewStates.Invisible;
                if (item.SheetItem.IsSubitem)
                {
                    viewHolder.ItemView.SetBackgroundResource(Resource.Drawable.item_background_selector_subitem);
                }
                else
                {
                    viewHolder.ItemView.SetBackgroundResource(Resource.Drawable.item_background_selector);
                }
            }

            // The cast requires the content layout to sit inside a RelativeLayout; any other
            // parent makes the bind throw.
            var layouParams = viewHolder.ContentLinearLayout.LayoutParameters as RelativeLayout.LayoutParams;
            if (layouParams == null)
            {
                throw new ApplicationException("content linear layout is not of the correct type");
            }
            layouParams.LeftMargin = item.SheetItem.IsSubitem ? marginLeftSubItem : marginLeftItem;
            // Reassigning the params makes Android lay the view out again with the new margin.
            viewHolder.ContentLinearLayout.LayoutParameters = layouParams;
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ObservationOverviewItemView, parent, false);

            var viewHolder = new ListViewSheetItemViewHolder(view);

            // One adapter instance is the click listener for every row, and the Tag lets OnClick
            // map a view back to its holder.
            view.SetOnClickListener(this);
            view.Tag = viewHolder;

            return viewHolder;
        }

        public override int ItemCount => _sheetItems.Count;

        public void OnClick(View v)
        {
            var viewHolder = v.Tag as ListViewSheetItemViewHolder;

            if (viewHolder != null)
            {
                ListViewSheetItem item = null;
                // A holder can report a position outside the list, so the item is left null rather
                // than indexing past the end.
                if (viewHolder.Position >= 0 && viewHolder.Position < _sheetItems.Count)
                {
                    item = _sheetItems[viewHolder.Position];
                }
                OnListViewSheetItemClicked(item, viewHolder.Position);
            }
        }

        public void SetSheetItems(List<ListViewSheetItem> sheetItems, bool forceUpdate = true)
        {
            // The list is kept by reference; pass forceUpdate false when the caller sends its own
            // finer-grained notifications.
            _sheetItems = sheetItems;
            if (forceUpdate)
            {
                this.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Finds the row by matching Item.ItemId, not object identity, and returns the first
        /// match's index. It returns -1 for a null item, a null list or no match, and the time
        /// taken is logged at debug level.
        /// </summary>
        public int GetPositionForListViewSheetItem(ListViewSheetItem item)
        {
            using (LogUtils.TimedDebugLog(Log, ms => $"GetPositionForListViewSheetItem - finished in {ms} ms"))
            {
                if (item == null)
                {
                    return -1;
                }

                if (_sheetItems == null)
                {
                    Log.Error(m => m("GetPositionForListViewSheetItem - _sheetItems is null"));
                    return -1;
                }

                var listitem = _sheetItems.FirstOrDefault(i => i.Item.ItemId == item.Item.ItemId);

                if (listitem == null)
                {
                    return -1; // Item not found
                }

                return _sheetItems.IndexOf(listitem);
            }
        }

        protected virtual void OnListViewSheetItemClicked(ListViewSheetItem value, int position)
        {
            // Copied to a local so the null check and the call see the same delegate even if a
            // subscriber detaches in between.
            var handler = ListViewSheetItemClicked;
            handler?.Invoke(value, position);
        }
    }

}
