using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// The platform-independent part of taking a photo: once the platform has the picture, it is
    /// compressed when the settings ask for it, turned upright, given a thumbnail and recorded
    /// through the observation presenter.
    /// </summary>
    public abstract class PictureUtilityBase : IPictureUtility
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The longest edge and JPEG quality of a compressed photo.
        /// </summary>
        private const int CompressedPictureHeight = 1600;
        private const int CompressedPictureQuality = 80;

        private readonly ObservationApiContextHolder _observationApiContextHolder;
        private readonly WeakReference<IHasObservationPresenter> _parentViewWeak;

        protected PictureUtilityBase(string contextId, WeakReference<IHasObservationPresenter> parentViewWeak)
        {
            _observationApiContextHolder = new ObservationApiContextHolder(contextId);
            _parentViewWeak = parentViewWeak;
        }

        protected ObservationApiContext ObservationApiContext => _observationApiContextHolder.Context;

        public event EventHandler OnPictureTaken;

        public void TakePicture(string itemId, string propertyId, string observationRoundId)
        {
            TakePicture(new PhotoIdentifier { ItemId = itemId, PropertyId = propertyId, ObservationRoundId = observationRoundId });
        }

        public void ChoosePictureFromGallery(string itemId, string propertyId, string observationRoundId)
        {
            ChoosePictureFromGallery(new PhotoIdentifier { ItemId = itemId, PropertyId = propertyId, ObservationRoundId = observationRoundId });
        }

        protected abstract void TakePicture(PhotoIdentifier photo);
        protected abstract void ChoosePictureFromGallery(PhotoIdentifier photo);
        protected abstract void CompressPicture(PhotoIdentifier photo, int height, int quality);
        protected abstract void MakeThumbnail(PhotoIdentifier photo);
        protected abstract void FixOrientation(PhotoIdentifier photo);

        public abstract void MakeThumbnail(string fileName);
        public abstract void DeletePhotoFiles(Photo photo);
        public abstract string GetPhotoPath(Photo photo);

        /// <summary>
        /// Called by the platform once the picture file is in the photo directory.
        /// </summary>
        protected void PictureTaken(PhotoIdentifier photo)
        {
            if (ObservationApiContext.Settings.CompressImages)
            {
                CompressPicture(photo, CompressedPictureHeight, CompressedPictureQuality);
            }
            FixOrientation(photo);
            MakeThumbnail(photo);

            IHasObservationPresenter parentView;
            if (!_parentViewWeak.TryGetTarget(out parentView))
            {
                Log.Warn(m => m("The view that asked for photo {0} is gone; the photo is not recorded", photo.FileName));
                return;
            }
            parentView.ObservationPresenterBase.CreatePhoto(photo);
            OnPictureTaken?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called by the platform when a camera or gallery request has ended, taken or not.
        /// </summary>
        protected void PictureTakenFinished()
        {
            Log.Debug(m => m("Picture request finished"));
        }
    }
}
