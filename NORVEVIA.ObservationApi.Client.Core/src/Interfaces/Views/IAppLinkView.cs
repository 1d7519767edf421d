/*
 * Declares what the app link presenter can ask of its view: saving new settings and showing error,
 * invalid-address, success, already-configured and warning messages.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAppLinkView
    {
        void SaveNewSettings();
        void ShowError(string text);
        void ShowInvalidUriError(string message);
        void ShowSuccessDialog(string message);
        void ShowAlreadyConfiguredDialog(string message);
        void ShowWarningDialog(string message);
    }
}
