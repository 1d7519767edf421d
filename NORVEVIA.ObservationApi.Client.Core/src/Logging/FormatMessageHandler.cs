namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
  /// <summary>
  /// Defines the FormatMessage for the callback.
  /// </summary>
  public delegate void FormatMessageHandler(string format, params object[] args);
}
