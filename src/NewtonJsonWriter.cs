/*
 * Serializes an object as indented JSON and writes it through the base class, using the same
 * type-name and loop settings as NewtonJsonReader.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace VRHands
{
    public class NewtonJsonWriter : JsonWriterBase
    {
        public NewtonJsonWriter(string fullPath) : base(fullPath)
        {
        }
        public void Write(object obj)
        {
            string jsonStr=string.Empty;
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling=ReferenceLoopHandling.Ignore
            };
            try
            {
                jsonStr = JsonConvert.SerializeObject(obj, Formatting.Indented,settings);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                // A serialization failure returns before writing, leaving any existing file
                // untouched.
                return;
            }
            WriteToFile(jsonStr);
        }
    }
}
