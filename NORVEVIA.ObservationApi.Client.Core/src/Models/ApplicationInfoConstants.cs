using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    /// <summary>
    /// Bevat een aantal constanten voor applicatie informatie die opgeslagen wordt in de database.
    /// </summary>
    public static class ApplicationInfoConstants {
        /// <summary>
        /// De naam van de sleutel die gebruikt wordt voor de versie string van de database
        /// </summary>
        public const string VersionString = "VersionString";

        /// <summary>
        /// De naam van de sleutel die gebruikt wordt voor de versie string van de database
        /// </summary>
        public const string DBVersionString = "DBVersionString";

        /// <summary>
        /// De naam van de sleutel die gebruikt wordt om aan te geven dat de database is gerestored.
        /// </summary>
        public const string IsRestoredDatabaseString = "IsRestoredDatabase";

        /// <summary>
        /// 1 = Ja, dat kiezies bij IsRestoredDatabase
        /// </summary>
        public const string BooleanStringTrue = "1";

        /// <summary>
        /// 0 = Nee, dat kiezies bij IsRestoredDatabase
        /// </summary>
        public const string BooleanStringFalse = "0";

        /// <summary>
        /// Rows seeded with these values; IsRestoredDatabase starts as BooleanStringFalse ("0") and
        /// VersionString as the current version string. This is a public mutable static field, so
        /// any change made to it is seen by every later reader.
        /// </summary>
        public static IDictionary<string, string> AutoInsertValues = new Dictionary<string, string>()
            {
                {VersionString, VersionInfo.CurrentVersion.VersionString},
                {IsRestoredDatabaseString, BooleanStringFalse}
            };

    }
}
