/*
 * Five severity levels, numbered upward from Debug as 1 to Fatal as 5.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
  public enum LogLevel
  {
    Debug = 1,
    Info,
    Warn,
    Error,
    Fatal
  }
}
