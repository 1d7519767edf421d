/*
 * Severity levels rise from Debug = 1 to Fatal = 5, so zero names none.
 */
namespace Norvevia.LogManager.DataTransferObjects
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
