namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    /// <summary>
    /// Bit flags: DefaultProperty is ItemProperty | SubitemProperty (0x01 | 0x02 = 0x03), so a
    /// value can be tested with a bitwise AND for either level.
    /// </summary>
    public static class PropertyFragmentPropertyType
    {
        /// <summary>
        /// Only show properties belonging to the item level.
        /// </summary>
        public const int ItemProperty = 0x01;

        /// <summary>
        /// Only show properties belonging to the subitem level.
        /// </summary>
        public const int SubitemProperty = 0x02;

        /// <summary>
        /// Show both item and subitem properties.
        /// </summary>
        public const int DefaultProperty = 0x03;
    }
}
