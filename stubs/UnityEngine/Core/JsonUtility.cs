// Stand-in for UnityEngine.JsonUtility: not the engine; only what the game calls.
// Handed on to Newtonsoft.Json, writing fields as Unity's serializer does (public and [SerializeField]
// ones, not properties, not [NonSerialized]).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var chain = new Stack<Type>();
                for (Type t = type; t != null && !Cloner.IsCore(t); t = t.BaseType) chain.Push(t);
                var members = new List<MemberInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                // Fields that hold a UnityEngine.Object are left out here. Unity's ToJson writes
                // them as an instance ID.
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(flags))
                        if (Cloner.IsSerializedField(f) && !typeof(Object).IsAssignableFrom(f.FieldType)) members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }
}
