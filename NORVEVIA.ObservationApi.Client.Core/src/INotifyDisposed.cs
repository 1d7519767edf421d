/*
 * Contract with a single parameterless notification method.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface INotifyDisposed
    {
        void NotifyDisposed();
    }
}
