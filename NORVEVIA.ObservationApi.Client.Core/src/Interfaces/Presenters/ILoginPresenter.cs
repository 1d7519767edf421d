/*
 * Declares the login screen presenter. Every call takes the ILoginView it acts on, covering
 * resume, field edits, the login button with a remember-username choice, and opening
 * configuration.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ILoginPresenter
    {
        void OnResume(ILoginView view);
        void OnUsernameChanged(ILoginView view);
        void OnPasswordChanged(ILoginView view);
        void LoginButtonClick(ILoginView view, bool rememberUsername);
        void ConfigurationButtonClick(ILoginView view);
    }
}
