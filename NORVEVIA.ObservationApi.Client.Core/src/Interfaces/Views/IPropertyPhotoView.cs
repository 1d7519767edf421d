/*
 * Declares the photo strip for one property. It exposes user, sheet and property ids, and it takes
 * photo menus, error, confirmation and toast messages, the downloading state, reloads and
 * full-screen opening.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IPropertyPhotoView
    {
        string UserId { get; }
        string SheetId { get; }
        string PropertyId { get; }

        void CurrentItemChanged();
        
        void ShowPhotoMenu(string photoId);
        void ShowErrorDialog(string title, string message, string buttonText);
        void ShowConfirmDeleteDialog(string photoId, string title, string message, string positiveButtonText, string cancelButtonText);
        void ShowToastMessage(string message);

        void SetDownloadingPhotoId(string photoId);
        void ReloadPhotos();
        void OpenFullscreenPhoto(Photo photo);
    }
}
