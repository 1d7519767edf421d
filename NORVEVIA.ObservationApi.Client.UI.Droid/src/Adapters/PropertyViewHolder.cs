/*
 * Caches the name, value and photo-indicator views of a property row, found once by id, plus the
 * position the adapter last bound, which the adapter's click handler uses to pick the tapped item.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class PropertyViewHolder : RecyclerView.ViewHolder
    {
        public ImageView PhotoIndicatorImageView { get; set; }
        public TextView PropertyValueTextView { get; set; }
        public TextView PropertyNameTextView { get; set; }
        public int ItemPosition { get; set; }

        public PropertyViewHolder(View itemView) : base(itemView)
        {
            PropertyNameTextView = itemView.FindViewById<TextView>(Resource.Id.propertyNameText);
            PropertyValueTextView = itemView.FindViewById<TextView>(Resource.Id.propertyValueText);
            PhotoIndicatorImageView = itemView.FindViewById<ImageView>(Resource.Id.photoIndicatorView);
        }
    }
}
