using Android.Support.V7.Widget;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Holder of the camera button and of the gallery placeholder rows of the thumbnail list.
    /// EnableClick tells the active placeholder from the one that only pads the list.
    /// </summary>
    public class AddPhotoViewHolder : RecyclerView.ViewHolder
    {
        public AddPhotoViewHolder(View itemView) : base(itemView)
        {
        }

        public bool EnableClick { get; set; }

        public void SetHeight(int heightPx)
        {
            var layoutParams = ItemView.LayoutParameters;
            if (layoutParams == null)
            {
                layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, heightPx);
            }
            layoutParams.Height = heightPx;
            ItemView.LayoutParameters = layoutParams;
        }
    }
}
