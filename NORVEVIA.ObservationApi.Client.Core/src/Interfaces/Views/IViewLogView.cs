/*
 * Contract for a view that is handed a list of log entries to display.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
  public interface IViewLogView
  {
    void SetEntries(List<LogEntry> logEntries);
  }
}
