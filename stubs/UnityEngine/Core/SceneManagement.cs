// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes and their loading (what a scene holds is the start program's part, through SceneManager.SceneContents)
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>A handle to a scene; the scene's state is kept by SceneManager.</summary>
    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }

        public string name
        {
            get { SceneManager.SceneData d = SceneManager.Data(m_Handle); return d != null ? d.Name : null; }
        }

        /// <summary>A scene that is loaded or being loaded.</summary>
        public bool IsValid()
        {
            SceneManager.SceneData d = SceneManager.Data(m_Handle);
            return d != null && !d.Unloaded;
        }
    }

    /// <summary>
    /// Loads finish at the end of the frame after the one that asked for them (LoadScene as well as
    /// LoadSceneAsync). A Single load first unloads every other scene and destroys its objects (the
    /// DontDestroyOnLoad ones stay). Then the new scene is created, SceneContents (stand-in only) is called
    /// with it so the start program can put its objects in (objects created during that call belong to the
    /// new scene), the scene counts as loaded, sceneLoaded fires and the AsyncOperation is done.
    /// </summary>
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public bool IsLoaded;
            public bool Unloaded;
        }

        private sealed class PendingOperation
        {
            public string Name;
            public LoadSceneMode Mode;
            public bool Unload;
            public int UnloadHandle;
            public int RequestFrame;
            public AsyncOperation Operation;
        }

        private const int DontDestroyOnLoadHandle = -1;
        private static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        private static readonly List<int> s_Loaded = new List<int>();
        private static readonly List<PendingOperation> s_Pending = new List<PendingOperation>();
        private static int s_NextHandle = 1;
        private static int s_Active;
        private static int s_Filling;

        /// <summary>Stand-in only: called with each newly loaded scene so the start program can create what it holds.</summary>
        public static Action<Scene> SceneContents;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Reset();
        }

        internal static SceneData Data(int handle)
        {
            SceneData d;
            return s_Scenes.TryGetValue(handle, out d) ? d : null;
        }

        internal static Scene DontDestroyOnLoadScene() { return new Scene(DontDestroyOnLoadHandle); }

        /// <summary>The scene a new root object goes into: the one being filled, else the active scene.</summary>
        internal static Scene SceneForNewObjects()
        {
            return new Scene(s_Filling != 0 ? s_Filling : s_Active);
        }

        private static SceneData NewScene(string name, bool loaded)
        {
            SceneData d = new SceneData { Handle = s_NextHandle++, Name = name, IsLoaded = loaded };
            s_Scenes[d.Handle] = d;
            s_Loaded.Add(d.Handle);
            return d;
        }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = Data(scene.handle);
            if (d == null || !d.IsLoaded || d.Unloaded || d.Handle == DontDestroyOnLoadHandle) return false;
            s_Active = d.Handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (int h in s_Loaded)
                if (s_Scenes[h].Name == name) return new Scene(h);
            return new Scene(0);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Queue(sceneName, mode);
        }

        /// <summary>Null when no loaded scene has that name, or when it is the last one loaded.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (!scene.IsValid()) return null;
            if (s_Loaded.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + sceneName + " is not supported.");
                return null;
            }
            PendingOperation op = new PendingOperation
            {
                Name = sceneName, Unload = true, UnloadHandle = scene.handle,
                RequestFrame = Time.frameCount, Operation = new AsyncOperation()
            };
            s_Pending.Add(op);
            return op.Operation;
        }

        private static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                Debug.LogError("Cannot load a scene without a name.");
                return null;
            }
            PendingOperation op = new PendingOperation
            {
                Name = sceneName, Mode = mode, RequestFrame = Time.frameCount, Operation = new AsyncOperation()
            };
            s_Pending.Add(op);
            return op.Operation;
        }

        /// <summary>End of frame (PlayerLoopRunner): finishes the loads and unloads asked for in an earlier frame.</summary>
        internal static void RunPendingOperations()
        {
            foreach (PendingOperation op in s_Pending.ToArray())
            {
                if (op.RequestFrame >= Time.frameCount) continue;
                s_Pending.Remove(op);
                if (op.Unload) FinishUnload(op);
                else FinishLoad(op);
            }
        }

        private static void FinishLoad(PendingOperation op)
        {
            if (op.Mode == LoadSceneMode.Single)
                foreach (int h in s_Loaded.ToArray()) Unload(h);

            SceneData d = NewScene(op.Name, false);
            Scene scene = new Scene(d.Handle);
            if (op.Mode == LoadSceneMode.Single || Data(s_Active) == null || Data(s_Active).Unloaded) s_Active = d.Handle;
            int previousFilling = s_Filling;
            s_Filling = d.Handle;
            try
            {
                if (SceneContents != null) SceneContents(scene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Filling = previousFilling;
            }
            d.IsLoaded = true;
            if (sceneLoaded != null) sceneLoaded(scene, op.Mode);
            op.Operation.Complete();
        }

        private static void FinishUnload(PendingOperation op)
        {
            SceneData d = Data(op.UnloadHandle);
            if (d != null && !d.Unloaded) Unload(d.Handle);
            op.Operation.Complete();
        }

        private static void Unload(int handle)
        {
            SceneData d = Data(handle);
            Engine.DestroySceneObjects(handle);
            d.IsLoaded = false;
            d.Unloaded = true;
            s_Loaded.Remove(handle);
            if (s_Active == handle) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : 0;
        }

        /// <summary>PlayerLoopRunner.Reset: forgets every scene and hook; an untitled scene is the active one.</summary>
        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            SceneContents = null;
            sceneLoaded = null;
            s_Filling = 0;
            s_Scenes[DontDestroyOnLoadHandle] = new SceneData { Handle = DontDestroyOnLoadHandle, Name = "DontDestroyOnLoad", IsLoaded = true };
            s_Active = NewScene("", true).Handle;
        }
    }
}
