/*
 * Declares a loading dialog closed by Dispose, without inheriting IDisposable.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ILoadingItemsDialog
    {
        void Dispose();
    }
}
