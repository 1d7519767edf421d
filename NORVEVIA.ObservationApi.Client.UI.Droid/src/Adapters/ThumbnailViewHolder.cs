/*
 * Holds one thumbnail row: the image, a progress bar, and a placeholder layout shown when the load
 * yields no bitmap. BindPhoto records the photo, shows a placeholder drawable and starts a
 * background load. On the UI thread the result goes to SetImageBitmap only if the holder is still
 * alive and still bound to the same photo. SetShowDownloadProgress swaps the image for the
 * progress bar and, while on, blocks IsPlaceholder changes, so load results cannot reveal the
 * placeholder during a download.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Java.Lang.Ref;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    class ThumbnailViewHolder : RecyclerView.ViewHolder
    {
        private readonly ImageView _thumbnailImageView;
        private readonly ProgressBar _progressBar;
        private readonly RelativeLayout _placeholderLayout;
        private bool _isPlaceholder;
        private bool _isPhotoBeingDownloaded;

        public bool IsPlaceholder
        {
            get
            {
                return _isPlaceholder;
            }
            set
            {
                // While downloading, the flag and the visibility stay unchanged, and the value set
                // now is lost rather than applied later.
                if (_isPhotoBeingDownloaded)
                {
                    // Do not update while the photo is being downloaded
                    return;
                }

                _isPlaceholder = value;
                if (_isPlaceholder)
                {
                    _placeholderLayout.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    _placeholderLayout.Visibility = Android.Views.ViewStates.Gone;
                }
            }
        }

        public Photo Photo { get; set; }

        public Android.Widget.ImageView ThumbImageView => _thumbnailImageView;

        public ThumbnailViewHolder(Android.Views.View itemView) : base(itemView)
        {
            // Locate and cache view references:
            _thumbnailImageView = itemView.FindViewById<ImageView>(Resource.Id.thumbnailImage);
            _progressBar = itemView.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _placeholderLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.placeholderLayout);
            // Runs while the download flag is still false, so the placeholder layout starts
            // hidden.
            IsPlaceholder = false;
        }

        public void BindPhoto(Photo photo, AndroidPictureUtility pictureUtility)
        {
            Photo = photo;

            // The bundled placeholder drawable stays until the background load finishes, so a
            // reused view does not keep showing the previous photo.
            ThumbImageView.SetImageResource(Resource.Drawable.placeholder);
            
            // Each bind starts a new load, and nothing cancels the earlier one. A slower earlier
            // load that finishes last on a reused holder is dropped, as the holder shows another
            // photo by then.
            var thumbLoadTask = new LoadPhotoAsyncTask(this, pictureUtility);
            thumbLoadTask.Execute(photo);
        }

        private class LoadPhotoAsyncTask : AsyncTask<Photo, int, Bitmap>
        {
            private readonly AndroidPictureUtility _pictureUtility;
            /// <summary>
            /// Weak, so a pending load does not keep a scrolled-away holder alive; Get returns null
            /// once the holder has been collected.
            /// </summary>
            private readonly WeakReference _holderWeak;
            private readonly Photo _photo;

            public LoadPhotoAsyncTask(ThumbnailViewHolder holder, AndroidPictureUtility pictureUtility)
            {
                _pictureUtility = pictureUtility;
                _holderWeak = new WeakReference(holder);
                // The photo is captured now, so OnPostExecute can tell whether the holder has
                // since been bound to a different one.
                _photo = holder.Photo;
            }

            protected override Bitmap RunInBackground(params Photo[] @params)
            {
                // Runs off the UI thread; the size is 100 dp in pixels, the same as the adapter's
                // thumbnail row height.
                return _pictureUtility.LoadThumbnailForPhoto(@params[0], (int)DpConverter.DpToPixels(100));
            }

            protected override void OnPostExecute(Bitmap result)
            {
                // A cancelled task is treated like a failed load and leads to the placeholder.
                if (IsCancelled)
                {
                    result = null;
                }

                if (_holderWeak != null)
                {
                    var holder = _holderWeak.Get() as ThumbnailViewHolder;
                    // A result is dropped when its holder now shows another photo.
                    if (holder != null && holder.Photo == _photo)
                    {
                        holder.SetImageBitmap(result);
                    }
                }
            }
        }

        private void SetImageBitmap(Bitmap result)
        {
            if (result == null)
            {
                // A failed load shows the placeholder layout, unless a download is in progress.
                IsPlaceholder = true;
                return;
            }

            IsPlaceholder = false;
            ThumbImageView.SetImageBitmap(result);
            // Dispose releases only the .NET wrapper; the ImageView keeps its own Java reference
            // to the bitmap.
            result.Dispose();
        }

        public void SetShowDownloadProgress(bool show)
        {
            _isPhotoBeingDownloaded = show;
            if (show)
            {
                _thumbnailImageView.Visibility = Android.Views.ViewStates.Gone;
                _placeholderLayout.Visibility = Android.Views.ViewStates.Gone;
                _progressBar.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                // Ending progress restores the image but not the placeholder layout, which stays
                // hidden until IsPlaceholder is set again.
                _thumbnailImageView.Visibility = Android.Views.ViewStates.Visible;
                _progressBar.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        public void RecycleImageView()
        {
            if (_thumbnailImageView.Drawable != null)
            {
                var currentBitmap = _thumbnailImageView.Drawable as BitmapDrawable;
                if (currentBitmap != null && currentBitmap.Bitmap != null && !currentBitmap.Bitmap.IsRecycled)
                {
                    // A recycled bitmap can no longer be drawn, so this must run only before the
                    // image view gets new content, as OnBindViewHolder does.
                    currentBitmap.Bitmap.Recycle();
                }
            }
        }
    }
}
