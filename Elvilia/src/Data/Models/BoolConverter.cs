/*
 * Lets a bool be read from a JSON boolean or string, and writes each bool back as a lowercase JSON
 * string.
 */
using System;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class BoolConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof (bool).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.None)
                return null;

            // Convert.ToBoolean takes a JSON true/false or the strings "true"/"false" in any case;
            // a non-zero number gives true.
            return Convert.ToBoolean(reader.Value);            
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                return;

            // The lowercased string is serialized, not the bool, so the output is "true" in quotes
            // rather than the literal true.
            serializer.Serialize(writer, ((bool) value).ToString().ToLower());
        }
    }
}
