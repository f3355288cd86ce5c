/*
 * Serializes objects to JSON with Newtonsoft.Json, using camelCase property names and ISO 8601
 * dates. GetSettings builds a new settings object on each call, so a caller can change the
 * settings it gets without affecting other serializations.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace eSign.Core
{
    public class DataSerializer
    {
        public static string Serialize(object data)
        {
            return JsonConvert.SerializeObject(data, GetSettings());
        }

        public static JsonSerializerSettings GetSettings()
        {
            return new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };
        }
    }
}
