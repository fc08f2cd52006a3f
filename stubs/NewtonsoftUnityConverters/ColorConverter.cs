// Stand-in for Newtonsoft's Unity converters: writes and reads Color as {"r":..,"g":..,"b":..,"a":..}.
using System;
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
    public class ColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(Color);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is Color c))
            {
                writer.WriteNull();
                return;
            }
            UnityJsonFields.Write(writer, new[] { "r", "g", "b", "a" }, new[] { c.r, c.g, c.b, c.a });
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var values = UnityJsonFields.Read(reader);
            if (values == null) return Nullable.GetUnderlyingType(objectType) != null ? null : (object)new Color();
            return new Color(UnityJsonFields.Get(values, "r"), UnityJsonFields.Get(values, "g"), UnityJsonFields.Get(values, "b"), UnityJsonFields.Get(values, "a", 1f));
        }
    }
}
