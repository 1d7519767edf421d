/*
 * Fills a RecyclerView with key/value rows from an ItemExtraInfoValue array.
 * SetExtraInfoValueViews swaps in a new array and asks for a full rebind, and each row's holder
 * writes the entry's Key and Value into two text views.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ItemExtraInfoValuesRecyclerAdapter : RecyclerView.Adapter
    {
        ItemExtraInfoValue[] _items;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ItemExtraInfoValueViewHolder extraInfoValueHolder = holder as ItemExtraInfoValueViewHolder;

            if (extraInfoValueHolder == null)
            {
                // Holders of any other type are left unbound without an error.
                return;
            }

            ItemExtraInfoValue extraInfoValue = _items[position];
            extraInfoValueHolder.BindExtraInfoValueView(extraInfoValue);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ItemExtraInfoValueViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ItemInfoListItemView, parent, false));
        }

        /// <summary>
        /// Reads the array directly, so SetExtraInfoValueViews must have supplied one before the
        /// RecyclerView asks for a count.
        /// </summary>
        public override int ItemCount => _items.Length;

        public void SetExtraInfoValueViews(ItemExtraInfoValue[] extraInfoValues)
        {
            _items = extraInfoValues;
            // The array is replaced as a whole, so every row is rebound rather than only the
            // changed ones.
            NotifyDataSetChanged();
        }
    }

    public class ItemExtraInfoValueViewHolder : RecyclerView.ViewHolder
    {
        readonly TextView _txtKey;
        readonly TextView _txtValue;

        public ItemExtraInfoValueViewHolder(View itemView) : base(itemView)
        {
            _txtKey = itemView.FindViewById<TextView>(Resource.Id.txtKey);
            _txtValue = itemView.FindViewById<TextView>(Resource.Id.txtValue);
        }

        public void BindExtraInfoValueView(ItemExtraInfoValue extraInfoValue)
        {
            // A null entry in the array makes binding throw instead of showing an empty row.
            if (extraInfoValue == null)
            {
                throw new ArgumentNullException("extraInfoValue");
            }

            _txtKey.Text = extraInfoValue.Key;
            _txtValue.Text = extraInfoValue.Value;
        }
    }
}
