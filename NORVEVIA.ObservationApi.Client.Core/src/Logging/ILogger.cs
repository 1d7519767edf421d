/*
 * Contract for logging at five levels, each with and without an exception. Messages arrive as
 * callbacks that receive a FormatMessageHandler and call it with a format string and arguments, so
 * the implementation decides whether and when the callback runs.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
  public interface ILogger
  {
    void Debug(Action<FormatMessageHandler> formatMessageCallback);
    void Info(Action<FormatMessageHandler> formatMessageCallback);
    void Warn(Action<FormatMessageHandler> formatMessageCallback);
    void Error(Action<FormatMessageHandler> formatMessageCallback);
    void Fatal(Action<FormatMessageHandler> formatMessageCallback);
    void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e);
    void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e);
    void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e);
    void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e);
    void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e);
  }
}
