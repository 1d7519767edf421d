using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;
using Fragment = Android.Support.V4.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Tips
{
    /// <summary>
    /// One page of the tips pager: the tip's title, its text and its image. The tip travels in
    /// the arguments, so a recreated page shows the same tip.
    /// </summary>
    public class TipFragment : Fragment
    {
        private const string ArgsTitle = "ArgsTitle";
        private const string ArgsFullText = "ArgsFullText";
        private const string ArgsImageResourceName = "ArgsImageResourceName";

        private string Title { get { return Arguments.GetString(ArgsTitle); } }
        private string FullText { get { return Arguments.GetString(ArgsFullText); } }
        private string ImageResourceName { get { return Arguments.GetString(ArgsImageResourceName); } }

        public static Fragment NewInstance(Tip tip)
        {
            var args = new Bundle();
            args.PutString(ArgsTitle, tip.Title);
            args.PutString(ArgsFullText, tip.FullText);
            args.PutString(ArgsImageResourceName, tip.ImageResourceName);
            return new TipFragment() { Arguments = args };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.TipView, container, false);

            view.FindViewById<TextView>(Resource.Id.txtTitle).Text = Title;
            view.FindViewById<TextView>(Resource.Id.txtFullText).Text = FullText;

            // The image is a drawable named in the tips file; a name the app does not ship
            // leaves the image empty.
            var imageResourceId = string.IsNullOrEmpty(ImageResourceName)
                ? 0
                : Resources.GetIdentifier(ImageResourceName, "drawable", Activity.PackageName);
            if (imageResourceId != 0)
            {
                view.FindViewById<ImageView>(Resource.Id.imgTipImage).SetImageResource(imageResourceId);
            }

            return view;
        }
    }
}
