// Stand-in for the Unity engine's JsonUtility, handing on to Newtonsoft.Json with Unity's serializer rules:
// only fields (public, or [SerializeField]; not [NonSerialized], static or readonly), of the types Unity
// serializes (no dictionaries, no properties; classes and structs only when [Serializable]). Writing puts ""
// for a null string, [] for a null list and a default object for a null class; reading ignores unknown keys
// and leaves fields whose keys are missing as they were.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.None,
            TypeNameHandling = TypeNameHandling.None,
        };

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            UnityContractResolver.t_Depth = 0;
            // A top-level array, list or simple value is written here by Newtonsoft as a JSON
            // array or a bare value, whereas Unity's ToJson writes "{}" for these.
            return JsonConvert.SerializeObject(obj, Formatting.None, s_Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            JToken token;
            try { token = JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (token.Type != JTokenType.Object) throw new ArgumentException("JSON must represent an object type.");
            KeepExactKeys(token, type);
            var serializer = JsonSerializer.Create(s_Settings);
            // A value of the wrong kind for its field leaves the field as it was, as in Unity.
            serializer.Error += (sender, e) => e.ErrorContext.Handled = true;
            return token.ToObject(type, serializer);
        }

        /// <summary>Drops the keys that name no serialized field exactly (Unity matches names case-sensitively, Newtonsoft doesn't).</summary>
        static void KeepExactKeys(JToken token, Type type)
        {
            switch (s_Settings.ContractResolver.ResolveContract(type))
            {
                case JsonObjectContract contract when token is JObject obj:
                    foreach (var key in obj.Properties().ToList())
                    {
                        var property = contract.Properties.FirstOrDefault(p => p.PropertyName == key.Name);
                        if (property == null) key.Remove();
                        else KeepExactKeys(key.Value, property.PropertyType);
                    }
                    break;
                case JsonArrayContract array when token is JArray items && array.CollectionItemType != null:
                    foreach (var item in items) KeepExactKeys(item, array.CollectionItemType);
                    break;
            }
        }

        /// <summary>Unity's serializer rules as Newtonsoft contracts.</summary>
        sealed class UnityContractResolver : DefaultContractResolver
        {
            const int DepthLimit = 10;
            [ThreadStatic] internal static int t_Depth;

            static readonly Type[] s_Simple =
            {
                typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
                typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(char), typeof(string),
            };

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.OnSerializingCallbacks.Add((o, c) => t_Depth++);
                contract.OnSerializedCallbacks.Add((o, c) => t_Depth--);
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var properties = new List<JsonProperty>();
                foreach (var t in chain)
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerializedField(field) || properties.Any(p => p.PropertyName == field.Name)) continue;
                        var property = CreateProperty(field, MemberSerialization.Fields);
                        property.PropertyName = field.Name;
                        property.Readable = true;
                        property.Writable = true;
                        property.ValueProvider = new DefaultingValueProvider(property.ValueProvider, field.FieldType);
                        properties.Add(property);
                    }
                return properties;
            }

            static bool IsSerializedField(FieldInfo field)
            {
                if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) return false;
                return IsSerializedType(field.FieldType, true);
            }

            /// <summary>Whether Unity serializes a field of this type (a list or array only of other types).</summary>
            static bool IsSerializedType(Type type, bool allowList)
            {
                if (type.IsEnum || s_Simple.Contains(type)) return true;
                if (allowList && type.IsArray && type.GetArrayRank() == 1) return IsSerializedType(type.GetElementType(), false);
                if (allowList && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializedType(type.GetGenericArguments()[0], false);
                if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return false;
                // Fields that hold a Unity Object are left out here, whereas Unity writes them as
                // an object with an instanceID key.
                return IsSerializableObject(type);
            }

            /// <summary>A class or struct of the app's own that Unity serializes field by field.</summary>
            static bool IsSerializableObject(Type type) =>
                (type.IsClass || type.IsValueType && !type.IsPrimitive && !type.IsEnum)
                && !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(Object).IsAssignableFrom(type)
                && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly
                && type.IsSerializable;

            /// <summary>Writes a null string, list or [Serializable] class as Unity does: "", [], a default object.</summary>
            sealed class DefaultingValueProvider : IValueProvider
            {
                readonly IValueProvider m_Inner;
                readonly Type m_Type;
                internal DefaultingValueProvider(IValueProvider inner, Type type) { m_Inner = inner; m_Type = type; }

                public void SetValue(object target, object value) => m_Inner.SetValue(target, value);

                public object GetValue(object target)
                {
                    var value = m_Inner.GetValue(target);
                    if (value != null) return value;
                    if (m_Type == typeof(string)) return "";
                    if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
                    if (m_Type.IsGenericType && m_Type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(m_Type);
                    if (m_Type.IsClass && t_Depth < DepthLimit)
                    {
                        try { return Activator.CreateInstance(m_Type, true); }
                        catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(m_Type); }
                    }
                    return null;
                }
            }
        }
    }
}
