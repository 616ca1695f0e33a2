// Stand-in for the Unity engine (UnityEngine): the runtime behind the object model (registry, messages, activation, destroy)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every live GameObject and MonoBehaviour, delivers the messages the engine sends by name
    /// (found by reflection, public or not, on the script's class or its bases) and carries out destroys.
    /// </summary>
    internal static class Engine
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();

        // While above zero (Instantiate builds a copy), new components get no Awake/OnEnable yet.
        internal static int s_SuppressActivation;

        internal sealed class Messages
        {
            /// <summary>
            /// Only these ten messages are looked up here. Any other message Unity sends by name,
            /// such as OnApplicationFocus or the collision and trigger messages, is never found or
            /// delivered.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
            public MethodInfo OnApplicationPause, OnApplicationQuit;
        }

        internal static Messages MessagesOf(Type type)
        {
            Messages m;
            if (s_Messages.TryGetValue(type, out m)) return m;
            m = new Messages();
            m.Awake = Find(type, "Awake", Type.EmptyTypes);
            m.OnEnable = Find(type, "OnEnable", Type.EmptyTypes);
            m.Start = Find(type, "Start", Type.EmptyTypes);
            m.Update = Find(type, "Update", Type.EmptyTypes);
            m.LateUpdate = Find(type, "LateUpdate", Type.EmptyTypes);
            m.FixedUpdate = Find(type, "FixedUpdate", Type.EmptyTypes);
            m.OnDisable = Find(type, "OnDisable", Type.EmptyTypes);
            m.OnDestroy = Find(type, "OnDestroy", Type.EmptyTypes);
            m.OnApplicationPause = Find(type, "OnApplicationPause", new[] { typeof(bool) });
            m.OnApplicationQuit = Find(type, "OnApplicationQuit", Type.EmptyTypes);
            s_Messages[type] = m;
            return m;
        }

        private static MethodInfo Find(Type type, string name, Type[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo mi = t.GetMethod(name, flags, null, args, null);
                if (mi != null) return mi;
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged (as the engine does) and the caller goes on.</summary>
        internal static object Send(MonoBehaviour target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go) { s_GameObjects.Add(go); }

        internal static void Track(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static GameObject[] AllGameObjects()
        {
            List<GameObject> live = new List<GameObject>(s_GameObjects.Count);
            foreach (GameObject go in s_GameObjects) if (!go.m_Destroyed && !go.IsAssetTree) live.Add(go);
            return live.ToArray();
        }

        /// <summary>Live objects of the type on objects active in the hierarchy (GameObjects or components).</summary>
        internal static IEnumerable<Object> FindObjects(Type type, bool firstOnly)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- components ----

        internal static Component AddComponent(GameObject go, Type type, bool deliver)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent asks for a type that is not a Component: " + type);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) ReplaceTransform(go, new RectTransform());
                return go.m_Transform;
            }
            if (type.IsAbstract)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0, deliver);

            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                SerializationRules.FillDefaults(mb);
                s_Behaviours.Add(mb);
                if (deliver && s_SuppressActivation == 0 && go.m_ActiveDelivered) Activate(mb);
            }
            return c;
        }

        internal static void ReplaceTransform(GameObject go, Transform replacement)
        {
            Transform old = go.m_Transform;
            replacement.m_GameObject = go;
            replacement.CopyFrom(old);
            replacement.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = replacement;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = replacement;
                replacement.m_Children.Add(child);
            }
            old.m_Children.Clear();
            go.m_Components[go.m_Components.IndexOf(old)] = replacement;
            go.m_Transform = replacement;
            old.m_Destroyed = true;
        }

        // ---- activation ----

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, MessagesOf(mb.GetType()).Awake);
            }
            if (!mb.m_Destroyed && mb.enabled && !mb.m_EnableDelivered && mb.m_GameObject.m_ActiveDelivered)
            {
                mb.m_EnableDelivered = true;
                Send(mb, MessagesOf(mb.GetType()).OnEnable);
                QueueStart(mb);
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_EnableDelivered)
            {
                mb.m_EnableDelivered = false;
                Send(mb, MessagesOf(mb.GetType()).OnDisable);
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_StartQueue.Add(mb);
        }

        /// <summary>After SetActive or SetParent: delivers the messages to every object whose activeInHierarchy changed.</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if (s_SuppressActivation > 0 || go.m_Destroyed) return;
            bool now = go.activeInHierarchy && !go.IsAssetTree;
            if (now == go.m_ActiveDelivered) return;
            go.m_ActiveDelivered = now;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                if (now)
                {
                    if (go.m_ActiveDelivered) Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                    CoroutineScheduler.StopAll(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                RefreshActivation(child.m_GameObject);
        }

        /// <summary>After a MonoBehaviour's enabled changed.</summary>
        internal static void RefreshEnabled(MonoBehaviour mb)
        {
            if (mb.m_GameObject == null || !mb.m_GameObject.m_ActiveDelivered || !mb.m_Awoken) return;
            if (mb.enabled) Activate(mb);
            else Deactivate(mb);
        }

        // ---- the frame's phases (called by PlayerLoopRunner) ----

        internal static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_EnableDelivered) continue;
                    mb.m_Started = true;
                    IEnumerator routine = Send(mb, MessagesOf(mb.GetType()).Start) as IEnumerator;
                    if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) CoroutineScheduler.Start(mb, routine);
                }
            }
        }

        /// <summary>Sends the message to every started, enabled script on an active object, in creation order.</summary>
        internal static void Broadcast(Func<Messages, MethodInfo> pick, bool needsStarted, params object[] args)
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            // Scripts are called in creation order alone; Unity follows the project's script
            // execution order and DefaultExecutionOrder, and otherwise gives no fixed order.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_EnableDelivered) continue;
                if (needsStarted && !mb.m_Started) continue;
                MethodInfo method = pick(MessagesOf(mb.GetType()));
                if (method != null) Send(mb, method, args);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        /// <summary>End of frame: carries out every destroy that is due (including ones asked for meanwhile).</summary>
        internal static void RunPendingDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                {
                    KeyValuePair<Object, float> entry = s_DestroyQueue[i];
                    if (entry.Value > Time.time) continue;
                    s_DestroyQueue.RemoveAt(i);
                    i--;
                    if (!entry.Key.m_Destroyed) DestroyNow(entry.Key);
                    any = true;
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) SendDestroyMessages(mb);
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            Collect(root, tree);
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed) continue;
                    Deactivate(mb);
                    CoroutineScheduler.StopAll(mb);
                }
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed && mb.m_Awoken) Send(mb, MessagesOf(mb.GetType()).OnDestroy);
                }
            Transform parent = root.m_Transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(root.m_Transform);
            root.m_Transform.m_Parent = null;
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
                go.m_ActiveDelivered = false;
                s_GameObjects.Remove(go);
            }
        }

        private static void SendDestroyMessages(MonoBehaviour mb)
        {
            Deactivate(mb);
            CoroutineScheduler.StopAll(mb);
            if (mb.m_Awoken) Send(mb, MessagesOf(mb.GetType()).OnDestroy);
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) Collect(child.m_GameObject, into);
        }

        /// <summary>Destroys, right away, every root object of the scene and its children.</summary>
        internal static void DestroySceneObjects(int sceneHandle)
        {
            foreach (GameObject go in AllGameObjects())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == sceneHandle) DestroyNow(go);
        }

        /// <summary>Resources.RegisterPrefab: takes the object out of the world and marks it active, as a prefab asset is.</summary>
        internal static void MakeAsset(GameObject prefab)
        {
            if (prefab.m_Transform.m_Parent != null) prefab.m_Transform.SetParent(null, true);
            prefab.m_IsAsset = true;
            prefab.m_Scene = 0;
            prefab.SetActiveSilently(true);
            RefreshActivation(prefab);
        }

        /// <summary>Destroys everything and forgets all state (PlayerLoopRunner.Reset).</summary>
        internal static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
            s_SuppressActivation = 0;
        }
    }
}
