namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// The app's version and the version of the database schema it expects; the embedded
    /// upgrade scripts run up to DBVersion.
    /// </summary>
    public class VersionInfo
    {
        public static VersionInfo CurrentVersion { get; } = new VersionInfo("1.0.0", 3);

        private VersionInfo(string versionString, int dbVersion)
        {
            VersionString = versionString;
            DBVersion = dbVersion;
        }

        public string VersionString { get; }

        public int DBVersion { get; }
    }
}
