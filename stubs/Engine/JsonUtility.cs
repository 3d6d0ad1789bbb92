// Stand-in for the engine's JsonUtility: JSON over the fields the engine serializes (public or
// [SerializeField], not [NonSerialized], static or readonly), with arrays, lists, nested [Serializable]
// types and enums as numbers. Properties are never written. Null strings and arrays are written as
// "" and [] like the engine; references to engine objects are left out.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldContractResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Error,
            FloatParseHandling = FloatParseHandling.Double
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            try
            {
                var token = Newtonsoft.Json.Linq.JToken.Parse(json);
                if (token.Type != Newtonsoft.Json.Linq.JTokenType.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                return token.ToObject(type, JsonSerializer.Create(s_Settings));
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        sealed class FieldContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var types = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    types.Insert(0, t);
                foreach (Type t in types)
                {
                    var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (FieldInfo f in t.GetFields(flags))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                            continue;
                        if (typeof(Object).IsAssignableFrom(ElementType(f.FieldType)))
                            continue;
                        // Field types are not checked for [Serializable] here, so a nested class
                        // without that attribute, or a Dictionary, is still written and read;
                        // Unity's serializer leaves such fields out.
                        members.Add(f);
                    }
                }
                return members;
            }

            static Type ElementType(Type t)
            {
                if (t.IsArray)
                    return t.GetElementType();
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return t.GetGenericArguments()[0];
                return t;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                Type ft = ((FieldInfo)member).FieldType;
                // Only strings, arrays and lists turn from null into empty values; a null field of
                // a nested class type is written as null here, while Unity writes a default
                // instance of that class.
                if (ft == typeof(string) || ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                    p.ValueProvider = new NullAsEmpty(p.ValueProvider, ft);
                return p;
            }
        }

        // Writes a null string, array or list as an empty one.
        sealed class NullAsEmpty : IValueProvider
        {
            readonly IValueProvider m_Inner;
            readonly Type m_Type;

            public NullAsEmpty(IValueProvider inner, Type type)
            {
                m_Inner = inner;
                m_Type = type;
            }

            public object GetValue(object target)
            {
                object v = m_Inner.GetValue(target);
                if (v != null)
                    return v;
                if (m_Type == typeof(string))
                    return "";
                if (m_Type.IsArray)
                    return Array.CreateInstance(m_Type.GetElementType(), 0);
                return Activator.CreateInstance(m_Type);
            }

            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
        }
    }
}
