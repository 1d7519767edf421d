/*
 * Declares the refine settings view, which receives the current item refinement with a
 * subitem-allowed flag and shows toasts.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IRefineSettingsView
    {
        void SetCurrentItemRefinement(ItemRefinement currentRefinement, bool isSubitemRefinementAllowed);

        void ShowToastMessage(string message);
    }
}
