/*
 * Launches the camera or a gallery picker for an observation photo, receives the Android activity
 * result, and shrinks and loads the stored image files. Each launch pushes the PhotoIdentifier,
 * with its new file name, onto a stack. The owner's result handling must pass the result to
 * OnAndroidPictureTaken or OnAndroidPictureSelected, which pop the entry, store or drop the
 * picture and call PictureTakenFinished in a finally block. A fragment or an activity owns each
 * instance, fixed at construction. Full images live in Settings.PhotoDirectory and thumbnails with
 * the same file name live in ThumbnailDirectory, both written through ResizeImage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;
using Uri = Android.Net.Uri;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    public class AndroidPictureUtility : PictureUtilityBase
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult for the camera and for the gallery
        /// picker, so the two kinds of result can be told apart.
        /// </summary>
        public const int DispatchTakePictureIntentActionCode = 0xABCD;
        public const int DispatchChoosePictureIntentActionCode = 0xADBC;

        /// <summary>
        /// Selects which of _fragment or _activity is in use; only that one is ever set.
        /// </summary>
        private readonly bool _ownerIsFragment;
        private Fragment _fragment;
        private Activity _activity;

        /// <summary>
        /// Photos waiting for an activity result, with the latest launch on top. Each launch pushes
        /// one entry and each result handler pops at most one.
        /// </summary>
        private readonly Stack<PhotoIdentifier> _pictureStack = new Stack<PhotoIdentifier>();

        public AndroidPictureUtility(Fragment fragment, string contextId,
           WeakReference<IHasObservationPresenter> parentViewWeak)
            : base(contextId, parentViewWeak)
        {
            _fragment = fragment;
            _ownerIsFragment = true;
        }

        public AndroidPictureUtility(Activity activity, string contextId, 
            WeakReference<IHasObservationPresenter> parentViewWeak)
            : base(contextId, parentViewWeak)
        {
            this._activity = activity;
            this._ownerIsFragment = false;
        }

        /// <summary>
        /// Application context taken from whichever owner is in use.
        /// </summary>
        Context Context
        {
            get
            {
                return _ownerIsFragment ? 
                        this._fragment.Context.ApplicationContext : 
                        this._activity.ApplicationContext;
            }
        }

        /// <summary>
        /// Replaces the fragment after it has been recreated. An activity-owned instance throws
        /// InvalidDataException instead, because the owner kind cannot change.
        /// </summary>
        public void UpdateReference(Fragment fragment)
        {
            if(_ownerIsFragment)
                this._fragment = fragment;
            else
            {
                Log.Error(m => m("You can't change from activity to fragment on the fly, you have to make a new AndroidPictureUtility for that"));
                throw new InvalidDataException("AndroidPictureUtility can't change from activity to fragment on they fly");
            }
            
        }

        /// <summary>
        /// Mirror of the fragment overload: only an activity-owned instance accepts a new activity.
        /// </summary>
        public void UpdateReference(Activity activity)
        {
            if (!_ownerIsFragment)
                this._activity = activity;
            else
            {
                Log.Error(m => m(
                    "You can't change from fragment to activity on the fly, you have to make a new AndroidPictureUtility for that"));
                throw new InvalidDataException("AndroidPictureUtility can't change from fragment to activity on they fly");
            }
        }

        /// <summary>
        /// The camera app cannot write into this app's files by itself. So every activity that can
        /// handle ACTION_IMAGE_CAPTURE is granted read and write access to the FileProvider URI,
        /// and ExtraOutput tells it where to save. OnAndroidPictureTaken revokes these grants.
        /// </summary>
        protected override void TakePicture(PhotoIdentifier photo)
        {
            var filename = GetImageName(photo);
            var fileUri = GetPhotoUri(filename);

            var intent = new Intent(MediaStore.ActionImageCapture);
            var context = Context;
            foreach (var resolveInfo in context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly))
            {
                var packageName = resolveInfo.ActivityInfo.PackageName;
                context.GrantUriPermission(packageName, fileUri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            }

            intent.PutExtra(MediaStore.ExtraOutput, fileUri);
            intent.SetFlags(ActivityFlags.GrantWriteUriPermission);

            // The file name is set and the photo pushed before the launch, so the result handler
            // knows which file to process.
            photo.FileName = filename;
            _pictureStack.Push(photo);
            // A fragment starts the activity through its host activity, so the result arrives at
            // the activity's OnActivityResult.
            if (_ownerIsFragment)
                _fragment.Activity.StartActivityForResult(intent, DispatchTakePictureIntentActionCode);
            else
                _activity.StartActivityForResult(intent, DispatchTakePictureIntentActionCode);
        }

        #region Override abstractmethods

        /// <summary>
        /// The file name is fixed now, but nothing is written until OnAndroidPictureSelected copies
        /// the picked image to it.
        /// </summary>
        protected override void ChoosePictureFromGallery(PhotoIdentifier picture)
        {
            var filename = GetImageName(picture);
            picture.FileName = filename;
            _pictureStack.Push(picture);

            var pickIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);

            // A chooser lets the user pick which gallery app handles the pick intent.
            var intent = Intent.CreateChooser(pickIntent, "Add picture");
            if(_ownerIsFragment)
                _fragment.Activity.StartActivityForResult(intent, DispatchChoosePictureIntentActionCode);
            else
                _activity.StartActivityForResult(intent, DispatchChoosePictureIntentActionCode);
        }

        #endregion

        /// <summary>
        /// Builds a content URI for a file in PhotoDirectory through the FileProvider whose
        /// authority is the package name plus ".provider". That authority must match the provider
        /// declared for the app, or GetUriForFile fails.
        /// </summary>
        private Uri GetPhotoUri(string imageName)
        {
            var context = Context;
            var path = System.IO.Path.Combine(ObservationApiContext.Settings.PhotoDirectory, imageName);
            var file = new Java.IO.File(path);
            return FileProvider.GetUriForFile(context, context.PackageName + ".provider",  file);
        }

        /// <summary>
        /// Local time down to milliseconds, then the item, property and round ids; for example,
        /// item 5, property 7 and round 3 give a name ending in "-5-7-3.jpg". The timestamp keeps
        /// repeated photos of one property apart.
        /// </summary>
        private string GetImageName(PhotoIdentifier photo)
        {
            return string.Format("{0:yyyyMMddHHmmss-fff}-{1}-{2}-{3}.jpg",
                DateTime.Now, photo.ItemId, photo.PropertyId, photo.ObservationRoundId);
        }

        #region Handle OnActivityResult in the MainActivity
        public void OnAndroidPictureTaken(Result resultCode)
        {
            try
            {
                // An empty stack means a result arrived without a matching launch. Returning here
                // still runs the finally block, so PictureTakenFinished is called anyway.
                if (!_pictureStack.Any())
                {
                    Log.Error(e => e("file path stack is empty while trying to process picture result"));
                    return;
                }

                PhotoIdentifier lastPhoto = _pictureStack.Pop();

                var uri = GetPhotoUri(lastPhoto.FileName);
                // The grants from TakePicture are revoked whatever the result code.
                Context.RevokeUriPermission(uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

                switch (resultCode)
                {
                    case Result.Ok:
                        PictureTaken(lastPhoto);
                        break;

                    // The photo is already popped but not reported, so a cancelled capture is
                    // simply dropped.
                    case Result.Canceled:
                    case Result.FirstUser:
                        //ignored
                        break;

                    default:
                        // Other result codes throw, and the finally block still calls
                        // PictureTakenFinished.
                        throw new ArgumentOutOfRangeException(nameof(resultCode));
                }
            }
            finally
            {
                PictureTakenFinished();
            }
        }
        #endregion        
        
        public void OnAndroidPictureSelected(Result resultCode, Intent data)
        {
            try
            {
                // A cancelled pick pops its photo too, so the next result gets its own entry.
                if (resultCode == Result.Ok && data != null)
                {
                    var uri = data.Data;
                    using var inputStream = Context.ContentResolver.OpenInputStream(uri);

                    // The stream is opened before the pop, so an IOException from opening leaves
                    // the entry on the stack.
                    var photoIdentifier = _pictureStack.Pop();
                    var fileName = System.IO.Path.Combine(ObservationApiContext.Settings.PhotoDirectory,
                        photoIdentifier.FileName);
                    // Copies the picked image into this app's photo folder under the name chosen
                    // at launch, so later steps such as compression and thumbnails work on a local
                    // file.
                    ObservationApiContext.FileSystem.CopyTo(fileName, inputStream);
                    PictureTaken(photoIdentifier);
                }
                else if (_pictureStack.Any())
                {
                    _pictureStack.Pop();
                }
            }
            catch (Java.IO.IOException ex)
            {
                Log.Error(m => m("Unable to process selected picture. IOException in OnAndroidPictureSelected"), ex);
            }
            finally
            {
                PictureTakenFinished();
            }
        }

        #region Shrinking pictures

        /// <summary>
        /// Overwrites the original file. This works because ResizeImage decodes the image fully
        /// into memory before File.Create truncates the same path. The longer edge is limited to
        /// height.
        /// </summary>
        protected override void CompressPicture(PhotoIdentifier picture, int height, int quality)
        {
            var originalPath = System.IO.Path.Combine(ObservationApiContext.Settings.PhotoDirectory, picture.FileName);

            ResizeImage(originalPath, originalPath, height, true, quality);
        }

        /// <summary>
        /// Thumbnails are limited to a height of 192, whatever the orientation, at JPEG quality 80.
        /// </summary>
        protected override void MakeThumbnail(PhotoIdentifier picture)
        {
            var originalPath = System.IO.Path.Combine(ObservationApiContext.Settings.PhotoDirectory, picture.FileName);
            var resultpath = System.IO.Path.Combine(ObservationApiContext.Settings.ThumbnailDirectory, picture.FileName);

            ResizeImage(originalPath, resultpath, 192, resizeLongestEdge: false, quality: 80);
        }

        /// <summary>
        /// Same as the PhotoIdentifier overload, taking a bare file name.
        /// </summary>
        public override void MakeThumbnail(string fileName)
        {
            var originalPath = System.IO.Path.Combine(ObservationApiContext.Settings.PhotoDirectory, fileName);
            var resultpath = System.IO.Path.Combine(ObservationApiContext.Settings.ThumbnailDirectory, fileName);

            ResizeImage(originalPath, resultpath, 192, resizeLongestEdge: false, quality: 80);
        }

        #region get images into imageview
        /// <summary>
        /// Runs LoadThumbnailForPhoto on a thread-pool task.
        /// </summary>
        public Task<Bitmap> LoadThumbnailForPhotoAsync(Photo photo, int requestedHeight)
        {
            return Task.Factory.StartNew(() => LoadThumbnailForPhoto(photo, requestedHeight));
        }

        /// <summary>
        /// Returns null for an empty file name, or when BitmapFactory cannot decode the thumbnail.
        /// </summary>
        public Bitmap LoadThumbnailForPhoto(Photo photo, int requestedHeight)
        {
            if (String.IsNullOrEmpty(photo.FileName)) return null;
            var path = System.IO.Path.Combine(ObservationApiContext.Settings.ThumbnailDirectory, photo.FileName);

            // The first pass reads only the image size; the second decodes it downsampled by the
            // computed power of two.
            var options = GetBitmapOptionsOfImage(path);
            options.InSampleSize = CalculateInSampleSize(options, requestedHeight);
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(path, options);
        }

        public bool GetPhotoThumbBitmap(Photo photo, int requestedHeight, ImageView imageView)
        {
            return GetPhotoImage(photo, ObservationApiContext.Settings.ThumbnailDirectory, requestedHeight, imageView);
        }

        /// <summary>
        /// Returns true only when a bitmap was decoded and set. An empty file name or an
        /// undecodable file leaves the ImageView unchanged and returns false.
        /// </summary>
        bool GetPhotoImage(Photo photo, string directory, int requestedHeight, ImageView imageView)
        {
            if (!String.IsNullOrEmpty(photo.FileName))
            {
                var path = System.IO.Path.Combine(directory, photo.FileName);
                var setImage = false;

                var options = GetBitmapOptionsOfImage(path);
                options.InSampleSize = CalculateInSampleSize(options, requestedHeight);
                options.InJustDecodeBounds = false;
                using (var newBitmap = BitmapFactory.DecodeFile(path, options))
                {
                    if (newBitmap != null)
                    {
                        imageView.SetImageBitmap(newBitmap);
                        setImage = true;
                        newBitmap.Dispose();
                    }
                }

                return setImage;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// First decodes downsampled by a power of two, then scales exactly. Example,
        /// CompressPicture with height 1024 and the longest edge: a 4000x3000 file gets
        /// InSampleSize 2 from its height 3000 and decodes as 2000x1500. The width 2000 is the edge
        /// to fit, and the factor 1024/2000 = 0.512 gives 1024x768.
        /// </summary>
        void ResizeImage(string originalPath, string resizedPath, int destinationHeight, bool resizeLongestEdge, int quality = 80)
        {
            var options = GetBitmapOptionsOfImage(originalPath);
            options.InSampleSize = CalculateInSampleSize(options, destinationHeight);
            options.InJustDecodeBounds = false;
            var bitmap = BitmapFactory.DecodeFile(originalPath, options);
            var height = bitmap.Height;
            if (resizeLongestEdge && bitmap.Width > bitmap.Height)
                height = bitmap.Width;

            int calcWidth;
            int calcHeight;
            // Images already within the limit keep their decoded size and are only re-encoded.
            if (height > destinationHeight)
            {
                var height_factor = (float) destinationHeight/height;				
                calcWidth = (int)(bitmap.Width * height_factor);
                calcHeight = (int)(bitmap.Height * height_factor);
            }
            else
            {
                calcWidth = bitmap.Width;
                calcHeight = bitmap.Height;
            }


            Log.Debug(d => d("Resizing to: w:{0} h:{1}", calcWidth, calcHeight));
            
            using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, calcWidth, calcHeight, true))
            {
                // The target folder may not exist yet, for example the thumbs/ folder of a new
                // connection.
                ObservationApiContext.FileSystem.EnsureDirectoryExists(resizedPath, false);
                using (var resizedFile = System.IO.File.Create(resizedPath))
                {
                    resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, resizedFile);
                }

                // Recycle frees the pixel memory now instead of waiting for garbage collection,
                // which matters for large photos.
                resizedBitmap.Recycle();
                bitmap.Recycle();
                bitmap.Dispose();
            }
            // Reads the written file back only to log its size in kilobytes.
            Log.Debug(d => d("Result bytes: {0}kb", System.IO.File.ReadAllBytes(resizedPath).Length / 1024));
        }

        /// <summary>
        /// With InJustDecodeBounds set, DecodeFile fills only OutWidth and OutHeight and returns no
        /// bitmap, so the size is known without loading any pixels.
        /// </summary>
        private static BitmapFactory.Options GetBitmapOptionsOfImage(string path)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(path, options);
            return options;
        }

        private static async Task<BitmapFactory.Options> GetBitmapOptionsOfImageAsync(string path)
        {
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeFileAsync(path, options);
            return options;
        }

        /// <summary>
        /// Doubles the sample size while half the height divided by it is still above
        /// requestedHeight. Example: OutHeight 3000 and requested 192 give halfHeight 1500; 1500,
        /// 750 and 375 are above 192, but 187.5 is not, so 8 is returned and the decode is 375
        /// high. A height at or below requestedHeight gives 1.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int requestedHeight)
        {
            var height = options.OutHeight;
            double inSampleSize = 1;

            if (height > requestedHeight)
            {
                var halfHeight = height / 2;

                while ((halfHeight / inSampleSize) > requestedHeight)
                {
                    inSampleSize *= 2;
                }
            }
            return (int)inSampleSize;
        }
        #endregion

        #region Delete images

        /// <summary>
        /// Photos without a file name are skipped before the file system is asked to delete
        /// anything.
        /// </summary>
        public override void DeletePhotoFiles(Photo photo)
        {
            if (String.IsNullOrEmpty(photo.FileName))
            {
                return;
            }

            ObservationApiContext.FileSystem.DeletePhotoFiles(ObservationApiContext.Settings, photo);
        }

        #endregion

        /// <summary>
        /// Path of the full-size image, not of the thumbnail.
        /// </summary>
        public override string GetPhotoPath(Photo photo)
        {
            return System.IO.Path.Combine(ObservationApiContext.Settings.PhotoDirectory, photo.FileName);
        }

        /// <summary>
        /// Orientation is left as stored; no rotation happens here.
        /// </summary>
        protected override void FixOrientation(PhotoIdentifier picture)
        {
            // do nothing	
        }
    }
}
