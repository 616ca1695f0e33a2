// Stand-in for the Unity engine (UnityEngine): the serializer's field rules, shared by Instantiate, new scripts' field defaults and JsonUtility
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Which fields the engine serializes: instance fields that are public or carry [SerializeField], are not
    /// [NonSerialized], readonly or const, and whose type it can hold (primitives, enums, strings, engine
    /// Objects, [Serializable] classes and structs, the engine's own value types, and arrays or Lists of these).
    /// Dictionaries, interfaces, delegates and properties are not serialized.
    /// </summary>
    internal static class SerializationRules
    {
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of the type and its bases (engine base classes excluded).</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            result = list.ToArray();
            s_Fields[type] = result;
            return result;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (IsList(t)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableCustom(t);
        }

        private static bool IsSerializableElement(Type t)
        {
            if (t.IsArray || IsList(t)) return false;
            return IsSerializableType(t);
        }

        /// <summary>A class or struct whose fields the serializer writes: [Serializable] or one of the engine's own value types.</summary>
        internal static bool IsSerializableCustom(Type t)
        {
            if (t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            if (t.IsAbstract) return false;
            if (t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal))
                return t.IsValueType || t.IsSerializable;
            return t.IsSerializable && t.Namespace != "System" && t.Assembly != typeof(object).Assembly;
        }

        internal static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>
        /// Gives the empty serialized fields of a new script what the engine's loading gives them: empty strings,
        /// arrays and lists, and new instances of serializable classes. References to engine Objects stay null.
        /// </summary>
        internal static void FillDefaults(object target)
        {
            FillDefaults(target, 0);
        }

        private static void FillDefaults(object target, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    value = DefaultFor(t, depth);
                    if (value == null) continue;
                    f.SetValue(target, value);
                }
                if (!t.IsValueType && !(value is string) && !(value is IList) && IsSerializableCustom(t))
                    FillDefaults(value, depth + 1);
                else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && IsSerializableCustom(t) && t.Assembly != typeof(Object).Assembly)
                {
                    object boxed = value;
                    FillDefaults(boxed, depth + 1);
                    f.SetValue(target, boxed);
                }
            }
        }

        private static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            if (!t.IsValueType && IsSerializableCustom(t) && depth < MaxDepth && t.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(t);
            return null;
        }
    }
}
