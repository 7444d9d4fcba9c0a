/*
 * Json.NET converter that writes a Vector3 as an object with x, y and z, and reads it back from
 * one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
namespace VRHands
{
    public class Vector3Converter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value writes zero for all three components.
            Vector3 tmpV = Vector3.zero;
            JObject jobj = new JObject();

            if (value != null)
            {
                tmpV = (Vector3)value;
            }

            jobj.Add("x", tmpV.x);
            jobj.Add("y", tmpV.y);
            jobj.Add("z", tmpV.z);
            serializer.Serialize(writer, jobj);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Vector3 tmpV = default;

            // A JSON null reads back as the zero vector.
            if (reader.TokenType == JsonToken.Null)
                return tmpV;
            JObject jobj = serializer.Deserialize<JObject>(reader);
            tmpV.x = jobj.Value<float>("x");
            tmpV.y = jobj.Value<float>("y");
            tmpV.z = jobj.Value<float>("z");

            return tmpV;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector3);
        }
    }
}
