/*
 * Reads the file through the base class and deserializes it with its own settings: type names
 * where needed and reference loops skipped. It has none of the Unity converters or the contract
 * resolver from JsonUtils. Failures are logged and give back default or null.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace VRHands
{
    public class NewtonJsonReader : JsonReaderBase
    {
        public NewtonJsonReader(string fullPath) : base(fullPath)
        {
        }
        JsonSerializerSettings settings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling=ReferenceLoopHandling.Ignore
        };
        public T ReadObject<T>()
        {
            string jsonStr = ReadJsonStr();
            T tmpT = default;
            try
            {
                
                tmpT = JsonConvert.DeserializeObject<T>(jsonStr,settings);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
            return tmpT;
        }

        /// <summary>
        /// With no target type, Json.NET returns its own token objects for JSON objects and arrays.
        /// </summary>
        public object Read()
        {
            string jsonStr = ReadJsonStr();
            object tmp = null;
            try
            {
                tmp = JsonConvert.DeserializeObject(jsonStr,settings);
                
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
            return tmp;
        }
    }
}
