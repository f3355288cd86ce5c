/*
 * Json.NET converter for int colour values: it writes them as "#RRGGBB" strings through
 * Helpers.ColorToCode and reads them back through Helpers.ColorFromCode.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace eSign.Core.Signatures
{
    class JsonColorConverter : JsonConverter
    {
        public JsonColorConverter() { }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jtoken = JToken.FromObject(value);
            // Example: 255 is written as "#0000FF"; tokens that are not integers are written
            // unchanged.
            if (jtoken.Type == JTokenType.Integer)
                jtoken = JToken.FromObject(Helpers.ColorToCode(jtoken.Value<int>()));
            jtoken.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            try
            {
                // ColorFromCode adds an opaque alpha byte to six-digit codes, so "#0000FF" reads
                // back as 0xFF0000FF. Any failure gives 0, including a null or non-string token or
                // bad hex.
                return Helpers.ColorFromCode((string)reader.Value);
            }
            catch
            {
                return 0;
            }
        }

        public override bool CanRead { get { return true; } }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int);
        }
    }
}
