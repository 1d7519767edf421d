/*
 * Declares access to the observation presenter both as its base interface and as the full
 * IObservationPresenter.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IHasObservationPresenter
    {
        IObservationPresenterBase ObservationPresenterBase { get; }
        IObservationPresenter ObservationPresenter { get; }
    }
}
