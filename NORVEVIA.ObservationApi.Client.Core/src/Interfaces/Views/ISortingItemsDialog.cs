/*
 * Declares a sorting dialog closed by Dispose, without inheriting IDisposable.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ISortingItemsDialog
    {
        void Dispose();
    }
}
