/*
 * Holds the title text view of a photo list row, found once by id, and sets its text when the
 * binding adapter calls SetTitle.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class PhotoTitleViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _txtTitle;

        public PhotoTitleViewHolder(View itemView) : base(itemView)
        {
            _txtTitle = itemView.FindViewById<TextView>(Resource.Id.dateText);
        }

        public void SetTitle(string title)
        {
            _txtTitle.Text = title;
        }
    }
}
