/*
 * Json.NET converter that writes a Quaternion as an object with x, y, z and w, and reads it back
 * from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
namespace VRHands
{
    public class QuaternionConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value writes all four components as zero, not the identity.
            Quaternion tmpQuat = default;
            JObject jobj = new JObject();

            if (value != null)
            {
                tmpQuat = (Quaternion)value;
            }

            jobj.Add("x", tmpQuat.x);
            jobj.Add("y", tmpQuat.y);
            jobj.Add("z", tmpQuat.z);
            jobj.Add("w", tmpQuat.w);
            serializer.Serialize(writer, jobj);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Quaternion tmpQuat = default;

            // A JSON null reads back as a quaternion with all components zero.
            if (reader.TokenType == JsonToken.Null)
                return tmpQuat;

            JObject jobj = serializer.Deserialize<JObject>(reader);
            tmpQuat.x = jobj.Value<float>("x");
            tmpQuat.y = jobj.Value<float>("y");
            tmpQuat.z = jobj.Value<float>("z");
            tmpQuat.w = jobj.Value<float>("w");

            return tmpQuat;
        }

        /// <summary>
        /// Matches only the exact Quaternion type, not its nullable form.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Quaternion);
        }
    }
}
