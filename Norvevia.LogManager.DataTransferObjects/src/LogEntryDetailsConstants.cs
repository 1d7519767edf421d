/*
 * Supplies a detail key for the operating system and its iOS and Android values.
 */
namespace Norvevia.LogManager.DataTransferObjects
{
    public class LogEntryDetailsConstants
    {
        public const string OperatingSystem = "OS";

        public const string OSiOS = "iOS";
        public const string OSAndroid = "Android";
    }
}
