/*
 * Relative resource paths on the backend. Most carry the v2 prefix written straight into the
 * literal, while ServiceInformation and IsAlive have none; ApiVersion is not used to build them,
 * so changing it moves no path.
 */
using System.Net.Http;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public static class ResourceNames
    {
        public const string ApiVersion = "v2";

        public const string ServiceInformation = "serviceinformation";
        public const string IsAlive = "isalive";
        public const string Photos = "v2/photos";
        public const string Signin = "v2/signin";
        public const string PropertyValues = "v2/propertyvalues";
        public const string Items = "v2/items";
        public const string Properties = "v2/properties";
        public const string PropertySets = "v2/propertysets";
        public const string PropertyTypes = "v2/propertytypes";
        public const string ObservationRounds = "v2/observationrounds";
        public const string Sheets = "v2/sheets";
        public const string CodeTables = "v2/codetables";
        public const string ItemPropertyPhotos = "v2/itempropertyphotos";
    }
}
