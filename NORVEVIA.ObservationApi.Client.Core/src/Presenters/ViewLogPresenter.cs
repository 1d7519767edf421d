/*
 * Shows the stored log entries. On create it flushes the buffered logger so that recent entries
 * reach the log database first. It then reads entries through a log database context opened on the
 * context's path and passes the list to the view. Clearing and toggling debug visibility both
 * refresh through that same read.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class ViewLogPresenter : PresenterBase, IViewLogPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts false, so the first toggle turns debug entries on and the title reads "Show DEBUG
        /// entries" until then.
        /// </summary>
        private bool _showDebugEntries;

        private const string ShowDebugEntriesTitle = "Show DEBUG entries";
        private const string HideDebugEntriesTitle = "Hide DEBUG entries";
        public ViewLogPresenter(string contextId) : base(contextId)
        {
            Log.Debug(m => m("ViewLogPresenter"));
        }

        public string LogDatabasePath
        {
            get { return ObservationApiContext.LogDatabasePath; }
        }

        public void OnCreate(IViewLogView view)
        {
            DbLoggerBuffer.Instance.Flush();
            UpdateEntries(view);
        }

        public void ClearLogDatabase(IViewLogView view)
        {
            DbLoggerBuffer.Instance.DeleteAllLogEntries();
            UpdateEntries(view);
        }

        public void ToggleDebugLogEntries(IViewLogView view)
        {
            _showDebugEntries = !_showDebugEntries;
            UpdateEntries(view);
        }

        public string GetToggleDebugLogEntriesTitle()
        {
            // The title names the action the next toggle will take, not the current state.
            return _showDebugEntries ? HideDebugEntriesTitle : ShowDebugEntriesTitle;
        }

        private void UpdateEntries(IViewLogView view)
        {
            List<LogEntry> entries;
            // A new log database context is opened for each refresh and disposed before the view
            // is updated.
            using (var db = LogDbContext.Create(ObservationApiContext.FileSystem, ObservationApiContext.LogDatabasePath))
            {
                // This is midnight at the start of the current UTC day.
                var limit = DateTime.UtcNow.Date;
                entries = db.GetLogEntries(limit, _showDebugEntries);
            }
            view.SetEntries(entries);
        }

    }
}
