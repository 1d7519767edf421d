/*
 * Shows a property's photos, grouped per day, in a vertical thumbnail list, with camera and
 * gallery buttons passed to the adapter. The presenter and picture utility come from the host
 * activity through IHasObservationPresenter and IHasPictureUtility, looked up from Context on
 * every access. Thumbnail taps, long presses and the camera and gallery buttons are forwarded to
 * the presenter or the picture utility. They answer through the IPropertyPhotoView methods, which
 * show menus, dialogs and toasts, mark a downloading photo or reload the photos. Several of these
 * methods post their work through the activity's RunOnUiThread, so they can be called off the UI
 * thread.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Java.IO;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class PropertyPhotoView : LinearLayout, IPropertyPhotoView
    {
        private readonly RecyclerViewNoAnimations _rvThumbnails;
        private readonly LinearLayoutManager _lmThumbnails;
        private readonly ThumbnailAdapter _thumbsApdater;
        private readonly TextView _txtReadOnlyNoPhotos;

        /// <summary>
        /// Resolved from Context on each access; throws ApplicationException when the host does not
        /// implement IHasObservationPresenter.
        /// </summary>
        protected IObservationPresenterBase ObservationPresenter
        {
            get
            {
                var hasObservationPresenter = Context as IHasObservationPresenter;
                if (hasObservationPresenter != null)
                    return hasObservationPresenter.ObservationPresenterBase;
                throw new System.ApplicationException("PropertyPhotoFragment should be used inside an activity that implements IHasObservationPresenter");
            }
        }

        /// <summary>
        /// Resolved from Context on each access; throws ApplicationException when the host does not
        /// implement IHasPictureUtility.
        /// </summary>
        public IPictureUtility PictureUtility
        {
            get
            {
                var hasPictureUtility = Context as IHasPictureUtility;
                if (hasPictureUtility != null)
                    return hasPictureUtility.PictureUtility;
                throw new System.ApplicationException("PropertyPhotoFragment should be used inside an activity that implements IHasPictureUtility");
            }
        }

        private string ContextId { get; set; }
        public string UserId { get; private set; }
        public string SheetId { get; private set; }
        public string PropertyId { get; private set; }
        public string ObservationRoundId { get; private set; }
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// The constructor passes a FragmentActivity to the base class as the Context, so this cast
        /// matches for views built through it.
        /// </summary>
        private Android.Support.V4.App.FragmentActivity Activity
        {
            get
            {
                var activity = Context as Android.Support.V4.App.FragmentActivity;
                if (activity == null)
                    throw new System.ApplicationException("PropertyPhotoView's Context should of type FragmentActivity");
                return activity;
            }
        }

        public PropertyPhotoView(Android.Support.V4.App.FragmentActivity activity, string contextId, string userId, string sheetId, string propertyId, string observationRoundId, bool isReadOnly) : base(activity)
        {
            ContextId = contextId;
            UserId = userId;
            SheetId = sheetId;
            PropertyId = propertyId;
            ObservationRoundId = observationRoundId;
            IsReadOnly = isReadOnly;

            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyPhotoView, this, true);

            _rvThumbnails = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvThumbnails);

            // A LinearLayoutManager built from a context alone lays items out vertically.
            _lmThumbnails = new LinearLayoutManager(Context);
            _rvThumbnails.SetLayoutManager(_lmThumbnails);

            // The `as` cast hands the adapter null when the picture utility is not an
            // AndroidPictureUtility.
            _thumbsApdater = new ThumbnailAdapter(PictureUtility as AndroidPictureUtility, IsReadOnly);
            _thumbsApdater.ThumbnailClick += ThumbsApdaterOnThumbnailClick;
            _thumbsApdater.ThumbnailLongPress += ThumbsApdaterOnThumbnailLongPress;
            _thumbsApdater.CameraButtonClick += TakePhotoButtonOnClick;
            _thumbsApdater.GalleryButtonClick += GalleryButtonOnClick;

            _rvThumbnails.SetAdapter(_thumbsApdater);

            // Starts scrolled so that item 1 sits at the top edge, leaving item 0 just above the
            // visible area.
            _lmThumbnails.ScrollToPositionWithOffset(1, 0);

            _txtReadOnlyNoPhotos = view.FindViewById<TextView>(Resource.Id.txtNoPhotos);
            // In read-only mode the add-photo image is hidden; the adapter also received
            // IsReadOnly.
            if (IsReadOnly)
            {
                var imgAddPhoto = view.FindViewById<ImageView>(Resource.Id.imgAddPhoto);
                imgAddPhoto.Visibility = ViewStates.Gone;
            }
        }

        private void ThumbsApdaterOnThumbnailLongPress(Photo photo)
        {
            ObservationPresenter.OnThumbnailLongPress(this, photo.PhotoId);
        }

        private void ThumbsApdaterOnThumbnailClick(Photo photo)
        {
            ObservationPresenter.OnPhotoThumbnailClicked(photo, this, PictureUtility);
        }

        /// <summary>
        /// Photos are not loaded by the constructor. This method runs only from CurrentItemChanged
        /// and ReloadPhotos, so the list is empty until one of them is called.
        /// </summary>
        private void InitializePhotos()
        {
            var photosGroupedPerDay = ObservationPresenter.GetPhotosGroupedByDayForProperty(PropertyId);
            _thumbsApdater.PhotosGroupedPerDay = photosGroupedPerDay;

            // The adapter's item count after assignment decides whether the empty-state text,
            // taken from the presenter, is shown.
            if (_thumbsApdater.ItemCount == 0)
            {
                _txtReadOnlyNoPhotos.Visibility = ViewStates.Visible;
                _txtReadOnlyNoPhotos.Text = ObservationPresenter.ReadOnlyNoPhotosText;
            }
            else
                if (_txtReadOnlyNoPhotos.Visibility == ViewStates.Visible)
                    _txtReadOnlyNoPhotos.Visibility = ViewStates.Gone;
        }

        private void TakePhotoButtonOnClick()
        {
            // CurrentItemId is read at click time, so the new photo is tied to whichever item is
            // shown then.
            PictureUtility.TakePicture(ObservationPresenter.CurrentItemId, PropertyId, ObservationRoundId);
        }

        private void GalleryButtonOnClick()
        {
            PictureUtility.ChoosePictureFromGallery(ObservationPresenter.CurrentItemId, PropertyId, ObservationRoundId);
        }

        public void CurrentItemChanged()
        {
            InitializePhotos();
        }

        public void ShowPhotoMenu(string photoId)
        {
            // There is only one menu entry, so any item click triggers deletion handling for this
            // photo.
            var items = new [] { "Delete" };
            new AlertDialog.Builder(Context)
                .SetTitle("Photo")
                .SetItems(items, (o, args) =>
                {
                    // The photo id goes back to the presenter instead of being deleted here.
                    ObservationPresenter.DeletePhotoMenuItemClicked(this, photoId);

                }).Show();
        }

        public void ShowErrorDialog(string title, string message, string buttonText)
        {
             Activity.RunOnUiThread(() =>
             {
                 new AlertDialog.Builder(Context)
                     .SetTitle(title)
                     .SetMessage(message)
                     .SetPositiveButton(buttonText, (sender, args) =>
                     {
                     }).Show();
             });
        }

        /// <summary>
        /// Deletion runs only from the positive button; the empty negative handler just lets the
        /// dialog close.
        /// </summary>
        public void ShowConfirmDeleteDialog(string photoId, string title, string message, string positiveButtonText, string negativeButtonText)
        {
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) =>
                {
                    ObservationPresenter.DeletePhoto(this, PictureUtility, photoId);
                })
                .SetNegativeButton(negativeButtonText, (sender, args) =>
                {
                }).Show();
        }

        public void ShowToastMessage(string message)
        {
             Activity.RunOnUiThread(() =>
             {
                 Toast.MakeText(Context, message, ToastLength.Short).Show();
             });
        }

        public void SetDownloadingPhotoId(string photoId)
        {
            Activity.RunOnUiThread(() =>
            {
                // The adapter property is changed on the UI thread because this can be called from
                // elsewhere.
                _thumbsApdater.DownloadingPhotoId = photoId;
            });
        }

        public void ReloadPhotos()
        {
            Activity.RunOnUiThread(() =>
            {
                InitializePhotos();
                // The open property dialog, found by its tag, is updated too, so its photo
                // indicator matches the reloaded list.
                var dialogFragment = Activity.SupportFragmentManager.FindFragmentByTag(PropertyDialogFragment.TagPropertyDialog) as PropertyDialogFragment;
                if (dialogFragment != null)
                    dialogFragment.UpdateHasPhotoIndicator();
            });
        }

        public void OpenFullscreenPhoto(Photo photo)
        {
            // The picture utility resolves the file path, which is passed to the presenter
            // together with the ids.
            var photoPath = PictureUtility.GetPhotoPath(photo);
            ObservationPresenter.ShowFullScreenImage(PropertyId, photo.PhotoId, photoPath);
        }
    }
}
