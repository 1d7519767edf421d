using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    /// <summary>
    /// Shared preference keys made at run time.
    /// </summary>
    public static class PreferenceKeyNames
    {
        /// <summary>
        /// Whether the tips were shown is kept per app version, so a new version shows them again.
        /// </summary>
        public static string GetHasShownTipsKeyForCurrentAppVersion()
        {
            return "has_shown_tips_" + VersionInfo.CurrentVersion.VersionString;
        }
    }
}
