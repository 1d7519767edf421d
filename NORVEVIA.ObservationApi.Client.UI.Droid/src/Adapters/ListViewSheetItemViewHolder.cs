/*
 * Looks up the four views of a sheet item row once, when the holder is created, so the adapter can
 * fill them on each bind without searching the layout again. ContentLinearLayout must also carry
 * RelativeLayout params for the adapter's margin code to work.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ListViewSheetItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView DisplayValueTextView
        {
            get;
            set;
        }

        public TextView DescriptionTextView
        {
            get;
            set;
        }

        public LinearLayout SelectedItemIndicator
        {
            get;
            set;
        }

        public LinearLayout ContentLinearLayout
        {
            get;
            set;
        }

        public ListViewSheetItemViewHolder(View itemView) : base(itemView)
        {
            DisplayValueTextView = itemView.FindViewById<TextView>(Resource.Id.observationItemsListItemDisplayValue);
            DescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.observationItemsListItemDescription);
            SelectedItemIndicator = itemView.FindViewById<LinearLayout>(Resource.Id.llSelectedItemIndicator);
            ContentLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.llContent);
        }
    }

}
