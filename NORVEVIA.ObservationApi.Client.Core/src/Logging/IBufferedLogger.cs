/*
 * Contract for a logger that can be told to flush its output.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
  public interface IBufferedLogger
  {
    void Flush();
  }
}
