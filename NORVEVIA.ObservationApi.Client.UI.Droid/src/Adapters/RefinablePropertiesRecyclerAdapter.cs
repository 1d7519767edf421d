/*
 * A RecyclerView adapter that lists sheet properties, each row showing a name and a show/hide
 * switch for one PropertiesViewMode. Every row uses the same layout and a
 * SelectablePropertyViewHolder, bound to the property at its position. SetProperties replaces the
 * array, and the bulk select and deselect methods write IsVisibleFor[_mode] on every property. All
 * three then redraw the rows so the switches show the current values.
 */
using Android.Support.V7.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class RefinablePropertiesRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The mode is the key into each property's IsVisibleFor, so one property can be shown in
        /// one mode and hidden in another.
        /// </summary>
        private readonly PropertiesViewMode _mode;

        public RefinablePropertiesRecyclerAdapter(SheetPropertyView[] refinableProperties, PropertiesViewMode mode)
        {
            _refinableProperties = refinableProperties;
            _mode = mode;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // OnCreateViewHolder only creates this holder type, so this check holds for every row.
            if (holder is SelectablePropertyViewHolder selectablePropertyHolder)
                selectablePropertyHolder.BindSelectableProperty(_refinableProperties[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            var view = Android.Views.LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.RefineSelectablePropertyListItemView, parent, false);

            return new SelectablePropertyViewHolder(view, _mode);
        }


        /// <summary>
        /// ItemCount reads this array's length, so it must not be null.
        /// </summary>
        private SheetPropertyView[] _refinableProperties;

        public override int ItemCount => _refinableProperties.Length;

        /// <summary>
        /// Replaces the whole array and redraws every row, since no per-item change is reported.
        /// </summary>
        public void SetProperties(SheetPropertyView[] refinableItemProperties)
        {
            _refinableProperties = refinableItemProperties;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The flags are written directly on the property objects the adapter was given, so any
        /// code sharing those objects sees the change.
        /// </summary>
        public void DeselectAllProperties()
        {
            foreach (var prop in _refinableProperties)
                prop.IsVisibleFor[_mode] = false;

            NotifyDataSetChanged();
        }

        public void SelectAllProperties()
        {
            foreach (var prop in _refinableProperties)
                prop.IsVisibleFor[_mode] = true;

            NotifyDataSetChanged();
        }
    }
}
