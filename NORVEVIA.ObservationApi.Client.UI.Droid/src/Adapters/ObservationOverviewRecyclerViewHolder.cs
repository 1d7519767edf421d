/*
 * Binds one overview row: a row holder owns a fixed list of cell holders created by the adapter,
 * fills them in order from an item's values, then colours the row by selection or parent status.
 * Each cell holder keeps the item id, property id and edit flag of the value it shows, plus the
 * row position, so a tap on a cell can be resolved without looking the item up again. When the
 * item's value count differs from the number of cells, the cells are blanked and the presenter is
 * asked to rebuild the values before binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Graphics.Drawables;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.Graphics;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ObservationOverviewRecyclerViewHolder : RecyclerView.ViewHolder
    {
        private ObservationOverviewItem _item;
        private List<ObservationOverviewPropertyValueViewHolder> ValueViewHolders { get; set; }
        private int _rowPosition;
        public int RowPosition
        {
            get { return _rowPosition; }
        }
        
        public ObservationOverviewRecyclerViewHolder(View itemView, List<ObservationOverviewPropertyValueViewHolder> valueViewHolders) : base(itemView)
        {
            ValueViewHolders = valueViewHolders;
        }

        /// <summary>
        /// Value i of the item goes to cell i, so the value list must not be longer than the cell
        /// list.
        /// </summary>
        public void BindOverviewItem(ObservationOverviewItem item, IObservationOverviewPresenter presenter, IEnumerable<SheetPropertyView> properties, int rowPosition, int selectedIndex)
        {
            _item = item;
            _rowPosition = rowPosition;

            // workaround for bug when observation item values are out of sync for some reason
            if (_item.ObservationOverviewValues.Count != ValueViewHolders.Count)
            {
                // Blanking first means any cell past the rebuilt value list stays empty instead of
                // showing an earlier row's text.
                CleanOldValues();
                item = presenter.GetObservationOverviewItemValues(properties, item);
                BindOverviewItemToTextViews(item);
            }
            else
            {
                BindOverviewItemToTextViews(_item);
            }

            if (rowPosition == selectedIndex)
            {
                ItemView.SetBackgroundColor(ItemView.Context.Resources.GetColor(Resource.Color.itemlist_highlight_background));
            }
            else
            {
                // Uses item, which is the rebuilt item when the counts differed; parent rows get
                // the app background colour and other rows get white.
                Color color = item.IsParentItem ? ItemView.Context.Resources.GetColor(Resource.Color.background_color) : Color.White;
                ItemView.SetBackgroundColor(color);
            }
            
        }

        private void CleanOldValues()
        {
            foreach (var valueViewHolder in ValueViewHolders)
            {
                valueViewHolder.SetObservationOverviewValue(null);
            }
        }


        private void BindOverviewItemToTextViews(ObservationOverviewItem item)
        {
            _item = item;

            if (_item != null)
            {
                for (int i = 0; i < _item.ObservationOverviewValues.Count; i++)
                {
                    var overviewValue = _item.ObservationOverviewValues[i];
                    var viewHolder = ValueViewHolders[i];

                    viewHolder.SetObservationOverviewValue(overviewValue);
                    // Copied into every cell so a tap on a cell reports this row, which is reset
                    // each time the holder is rebound to another position.
                    viewHolder.RowPosition = this.RowPosition;
                }
            }
        }
        
    }

    /// <summary>
    /// Derives from Java.Lang.Object so an instance can be stored in a view's Tag, where the
    /// adapter's click handler reads it back.
    /// </summary>
    public class ObservationOverviewPropertyValueViewHolder : Java.Lang.Object
    {   
        public int RowPosition { get; set; }

        private readonly TextView _propertyValueTextView;
        private readonly ImageView _photoIndicator;
        private string _itemId;
        private string _propertyId;
        private bool _allowEdit;
        private readonly LinearLayout _lastItemPropertyLine;

        public string ItemId { get { return _itemId; } }
        public string PropertyId { get { return _propertyId; } }
        public bool AllowEdit { get { return _allowEdit; } }

        public ObservationOverviewPropertyValueViewHolder(TextView propertyValueTextView, ImageView photoIndicator, LinearLayout lastItemPropertyLine)
        {
            _propertyValueTextView = propertyValueTextView;
            _photoIndicator = photoIndicator;
            _lastItemPropertyLine = lastItemPropertyLine;
        }
        
        /// <summary>
        /// A null value clears the cell: the ids become null and AllowEdit becomes false, which
        /// stops the adapter's click handler from reporting the cell.
        /// </summary>
        public void SetObservationOverviewValue(ObservationOverviewValue value)
        {

            _itemId = value == null ? null : value.ItemId;
            _propertyId = value == null ? null : value.PropertyId;
            _allowEdit = value != null && value.AllowEdit;

            SetValueTextAndIndicator(value);
        }

        private void SetValueTextAndIndicator(ObservationOverviewValue value)
        {
            _propertyValueTextView.Text = value == null ? "" : value.PropertyValueDisplayValue;
            // Invisible keeps the icon's space; the last-property line uses Gone so it takes no
            // space when hidden.
            _photoIndicator.Visibility = value != null && value.HasPhoto ? ViewStates.Visible : ViewStates.Invisible;
            _lastItemPropertyLine.Visibility = value != null && value.IsLastItemProperty ? ViewStates.Visible : ViewStates.Gone;
        }
        public void SetTextColor(Color color)
        {
            _propertyValueTextView.SetTextColor(color);
        }
    }
}
