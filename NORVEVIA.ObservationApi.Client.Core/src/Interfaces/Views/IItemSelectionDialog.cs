/*
 * Declares an item selection dialog whose only call is CloseDialog.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IItemSelectionDialog
    {
        void CloseDialog();
    }
}
