/*
 * Thin static wrappers over Newtonsoft.Json's JsonConvert, using its default settings for both
 * directions.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class JsonConverter
    {
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
