/*
 * Serializes and deserializes objects with Json.NET through shared default settings: type names
 * written only where needed, converters for Unity vectors and quaternions, reference loops
 * skipped, and hideFlags left out. Each method uses those settings when none are passed and
 * swallows every exception, giving back an empty string, a default value, null or the unchanged
 * target. Failures are logged only when running in the Windows editor.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace VRHands
{
    public static class JsonUtils
    {
        /// <summary>
        /// Used whenever a caller passes no settings, so any change here affects all of them.
        /// </summary>
        public static JsonSerializerSettings DefaultSettings;

        static JsonUtils()
        {
            DefaultSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Converters = new System.Collections.Generic.List<JsonConverter>()
                {
                    new Vector2Converter(),
                    new Vector3Converter(),
                    new QuaternionConverter()
                },
                ReferenceLoopHandling=ReferenceLoopHandling.Ignore,
                ContractResolver = ShouldSerializeContractResolver.Instance
            };
        }

        /// <summary>
        /// Output is indented; an empty string comes back on failure.
        /// </summary>
        public static string ToJsonString<T>(T t, JsonSerializerSettings setting = null)
        {
            if (setting == null)
            {
                setting = DefaultSettings;
            }

            string str = string.Empty;
            try
            {
                str = JsonConvert.SerializeObject(t, Formatting.Indented, setting);
            }
            catch (System.Exception e)
            {
                // Outside the Windows editor a failure leaves no trace beyond the returned value.
                if (Application.platform == RuntimePlatform.WindowsEditor)
                    Debug.LogError(e);
            }
            return str;
        }

        public static T FromJsonString<T>(string s, JsonSerializerSettings setting = null)
        {
            if (setting == null)
            {
                setting = DefaultSettings;
            }

            T obj = default(T);
            try
            {
                obj = JsonConvert.DeserializeObject<T>(s, setting);
            }
            catch (System.Exception e)
            {
                if (Application.platform == RuntimePlatform.WindowsEditor)
                    Debug.LogError(e);
            }

            return obj;
        }

        public static object FromJsonString(string s, System.Type type, JsonSerializerSettings setting = null)
        {
            if (setting == null)
            {
                setting = DefaultSettings;
            }

            object obj = null;
            try
            {
                obj = JsonConvert.DeserializeObject(s, type, setting);
            }
            catch (System.Exception e)
            {
                if (Application.platform == RuntimePlatform.WindowsEditor)
                    Debug.LogError(e);
            }

            return obj;
        }

        /// <summary>
        /// Fills the given object in place and returns that same object, also when the parse fails.
        /// </summary>
        public static object FromJsonStringByPopulate(string s, object target, JsonSerializerSettings setting = null)
        {
            if (setting == null)
            {
                setting = DefaultSettings;
            }

            try
            {
                JsonConvert.PopulateObject(s, target, setting);
            }
            catch (System.Exception e)
            {
                if (Application.platform == RuntimePlatform.WindowsEditor)
                    Debug.LogError(e);
            }

            return target;
        }
    }
}
