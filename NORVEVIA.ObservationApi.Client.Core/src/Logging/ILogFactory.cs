/*
 * Contract that hands out an ILogger for a given name.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
  public interface ILogFactory
  {
    ILogger GetLogger(string name);
  }
}
