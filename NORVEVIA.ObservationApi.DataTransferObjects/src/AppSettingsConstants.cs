/*
 * Holds the setting name string for the item display value maximum length.
 */
namespace NORVEVIA.ObservationApi.DataTransferObjects
{
    public static class AppSettingsConstants
    {
        public const string ItemDisplayValueMaxLength = "item.displayvalue.maxlength";
    }
}
