/*
 * Shows observation overview items as rows of fixed-width cells, one cell per property, and
 * reports taps on editable cells to a listener. OnCreateViewHolder builds the cells in code for
 * the given property count and hands their holders to a row holder. OnBindViewHolder passes the
 * item, presenter, property list, position and selected index to that row holder. Each cell
 * container carries its cell holder in Tag and uses this adapter as its click listener, so OnClick
 * can read the item id, property id and row position straight from the tapped view.
 * ClearItemAtIndex and ClearAllItems change the item list in place before notifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Text;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.OS;
using Java.Lang;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{   
    public class ObservationOverviewRecylcerAdapter : RecyclerView.Adapter, View.IOnClickListener
    {

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until SetValueViewClickedListener is called; until then, cell taps do nothing.
        /// </summary>
        private IOnValueViewClickedListener _valueViewClickedListener;

        public int SelectedItemIndex { get; set; }

        /// <summary>
        /// Number of cells built per row; a row holder created here keeps this count for its
        /// lifetime.
        /// </summary>
        private readonly int _propertyCount;
        /// <summary>
        /// Width in pixels given to every cell container.
        /// </summary>
        private readonly int _columnWidth;

        private List<ObservationOverviewItem> _overviewItems;
        private readonly IEnumerable<SheetPropertyView> _properties;
        private readonly IObservationOverviewPresenter _presenter;

        public ObservationOverviewRecylcerAdapter(List<ObservationOverviewItem> overviewItems, int propertyCount, int columnWidth,
            IEnumerable<SheetPropertyView> properties, IObservationOverviewPresenter presenter)
        {
            _propertyCount = propertyCount;
            _presenter = presenter;
            _properties = properties;
            _overviewItems = overviewItems;
            _columnWidth = columnWidth;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var observationOverviewHolder = holder as ObservationOverviewRecyclerViewHolder;

            if (!(holder is ObservationOverviewRecyclerViewHolder))
            {
                throw new ApplicationException($"viewholder is not of type '{typeof(ObservationOverviewRecyclerViewHolder).FullName}'");
            }

            var item = _overviewItems[position];
            observationOverviewHolder.BindOverviewItem(item, _presenter, _properties, position, this.SelectedItemIndex);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflate the row layout
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ObservationOverviewItemsValueView, parent, false);
            
            // The container in the row layout which hosts a list of value textview and the seperating lines
            var contentLayout = view.FindViewById<LinearLayout>(Resource.Id.llItemValuesContent);

            // Each row can have '_propertyCount' values so create and add each value to the row. 
            var valueViewHolders = new List<ObservationOverviewPropertyValueViewHolder>();
            // A RecyclerView row is reused across positions, so cells are built once per holder
            // and only refilled on bind.
            for (var i = 0; i < _propertyCount; i++)
            {
                var viewHolder = CreateValueViewAndViewHolder(contentLayout);

                valueViewHolders.Add(viewHolder);
            }

            // Create rowholder and bind textviews to row holder
            return new ObservationOverviewRecyclerViewHolder(view, valueViewHolders);
        }

        private ObservationOverviewPropertyValueViewHolder CreateValueViewAndViewHolder(ViewGroup parent)
        {
            var context = parent.Context;

            // the container that will hold the each item value layout and line seperator below each item value
            var containerLayout = new RelativeLayout(context);
            // LinearLayout params because the container is added to the row's LinearLayout; every
            // cell gets the same fixed width and the full row height.
            var linearLayoutParams = new LinearLayout.LayoutParams(_columnWidth, ViewGroup.LayoutParams.MatchParent) {};
            containerLayout.LayoutParameters = linearLayoutParams;
            containerLayout.SetBackgroundResource(Resource.Drawable.button_selector);
            parent.AddView(containerLayout);

            // Setup the item value text view
            var valueTextView = new TextView(context);
            // The 30dp right margin leaves room for the photo icon: the icon is 10dp wide with an
            // 11dp right margin, so its left edge sits 21dp from the cell's right side and 9dp
            // stay free between it and the text.
            var valueTextviewLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
            {
                LeftMargin = (int)DpConverter.DpToPixels(16),
                RightMargin = (int)DpConverter.DpToPixels(30)
            };
            // Long values show at most two lines and end with an ellipsis instead of growing the
            // row.
            valueTextView.SetMaxLines(2);
            valueTextView.Ellipsize = TextUtils.TruncateAt.End;
            valueTextView.Gravity = GravityFlags.CenterVertical;
            valueTextView.SetTextColor(Color.Black);
            valueTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 17);

            valueTextView.LayoutParameters = valueTextviewLayoutParams;
            containerLayout.AddView(valueTextView);

            // Setup the photo indicator image view
            var photoIconSize = (int)DpConverter.DpToPixels(10);
            var photoIndicator = new ImageView(context);
            var photoIndicatorLayoutParams = new RelativeLayout.LayoutParams(photoIconSize, photoIconSize)
            {
                LeftMargin = photoIconSize,
                RightMargin = (int)DpConverter.DpToPixels(11)
            };
            photoIndicatorLayoutParams.AddRule(LayoutRules.CenterVertical);
            photoIndicatorLayoutParams.AddRule(LayoutRules.AlignParentRight);
            photoIndicator.SetImageResource(Resource.Drawable.obsapi_photo_indicator);
            photoIndicator.LayoutParameters = photoIndicatorLayoutParams;
            containerLayout.AddView(photoIndicator);

            // Setup Seperator lines
            var seperatorLineId = ViewIdGenerator.GenerateViewId();

            // ------|1dp line seperator right
            var rightSeperatorLine = new LinearLayout(context) { Orientation = Orientation.Vertical};
            rightSeperatorLine.Id = seperatorLineId;
            var rightSeperatorLayoutParams = new RelativeLayout.LayoutParams((int)DpConverter.DpToPixels(1), ViewGroup.LayoutParams.MatchParent);
            rightSeperatorLayoutParams.AddRule(LayoutRules.AlignParentRight);

            rightSeperatorLine.SetBackgroundResource(Resource.Color.background_color_darker);
            rightSeperatorLine.LayoutParameters = rightSeperatorLayoutParams;
            containerLayout.AddView(rightSeperatorLine);
            // ------

            // A line under the last item property. Only used on the last row
            // ___|____|__
            var lastItemPropertyLinearLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            // 3dp wide and full height, placed just left of the 1dp separator; it starts Gone, and
            // the cell holder shows it only for a value marked as the last item property.
            var lastItemPropertylayoutParams = new RelativeLayout.LayoutParams((int)DpConverter.DpToPixels(3), ViewGroup.LayoutParams.MatchParent);
            lastItemPropertylayoutParams.AddRule(LayoutRules.LeftOf, seperatorLineId);

            lastItemPropertyLinearLayout.SetBackgroundResource(Resource.Color.background_color_darker);
            lastItemPropertyLinearLayout.LayoutParameters = lastItemPropertylayoutParams;
            lastItemPropertyLinearLayout.Visibility = ViewStates.Gone;
            containerLayout.AddView(lastItemPropertyLinearLayout);
            // ___|____|__

            containerLayout.SetOnClickListener(this);

            var valueViewHolder = new ObservationOverviewPropertyValueViewHolder(valueTextView, photoIndicator, lastItemPropertyLinearLayout);
            containerLayout.Tag = valueViewHolder;

            // Dispose here releases the managed wrappers while the Java views stay attached to the
            // row; the text view, icon and last-property line are kept by the cell holder and are
            // not disposed.
            containerLayout.Dispose();
            linearLayoutParams.Dispose();
            valueTextviewLayoutParams.Dispose();
            photoIndicatorLayoutParams.Dispose();
            rightSeperatorLine.Dispose();
            lastItemPropertylayoutParams.Dispose();

            return valueViewHolder;
        }

        /// <summary>
        /// A null list logs an error and reports no rows instead of throwing.
        /// </summary>
        public override int ItemCount {
            get
            {
                if (_overviewItems == null)
                {
                    Log.Error(m => m("get_ItemCount - _overviewItems is null"));
                    return 0;
                }

                return _overviewItems.Count;
            }
        }

        public void OnClick(View view)
        {
            if (view.Tag is ObservationOverviewPropertyValueViewHolder valueViewHolder)
            {
                // Blank cells have null ids and AllowEdit false, so they never reach the listener;
                // RowPosition is the row the cell was last bound to.
                if (valueViewHolder.AllowEdit && valueViewHolder.PropertyId != null && valueViewHolder.ItemId != null && _valueViewClickedListener != null)
                {
                    _valueViewClickedListener.OnValueViewClicked(valueViewHolder.PropertyId, valueViewHolder.ItemId, valueViewHolder.RowPosition);
                }
            }
        }

        /// <summary>
        /// Emptying the values makes the rebind see a count of 0 against _propertyCount cells (for
        /// example 0 against 5), so the row holder blanks the cells and asks the presenter for
        /// fresh values. Indexes outside the list are ignored.
        /// </summary>
        public void ClearItemAtIndex(int index)
        {
            if (index >= 0 && index < _overviewItems.Count)
            {
                _overviewItems[index].ObservationOverviewValues.Clear();
                NotifyItemChanged(index);
            }
        }

        /// <summary>
        /// The list is kept by reference; pass false when the caller sends its own finer-grained
        /// notifications.
        /// </summary>
        public void SetOverviewItems(List<ObservationOverviewItem> overviewItems, bool notifyDataSetChanged = true)
        {
            _overviewItems = overviewItems;
            if (notifyDataSetChanged)
            {
                NotifyDataSetChanged();
            }
        }

        public void SetValueViewClickedListener(IOnValueViewClickedListener listener)
        {
            _valueViewClickedListener = listener;
        }

        /// <summary>
        /// Clears the list in place, so the list object the caller handed over is emptied as well.
        /// </summary>
        public void ClearAllItems()
        {
            _overviewItems.Clear();
            NotifyDataSetChanged();
        }
        
    }
}
