// Stand-in for the Unity engine (UnityEngine): the asset bundle cache list (Caching, Cache, Hash128); folders only, nothing is ever downloaded into them
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct Hash128
    {
        private readonly ulong m_U64_0;
        private readonly ulong m_U64_1;

        public override string ToString() { return m_U64_0.ToString("x16") + m_U64_1.ToString("x16"); }
    }

    /// <summary>A cache folder in the Caching list; valid while it is in the list.</summary>
    public struct Cache
    {
        private readonly int m_Handle;

        internal Cache(int handle) { m_Handle = handle; }

        internal int handle { get { return m_Handle; } }

        public bool valid { get { return Caching.IndexOf(m_Handle) >= 0; } }

        public string path { get { return Caching.PathOf(m_Handle); } }
    }

    /// <summary>
    /// The ordered list of cache folders; the first one starts as "Cache" under Application.persistentDataPath.
    /// No bundle is downloaded here, so no cached version is ever listed.
    /// </summary>
    public static class Caching
    {
        private static readonly List<KeyValuePair<int, string>> s_Caches = new List<KeyValuePair<int, string>>();
        private static int s_NextHandle = 1;
        private static int s_WriteHandle;

        private static void EnsureDefault()
        {
            if (s_Caches.Count > 0) return;
            s_WriteHandle = Add(Path.Combine(Application.persistentDataPath, "Cache"));
        }

        private static int Add(string path)
        {
            int handle = s_NextHandle++;
            s_Caches.Add(new KeyValuePair<int, string>(handle, path));
            return handle;
        }

        internal static int IndexOf(int handle)
        {
            for (int i = 0; i < s_Caches.Count; i++) if (s_Caches[i].Key == handle) return i;
            return -1;
        }

        internal static string PathOf(int handle)
        {
            int i = IndexOf(handle);
            return i >= 0 ? s_Caches[i].Value : null;
        }

        public static int cacheCount
        {
            get { EnsureDefault(); return s_Caches.Count; }
        }

        public static Cache currentCacheForWriting
        {
            get { EnsureDefault(); return new Cache(s_WriteHandle); }
            set
            {
                if (!value.valid) throw new ArgumentException("The cache to write to is not in the cache list.");
                s_WriteHandle = value.handle;
            }
        }

        /// <summary>Adds an existing folder to the end of the list.</summary>
        public static Cache AddCache(string cachePath)
        {
            EnsureDefault();
            if (!Directory.Exists(cachePath)) throw new ArgumentException("The cache folder does not exist: " + cachePath);
            foreach (KeyValuePair<int, string> c in s_Caches)
                if (SamePath(c.Value, cachePath)) throw new InvalidOperationException("The cache is already in the list: " + cachePath);
            return new Cache(Add(cachePath));
        }

        /// <summary>The listed cache at the folder, or an invalid one.</summary>
        public static Cache GetCacheByPath(string cachePath)
        {
            EnsureDefault();
            foreach (KeyValuePair<int, string> c in s_Caches)
                if (SamePath(c.Value, cachePath)) return new Cache(c.Key);
            return new Cache(0);
        }

        public static Cache GetCacheAt(int cacheIndex)
        {
            EnsureDefault();
            if (cacheIndex < 0 || cacheIndex >= s_Caches.Count) throw new ArgumentOutOfRangeException("cacheIndex");
            return new Cache(s_Caches[cacheIndex].Key);
        }

        public static void MoveCacheBefore(Cache src, Cache dst)
        {
            EnsureDefault();
            int from = IndexOf(src.handle);
            if (from < 0) throw new ArgumentException("The cache to move is not in the cache list.");
            if (src.handle == dst.handle) return;
            KeyValuePair<int, string> entry = s_Caches[from];
            s_Caches.RemoveAt(from);
            int to = IndexOf(dst.handle);
            if (to < 0) s_Caches.Add(entry);
            else s_Caches.Insert(to, entry);
        }

        public static void GetAllCachePaths(List<string> cachePaths)
        {
            EnsureDefault();
            cachePaths.Clear();
            foreach (KeyValuePair<int, string> c in s_Caches) cachePaths.Add(c.Value);
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
        }

        private static bool SamePath(string a, string b)
        {
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal);
        }
    }
}
