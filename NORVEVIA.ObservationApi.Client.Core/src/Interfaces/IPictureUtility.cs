/*
 * Photo handling: take or pick a picture for an item, property and observation round, expose
 * OnPictureTaken, make thumbnails, and resolve and delete photo files.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface IPictureUtility
    {
        void TakePicture(string itemId, string propertyId, string observationRoundId);
        void DeletePhotoFiles(Photo photo);
        void MakeThumbnail(string fileName);
        event EventHandler OnPictureTaken;
        string GetPhotoPath(Photo photo);
        void ChoosePictureFromGallery(string itemId, string propertyId, string observationRoundId);
    }
}
