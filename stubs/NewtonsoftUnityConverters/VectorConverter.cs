// Stand-in for Newtonsoft's Unity converters: writes and reads Vector2, Vector3 and Vector4 as {"x":..,"y":..,...}.
using System;
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
    public class VectorConverter : JsonConverter
    {
        private static readonly string[] Names = { "x", "y", "z", "w" };

        public override bool CanConvert(Type objectType)
        {
            Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case Vector2 v2: UnityJsonFields.Write(writer, new[] { "x", "y" }, new[] { v2.x, v2.y }); break;
                case Vector3 v3: UnityJsonFields.Write(writer, new[] { "x", "y", "z" }, new[] { v3.x, v3.y, v3.z }); break;
                case Vector4 v4: UnityJsonFields.Write(writer, Names, new[] { v4.x, v4.y, v4.z, v4.w }); break;
                default: writer.WriteNull(); break;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var values = UnityJsonFields.Read(reader);
            Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (values == null) return Nullable.GetUnderlyingType(objectType) != null ? null : Activator.CreateInstance(t);
            float x = UnityJsonFields.Get(values, "x"), y = UnityJsonFields.Get(values, "y");
            if (t == typeof(Vector2)) return new Vector2(x, y);
            if (t == typeof(Vector3)) return new Vector3(x, y, UnityJsonFields.Get(values, "z"));
            return new Vector4(x, y, UnityJsonFields.Get(values, "z"), UnityJsonFields.Get(values, "w"));
        }
    }
}
