// Stand-in for the Unity engine (UnityEngine): JsonUtility with the engine's field rules, the work handed to Newtonsoft.Json
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads the fields the engine serializes (SerializationRules): public and [SerializeField]
    /// fields of the top object and of nested [Serializable] classes and structs, arrays and lists of them;
    /// enums as numbers; no properties, dictionaries or references to engine Objects. A null string, list
    /// or nested object is written as "", [] or an object with its defaults, as the engine's serializer does.
    /// Reading keeps the values of fields the JSON does not name, and replaces lists and arrays it does.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
            TypeNameHandling = TypeNameHandling.None
        });

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                s_Serializer.Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                    return s_Serializer.Deserialize(reader, type);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        /// <summary>Reads the JSON into the fields of an existing object (also of an engine Object, e.g. a ScriptableObject).</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                s_Serializer.Populate(reader, objectToOverwrite);
        }

        private sealed class EngineContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray
                    || SerializationRules.IsList(objectType))
                    return base.CreateContract(objectType);
                // Every other type is written as an object of its serialized fields; like the engine, a type
                // without a parameterless constructor is still made (its fields then come from the text).
                JsonObjectContract contract = CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                foreach (FieldInfo f in SerializationRules.SerializedFields(objectType))
                    if (!typeof(Object).IsAssignableFrom(f.FieldType)) members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                FieldInfo field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ValueProvider = new EngineValueProvider(field);
                return property;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // A field hidden by one of the same name in a derived class is written once, as the engine does.
                List<JsonProperty> result = new List<JsonProperty>();
                HashSet<string> names = new HashSet<string>();
                IList<JsonProperty> all = base.CreateProperties(type, MemberSerialization.Fields);
                for (int i = all.Count - 1; i >= 0; i--)
                    if (names.Add(all[i].PropertyName)) result.Insert(0, all[i]);
                return result;
            }
        }

        /// <summary>Reads and writes a field; a null is written as the empty value the engine would write.</summary>
        private sealed class EngineValueProvider : IValueProvider
        {
            private readonly FieldInfo m_Field;

            public EngineValueProvider(FieldInfo field) { m_Field = field; }

            public object GetValue(object target)
            {
                object value = m_Field.GetValue(target);
                if (value != null) return value;
                Type t = m_Field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (SerializationRules.IsList(t)) return Activator.CreateInstance(t);
                if (!t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t);
                return null;
            }

            public void SetValue(object target, object value)
            {
                m_Field.SetValue(target, value);
            }
        }
    }
}
