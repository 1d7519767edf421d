/*
 * Declares the presenter contract for an incoming app link. It exposes the link's URL, API key and
 * name, and each call that acts on the screen receives the IAppLinkView to use.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IAppLinkPresenter
    {
        string Url { get; }
        string ApiKey { get; }
        string Name { get; }

        void RemoveAllDataAndSaveNewSettings(IAppLinkView view);
        bool IsValidBackendUri(IAppLinkView view, string uriString);
        void BeforeStartLogin();
        void OnApplinkReceived(IAppLinkView view, string applink);
    }
}
