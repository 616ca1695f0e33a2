// Stand-in for the Unity engine (UnityEngine): Resources (files under one content folder; prefabs handed in by the start program) and TextAsset
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        /// <summary>The content as UTF-8 text (a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }
    }

    /// <summary>
    /// Reads assets from the content folder ContentRoot (stand-in only): a TextAsset from PATH.json, .txt or
    /// .bytes; a ScriptableObject from PATH.json; a Texture2D or Sprite from PATH.png. Art that is asked for as Texture2D or Sprite but has no file
    /// is a blank placeholder, and so is every Material; a missing TextAsset is null. GameObject prefabs are only what the start program
    /// handed in with RegisterPrefab (stand-in only). The same path and type give the same object each time.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes" };

        /// <summary>Stand-in only: the content folder; by default "Resources" next to the program.</summary>
        public static string ContentRoot { get; set; } = DefaultContentRoot();

        private static string DefaultContentRoot() { return Path.Combine(AppContext.BaseDirectory, "Resources"); }

        /// <summary>
        /// Stand-in only: makes <paramref name="prefab"/> the prefab at <paramref name="path"/>. It leaves the
        /// world: it is in no scene, gets no messages and is not found by Find; Instantiate copies it. Build it
        /// while inactive (SetActive(false) before AddComponent) so its scripts get no Awake; it is marked active
        /// here, as a prefab asset is, so its copies start active.
        /// </summary>
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            Engine.MakeAsset(prefab);
            s_Prefabs[Normalize(path)] = prefab;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string key = Normalize(path);
            Type type = systemTypeInstance ?? typeof(Object);

            GameObject prefab;
            if (s_Prefabs.TryGetValue(key, out prefab) && Object.IsAlive(prefab))
            {
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }

            string cacheKey = key + "|" + type.FullName;
            Object cached;
            if (s_Cache.TryGetValue(cacheKey, out cached) && Object.IsAlive(cached)) return cached;

            Object loaded = LoadFile(key, type);
            if (loaded != null) s_Cache[cacheKey] = loaded;
            return loaded;
        }

        private static Object LoadFile(string key, Type type)
        {
            string baseName = Path.Combine(ContentRoot, key.Replace('/', Path.DirectorySeparatorChar));
            string shortName = Path.GetFileName(key);

            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in s_TextExtensions)
                    if (File.Exists(baseName + ext))
                        return new TextAsset(File.ReadAllBytes(baseName + ext)) { name = shortName };

            // A ScriptableObject asset (e.g. a sound's AudioItem) from PATH.json: the JSON of its serialized fields.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(baseName + ".json"))
            {
                Object asset = (Object)Activator.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(baseName + ".json"), asset);
                asset.name = shortName;
                return asset;
            }

            // A material is art with no file here: always a blank placeholder.
            if (type == typeof(Material))
            {
                return new Material { name = shortName };
            }

            bool wantsTexture = type.IsAssignableFrom(typeof(Texture2D));
            bool wantsSprite = type == typeof(Sprite);
            if (!wantsTexture && !wantsSprite) return null;

            string png = baseName + ".png";
            Texture2D texture = null;
            if (File.Exists(png))
            {
                texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(png))) texture = null;
            }
            if (texture == null)
            {
                // Only an explicit request for art gets a placeholder; an untyped Load of a missing file is null.
                if (type == typeof(Object)) return null;
                texture = new Texture2D(2, 2);
            }
            texture.name = shortName;
            if (!wantsSprite) return texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = shortName;
            return sprite;
        }

        private static string Normalize(string path)
        {
            string p = path.Replace('\\', '/').Trim('/');
            string ext = Path.GetExtension(p);
            if (ext == ".png" || ext == ".json" || ext == ".txt" || ext == ".bytes" || ext == ".prefab") p = p.Substring(0, p.Length - ext.Length);
            return p;
        }

        /// <summary>Forgets the loaded assets that nothing holds any more (here: all cached ones are dropped).</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            s_Cache.Clear();
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Reset()
        {
            s_Prefabs.Clear();
            s_Cache.Clear();
        }
    }
}
