namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// The start (splash) screen. It asks nothing of the presenter's side, which starts without a
    /// view.
    /// </summary>
    public interface IBootstrapperView
    {
    }
}
