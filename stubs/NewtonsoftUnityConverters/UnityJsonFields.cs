// Stand-in for Newtonsoft's Unity converters: shared reading and writing of a value as a JSON object of named floats.
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Converters
{
    internal static class UnityJsonFields
    {
        public static void Write(JsonWriter writer, string[] names, float[] values)
        {
            writer.WriteStartObject();
            for (int i = 0; i < names.Length; i++)
            {
                writer.WritePropertyName(names[i]);
                writer.WriteValue(values[i]);
            }
            writer.WriteEndObject();
        }

        /// <summary>Reads an object of named numbers; names not in the object keep their default. Null when the token is null.</summary>
        public static Dictionary<string, float> Read(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType != JsonToken.StartObject)
                throw new JsonSerializationException("Expected an object, got " + reader.TokenType + " at " + reader.Path);
            var values = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            while (reader.Read() && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType != JsonToken.PropertyName) continue;
                string name = (string)reader.Value;
                reader.Read();
                if (reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.Integer)
                    values[name] = Convert.ToSingle(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
                else
                    reader.Skip();
            }
            return values;
        }

        public static float Get(Dictionary<string, float> values, string name, float fallback = 0f)
        {
            return values.TryGetValue(name, out float v) ? v : fallback;
        }
    }
}
