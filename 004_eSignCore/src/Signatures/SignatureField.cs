/*
 * One serializable signature field made of a type, written as a camel-case enum name, plus
 * caption, value and format strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace eSign.Core.Signatures
{
    [Serializable]
    public class SignatureField
    {
        [JsonConverter(typeof(StringEnumConverter), true)]
        public SignatureFieldType Type { get; set; }

        public string Caption { get; set; }

        public string Value { get; set; }

        public string Format { get; set; }
    }
}
