/*
 * Declares the sheet list view. It exposes the user id and takes sheets, the user subtitle,
 * synchronisation and confirmation dialogs, errors and tips. It also handles navigation back to
 * login and the switch into sheet selection.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ISheetOverviewView
    {
        string UserId { get; }

        void SetUsernameInSubtitle(User user);
        void SetSheets(Sheet[] sheets);

        ISynchronisationDialog CreateSynchronisationDialog(string title, string message, System.Action cancelAction);
        void CreateConfirmationDialog(string title, string message, System.Action positiveAction, System.Action negativeAction);

        void ShowUnableToSynchronize(string message);
        void BackToLoginScreen();
        void SwitchToSheetSelectionMode();
        /// <summary>
        /// The OK button action defaults to null when a caller leaves it out.
        /// </summary>
        void ShowErrorDialog(string title, string message, string buttonText, System.Action okButtonAction = null);
        void ShowTipsView();
    }
}
