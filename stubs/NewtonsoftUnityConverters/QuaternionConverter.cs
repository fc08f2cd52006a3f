// Stand-in for Newtonsoft's Unity converters: writes and reads Quaternion as {"x":..,"y":..,"z":..,"w":..}.
using System;
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
    public class QuaternionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(Quaternion);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is Quaternion q))
            {
                writer.WriteNull();
                return;
            }
            UnityJsonFields.Write(writer, new[] { "x", "y", "z", "w" }, new[] { q.x, q.y, q.z, q.w });
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var values = UnityJsonFields.Read(reader);
            if (values == null) return Nullable.GetUnderlyingType(objectType) != null ? null : (object)Quaternion.identity;
            return new Quaternion(UnityJsonFields.Get(values, "x"), UnityJsonFields.Get(values, "y"), UnityJsonFields.Get(values, "z"), UnityJsonFields.Get(values, "w", 1f));
        }
    }
}
