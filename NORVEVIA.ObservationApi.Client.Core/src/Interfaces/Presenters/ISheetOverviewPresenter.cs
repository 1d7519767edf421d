/*
 * Declares the sheet list presenter. It exposes sheets and observation rounds, lifecycle calls for
 * ISheetOverviewView, menu creation on an IWrappedMenu, synchronisation, background notification,
 * display-text helpers and per-sheet synchronisation state.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ISheetOverviewPresenter
    {
        Sheet[] Sheets { get; }
        ObservationRound[] ObservationRounds { get; }
        string SynchronizeMenuOptionText { get; }

        void OnResume(ISheetOverviewView view);
        void OnPause(ISheetOverviewView view);
        void OnDestroy(ISheetOverviewView view);

        void CreateMenu(IWrappedMenu menu);
        void Synchronize(ISheetOverviewView view);

        void OnDidEnterBackground();

        bool IsSheetWithLocalChanges(string sheetId);

        string GetSheetDisplayName(Sheet sheet);
        string GetSheetDescription(Sheet sheet);
        string GetSheetSynchronisationState(Sheet sheet);
        string GetUserDisplayName(User user);

        /// <summary>
        /// ResetSheetSynchronizationStates takes no sheet id, while ChangeSheetSynchronizationState
        /// targets one sheet by id with a chosen state.
        /// </summary>
        void ResetSheetSynchronizationStates();
        void ChangeSheetSynchronizationState(string sheetId, SheetSynchronisationState selectedSynchronisationState);
    }
}
