/*
 * States of a temporary property value: added, modified, deleted or unchanged.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
  [Flags]
  public enum TempPropertyValueState
  {
    Added = 0,
    Modified = 1,
    Deleted = 2,
    Unchanged = 3
  }
}
