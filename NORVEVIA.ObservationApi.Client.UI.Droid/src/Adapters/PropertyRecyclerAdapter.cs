/*
 * Binds a list of property items to rows that show the property name, its value and a photo
 * indicator, and raises an event when a row is tapped. Each holder records the position it was
 * last bound to, and OnClick uses that stored position to pick the item from the current list.
 * Values are shown with a decimal comma when the current culture uses one. The list may be null
 * until items are set, in which case the adapter shows no rows and ignores taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Runtime;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System.Globalization;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class PropertyRecyclerAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        public delegate void ListViewPropertyItemClicked(ListViewPropertyItem propertyItem, int position);
        public event ListViewPropertyItemClicked OnListViewPropertyItemClicked;
        
        private List<ListViewPropertyItem> _listViewPropertyItems;
        private readonly IObservationPresenter _presenter;
        

        /// <summary>
        /// The presenter is required and checked here; the items are copied with ToList, so later
        /// changes to the source sequence don't reach the adapter.
        /// </summary>
        public PropertyRecyclerAdapter(IObservationPresenter presenter, IEnumerable<ListViewPropertyItem> items = null)
        {
            
            if (presenter == null)
            {
                throw new ArgumentNullException(nameof(presenter));
            }

            if (items != null)
            {
                _listViewPropertyItems = items.ToList();
            }
            _presenter = presenter;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var propertyVh = holder as PropertyViewHolder;

            if (propertyVh == null)
            {
                throw new ApplicationException("view holder is not a PropertyViewHolder");
            }

            if (_listViewPropertyItems == null)
            {
                return;
            }

            var item = _listViewPropertyItems[position];

            // Stored so OnClick can find the item without asking the RecyclerView for the
            // position.
            propertyVh.ItemPosition = position;
            propertyVh.PropertyNameTextView.Text = _presenter.GetPropertyName(item.Property);
            propertyVh.PropertyValueTextView.Text = item.PropertyValueString;

            // Swaps each '.' for ',' when the current culture's decimal separator is a comma, so
            // "3.5" shows as "3,5"; every '.' in the string is replaced, not only a decimal point.
            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                propertyVh.PropertyValueTextView.Text = propertyVh.PropertyValueTextView.Text.Replace('.', ',');
            }

            // Items with a photo get the coloured icon and others the grey one, so the indicator
            // is always set and a recycled row never keeps the previous icon.
            propertyVh.PhotoIndicatorImageView.SetImageResource(item.HasPhoto ? Resource.Drawable.obsapi_photo_indicator : Resource.Drawable.obsapi_photo_indicator_grey);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.OberservationPropertiesListItemView, parent, false);
            var vh = new PropertyViewHolder(view);

            view.SetOnClickListener(this);
            view.Tag = vh;

            return vh;
        }

        public override int ItemCount
        {
            get
            {
                if (_listViewPropertyItems == null)
                {
                    return 0;
                }

                return _listViewPropertyItems.Count;
            }
        }

        public void OnClick(View v)
        {
            if (_listViewPropertyItems == null)
            {
                return;
            }

            var vh = v.Tag as PropertyViewHolder;

            if (vh != null)
            {
                OnListViewPropertyItemClicked?.Invoke(_listViewPropertyItems[vh.ItemPosition], vh.ItemPosition);
            }
        }
        
        /// <summary>
        /// Copies the sequence and redraws every row.
        /// </summary>
        public void SetListViewPropertyItems(IEnumerable<ListViewPropertyItem> items)
        {
            _listViewPropertyItems = items.ToList();
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// Matches by Property.PropertyId, copies the new photo flag and value string into the
        /// existing item in place, and redraws only that row. An id that is not in the list throws,
        /// while a null list returns quietly.
        /// </summary>
        public void UpdateListViewPropertyItem(ListViewPropertyItem item)
        {
            if (_listViewPropertyItems == null)
            {
                return;
            }

            var currentItem = _listViewPropertyItems.FirstOrDefault(i => i.Property.PropertyId == item.Property.PropertyId);

            if (currentItem == null)
            {
                throw new ApplicationException("PropertyRecyclerAdapter - UpdateListViewPropertyItem: Unable to update property - item is not in list");
            }

            currentItem.HasPhoto = item.HasPhoto;
            currentItem.PropertyValueString = item.PropertyValueString;

            if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                // Applies the same comma conversion as OnBindViewHolder, here to the stored
                // string.
                currentItem.PropertyValueString = currentItem.PropertyValueString.Replace('.', ',');
            }

            var position = _listViewPropertyItems.IndexOf(currentItem);

            this.NotifyItemChanged(position);
        }
    }
}
