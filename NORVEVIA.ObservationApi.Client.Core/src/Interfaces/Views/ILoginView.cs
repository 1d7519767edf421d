/*
 * Declares the login view. It has editable username, password and button state, navigation targets
 * and message displays, and it returns a signing-in dialog as an IDisposable.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ILoginView
    {
        string Username { get; set; }
        string Password { get; set; }
        bool IsLoginButtonEnabled { get; set; }

        void NavigateToSheetOverview(string userId);
        void NavigateToConfigurationScreen();
        void DisplayTemporaryMessage(string message);
        void DisplayUnableToSignInMessage(string reasonText);
        void DisplayInvalidUsernameOrPasswordMessage();
        void ClearErrorMessage();
        void SetConnectionSettingsLoaded(bool loaded, string errorMessage);
        /// <summary>
        /// Returns an IDisposable, so the caller can close the dialog with a using block or by
        /// calling Dispose.
        /// </summary>
        IDisposable ShowSigningInDialog();
        void SetUsername(string username);
        void SetRememberCheckbox(bool rememberUsername);
    }
}
