/*
 * Menu contract: named items run by Func<bool> callbacks, optionally buttons or a sync button.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
  public interface IWrappedMenu
  {
    void AddItem(string name, bool asButton, Func<bool> func, bool isSyncButton = false);

    void AddItem(string name, Func<bool> func);
  }
}
