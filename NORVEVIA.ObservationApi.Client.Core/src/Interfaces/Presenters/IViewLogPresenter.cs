/*
 * Declares the log viewer presenter. It exposes the log database path, lets the view clear the log
 * or toggle debug entries, and gives a title for that toggle.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IViewLogPresenter
    {
        string LogDatabasePath { get; }

        void OnCreate(IViewLogView view);
        void ClearLogDatabase(IViewLogView view);
        void ToggleDebugLogEntries(IViewLogView view);
        string GetToggleDebugLogEntriesTitle();
    }
}
