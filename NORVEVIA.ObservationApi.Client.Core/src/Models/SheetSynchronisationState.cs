/*
 * Three sheet synchronisation states: None, Synchronize and Final.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
  public enum SheetSynchronisationState
  {
    None,
    Synchronize,
    Final
  }
}
