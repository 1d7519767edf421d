/*
 * Shows each defaultable property's name next to the display text of its default and reports taps
 * on rows. The adapter holds a property array and a dictionary of display texts keyed by property
 * id. Binding looks up the row's text, and a missing key shows an empty field. Each holder sends
 * its current adapter position to OnRowClicked, which maps it back to a property and raises
 * PropertyClicked.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Lists the properties that can take a default value, each with the display text of its
    /// current default (empty when it has none). A tap on a row is reported with the row's
    /// property.
    /// </summary>
    public class DefaultPropertyValuesRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Empty rather than null, so ItemCount is 0 and nothing fails before the first
        /// SetPropertiesAndValues.
        /// </summary>
        private SheetPropertyView[] _properties = new SheetPropertyView[0];
        private IDictionary<string, string> _propertyDisplayValues = new Dictionary<string, string>();

        public event Action<SheetPropertyView> PropertyClicked;

        public override int ItemCount => _properties.Length;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DefaultPropertyValueRecyclerViewItem, parent, false);
            return new DefaultPropertyValueViewHolder(view, OnRowClicked);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var defaultPropertyValueHolder = holder as DefaultPropertyValueViewHolder;
            if (defaultPropertyValueHolder == null)
            {
                return;
            }

            var property = _properties[position];
            string displayValue;
            // A missing id leaves displayValue null, which Bind shows as an empty string.
            _propertyDisplayValues.TryGetValue(property.PropertyId, out displayValue);
            defaultPropertyValueHolder.Bind(property.Name, displayValue);
        }

        /// <summary>
        /// Replaces the rows; display values are keyed by property id.
        /// </summary>
        public void SetPropertiesAndValues(SheetPropertyView[] properties, IDictionary<string, string> propertyDisplayValues)
        {
            // Both are kept as given, not copied; NotifyDataSetChanged then rebinds every row.
            _properties = properties;
            _propertyDisplayValues = propertyDisplayValues;
            NotifyDataSetChanged();
        }

        private void OnRowClicked(int position)
        {
            // A row that is no longer bound reports NoPosition.
            if (position < 0 || position >= _properties.Length)
            {
                return;
            }

            PropertyClicked?.Invoke(_properties[position]);
        }
    }

    public class DefaultPropertyValueViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _txtPropertyName;
        private readonly TextView _txtValueDisplayName;

        public DefaultPropertyValueViewHolder(View itemView, Action<int> rowClicked) : base(itemView)
        {
            _txtPropertyName = itemView.FindViewById<TextView>(Resource.Id.txtPropertyName);
            _txtValueDisplayName = itemView.FindViewById<TextView>(Resource.Id.txtValueDisplayName);

            // The position is read when the click happens rather than when the holder is built, so
            // a recycled holder reports the row it shows now.
            itemView.Click += (sender, args) => rowClicked(AdapterPosition);
        }

        public void Bind(string propertyName, string displayValue)
        {
            _txtPropertyName.Text = propertyName;
            _txtValueDisplayName.Text = displayValue ?? string.Empty;
        }
    }
}
