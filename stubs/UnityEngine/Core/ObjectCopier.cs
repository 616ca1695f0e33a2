// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate does (copies an object tree with its components)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate of a GameObject or Component copies the whole tree of the GameObject: every child, every
    /// component, the transforms' values, and the scripts' serialized fields (see SerializationRules). A
    /// reference that points at an object or component inside the copied tree is pointed at its copy; other
    /// references are kept. Serializable plain classes, arrays and lists are copied by value, as the engine's
    /// serializer does. The stand-in's own engine components have all their fields copied. Awake and OnEnable
    /// run on the copy once it is complete. Other Objects (materials, textures, scriptable objects) are cloned.
    /// </summary>
    internal static class ObjectCopier
    {
        private const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null) sourceGo = sourceComponent.m_GameObject;
            if (sourceGo == null) return CloneAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy;
            Engine.s_SuppressActivation++;
            try
            {
                copy = CopyTree(sourceGo, map);
                copy.name = sourceGo.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    Component from = pair.Key as Component;
                    if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                }

                Transform t = copy.m_Transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent != null)
                {
                    if (worldSpace)
                    {
                        t.SetParent(parent, false);
                        t.position = sourceGo.m_Transform.position;
                        t.rotation = sourceGo.m_Transform.rotation;
                    }
                    else t.SetParent(parent, false);
                }
            }
            finally
            {
                Engine.s_SuppressActivation--;
            }
            Engine.RefreshActivation(copy);

            if (sourceComponent != null) return map[sourceComponent];
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.m_ActiveDelivered = false;
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (source.m_Transform is RectTransform) Engine.ReplaceTransform(copy, new RectTransform());
            copy.m_Transform.CopyFrom(source.m_Transform);
            map[source.m_Transform] = copy.m_Transform;

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_GameObject = copy;
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                GameObject childCopy = CopyTree(child.m_GameObject, map);
                childCopy.m_Transform.SetParent(copy.m_Transform, false);
            }
            copy.SetActiveSilently(source.activeSelf);
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            Behaviour fb = from as Behaviour;
            if (fb != null) ((Behaviour)to).SetEnabledSilently(fb.enabled);
            MonoBehaviour mb = to as MonoBehaviour;
            if (mb != null)
            {
                Engine.Track(mb);
                foreach (FieldInfo f in SerializationRules.SerializedFields(from.GetType()))
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, 0));
            }
            else
            {
                // The stand-in's own components keep their state in plain fields: copy them all.
                for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly) f.SetValue(to, CopyShallow(f.GetValue(from), map));
            }
        }

        /// <summary>A serialized value copied as the serializer would: Object references remapped, the rest by value.</summary>
        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the copy in this stub. Unity's serializer does otherwise:
            // a null field of a serializable class becomes a new instance with default values, and
            // a null array or list becomes an empty one.
            if (value == null) return null;
            Object obj = value as Object;
            if (obj != null) return Remap(obj, map);
            if (value is string || declared.IsPrimitive || declared.IsEnum) return value;
            if (depth > MaxDepth) return null;
            Array array = value as Array;
            if (array != null)
            {
                Type element = array.GetType().GetElementType();
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1), i);
                return result;
            }
            if (SerializationRules.IsList(value.GetType()))
            {
                Type element = value.GetType().GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value) list.Add(CopyValue(item, element, map, depth + 1));
                return list;
            }
            Type type = value.GetType();
            if (type.IsValueType && (type.IsPrimitive || type.Assembly == typeof(Object).Assembly)) return value;
            if (!SerializationRules.IsSerializableCustom(type)) return value;
            object copy = type.IsValueType ? Activator.CreateInstance(type) : CreateUninitialized(type);
            foreach (FieldInfo f in SerializationRules.SerializedFields(type))
                f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
            return copy;
        }

        private static object CreateUninitialized(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object CopyShallow(object value, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            if (obj != null) return Remap(obj, map);
            Array array = value as Array;
            if (array != null)
            {
                Array result = (Array)array.Clone();
                for (int i = 0; i < result.Length; i++)
                {
                    Object item = result.GetValue(i) as Object;
                    if (item != null) result.SetValue(Remap(item, map), i);
                }
                return result;
            }
            if (value != null && SerializationRules.IsList(value.GetType()))
            {
                IList list = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in (IList)value) list.Add(item is Object ? Remap((Object)item, map) : item);
                return list;
            }
            return value;
        }

        private static Object Remap(Object obj, Dictionary<Object, Object> map)
        {
            Object mapped;
            return map.TryGetValue(obj, out mapped) ? mapped : obj;
        }

        /// <summary>A material, texture, scriptable object or other asset: a new object with the same field values;
        /// collections are copied so the clone can change without changing the original.</summary>
        private static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            Object copy = (Object)CreateUninitialized(type);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly) continue; // the game's own fields: serialized ones below
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CloneCollection(f.GetValue(original)));
            }
            foreach (FieldInfo f in SerializationRules.SerializedFields(type))
                if (f.DeclaringType.Assembly != typeof(Object).Assembly)
                    f.SetValue(copy, CopyValue(f.GetValue(original), f.FieldType, new Dictionary<Object, Object>(), 0));
            copy.AssignNewInstanceId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static object CloneCollection(object value)
        {
            if (value == null || value is string || value is Object) return value;
            Array array = value as Array;
            if (array != null) return array.Clone();
            Type type = value.GetType();
            if (type.IsGenericType)
            {
                Type def = type.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
                    return Activator.CreateInstance(type, value);
            }
            return value;
        }
    }
}
