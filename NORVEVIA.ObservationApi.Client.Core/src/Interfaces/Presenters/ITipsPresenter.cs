/*
 * Declares the tips screen presenter, with one OnCreate call that takes its view.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ITipsPresenter
    {
        void OnCreate(ITipsView view);
    }
}
