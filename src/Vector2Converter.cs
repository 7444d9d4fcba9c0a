/*
 * Json.NET converter that writes a Vector2 as an object with x and y, and reads it back from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace VRHands
{
    public class Vector2Converter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value writes zero for both components.
            Vector2 tmpV = Vector2.zero;
            JObject jobj = new JObject();

            if (value != null)
            {
                tmpV = (Vector2)value;
            }

            jobj.Add("x", tmpV.x);
            jobj.Add("y", tmpV.y);
            serializer.Serialize(writer, jobj);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Vector2 tmpV = default;

            // A JSON null reads back as the zero vector.
            if (reader.TokenType == JsonToken.Null)
                return tmpV;
            JObject jobj = serializer.Deserialize<JObject>(reader);
            tmpV.x = jobj.Value<float>("x");
            tmpV.y = jobj.Value<float>("y");

            return tmpV;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2);
        }
    }
}
