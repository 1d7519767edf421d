using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using AlertDialog = Android.App.AlertDialog;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Shows one photo full screen. Where deleting is allowed, the menu offers it; after the user
    /// confirms, the activity finishes with a result whose action is ActionDeletePhoto and whose
    /// extra holds the photo id, and the caller deletes the photo.
    /// </summary>
    [Activity(Label = "Photo", Theme = "@style/ObsApi")]
    public class FullscreenPhotoActivity : AppCompatActivity
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public const string ParameterContextId = "ContextId";
        public const string ParameterPhotoId = "PhotoId";
        public const string ParameterPhotoPath = "PhotoPath";
        public const string ParameterDeleteAllowed = "DeleteAllowed";

        /// <summary>
        /// The result the caller's OnActivityResult reads.
        /// </summary>
        public const string ActionDeletePhoto = "ActionDeletePhoto";
        public const string ExtrasPhotoId = "ExtrasPhotoId";

        /// <summary>
        /// Custom menu item ID; it only has to be different from Android.Resource.Id.Home.
        /// </summary>
        private const int MenuItemDeletePhoto = 123151;

        private string PhotoId
        {
            get { return Intent.GetStringExtra(ParameterPhotoId); }
        }

        private string PhotoPath
        {
            get { return Intent.GetStringExtra(ParameterPhotoPath); }
        }

        private bool DeleteAllowed
        {
            get { return Intent.GetBooleanExtra(ParameterDeleteAllowed, false); }
        }

        public static Intent CreateIntent(Context context, string contextId, string photoId, string photoPath, bool deleteAllowed)
        {
            var intent = new Intent(context, typeof(FullscreenPhotoActivity));
            intent.PutExtra(ParameterContextId, contextId);
            intent.PutExtra(ParameterPhotoId, photoId);
            intent.PutExtra(ParameterPhotoPath, photoPath);
            intent.PutExtra(ParameterDeleteAllowed, deleteAllowed);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.FullScreenImageView);

            var imageView = FindViewById<ImageView>(Resource.Id.imgFullScreenImage);
            ShowPhoto(imageView);
        }

        /// <summary>
        /// The photo is decoded no larger than needed for the screen height, as the thumbnails
        /// are; a missing file leaves the view empty.
        /// </summary>
        private void ShowPhoto(ImageView imageView)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(PhotoPath, options);
            options.InSampleSize = AndroidPictureUtility.CalculateInSampleSize(options, Resources.DisplayMetrics.HeightPixels);
            options.InJustDecodeBounds = false;

            var bitmap = BitmapFactory.DecodeFile(PhotoPath, options);
            if (bitmap == null)
            {
                Log.Warn(m => m("Unable to load photo {0} from {1}", PhotoId, PhotoPath));
                return;
            }

            imageView.SetImageBitmap(bitmap);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (DeleteAllowed)
            {
                menu.Add(0, MenuItemDeletePhoto, 1, "Delete photo");
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemDeletePhoto:
                    ShowConfirmDeleteDialog();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void ShowConfirmDeleteDialog()
        {
            new AlertDialog.Builder(this)
                .SetTitle("Delete photo")
                .SetMessage("Are you sure you want to delete this photo?")
                .SetPositiveButton("Delete", (sender, args) => ReturnDeletePhotoResult())
                .SetNegativeButton("Cancel", (sender, args) => { })
                .Show();
        }

        private void ReturnDeletePhotoResult()
        {
            var data = new Intent(ActionDeletePhoto);
            data.PutExtra(ExtrasPhotoId, PhotoId);
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
