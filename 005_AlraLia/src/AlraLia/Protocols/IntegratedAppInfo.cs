/*
 * Reads an integrated application's description from JSON. Property names are matched in camel
 * case, and SignatureOptions is read from the "signature" key.
 */
using LibESign;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace AlraLia.Protocols
{
    class IntegratedAppInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        [JsonProperty("signature")]
        public SignatureOptions SignatureOptions { get; set; }

        public static IntegratedAppInfo Parse(string json)
        {
            // Any deserialization error yields null, as does the JSON literal null, so callers
            // must check the result.
            try 
            {
                var contractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = contractResolver
                };
                // Enum values are written as camel-case strings.
                settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter { CamelCaseText = true });
                return JsonConvert.DeserializeObject<IntegratedAppInfo>(json, settings);
            }
            catch 
            {
                return null;
            }
        }
    }
}
