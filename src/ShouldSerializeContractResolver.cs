/*
 * Contract resolver that leaves the hideFlags member out of serialization for Unity objects,
 * exposed as one shared instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;
using UnityEngine;

namespace VRHands
{


    public class ShouldSerializeContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// One shared instance lets Json.NET reuse the contracts it builds for each type.
        /// </summary>
        private static readonly ShouldSerializeContractResolver _instance = new ShouldSerializeContractResolver();

        public static ShouldSerializeContractResolver Instance
        {
            get
            {
                return _instance;
            }
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // Keeps the default contract and only marks hideFlags as ignored when it belongs to a
            // UnityEngine.Object type.
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            //屏蔽hideFlags
            if (typeof(UnityEngine.Object).IsAssignableFrom(member.DeclaringType) && member.Name.Equals("hideFlags"))
            {
                property.Ignored = true;
            }

            return property;
        }
    }

}
