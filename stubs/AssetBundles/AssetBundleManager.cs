// Stand-in for the AssetBundleManager plug-in (AssetBundles): no real bundles and no downloads; every bundle counts as already there, its assets are read from the Resources content folder, and a scene "in a bundle" loads through SceneManager.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    /// <summary>
    /// The bundle set is local: the content folder of Resources (Resources.ContentRoot). An asset
    /// named A in bundle B is the resource "B/A", or else the resource "A". Nothing is downloaded
    /// and no bundle is held in memory, so there is nothing to unload.
    /// </summary>
    public static class AssetBundleManager
    {
        /// <summary>Seconds a download may take. Kept only: nothing is downloaded.</summary>
        public static int Timeout { get; set; }

        /// <summary>The data version the bundles belong to (the cache it would download into).</summary>
        public static string DataVersion { get; set; }

        /// <summary>Does nothing: the bundles are the content folder.</summary>
        public static void SetSourceAssetBundleDirectory(string relativePath)
        {
        }

        /// <summary>Does nothing: there is no network, so nothing is fetched from it.</summary>
        public static void SetSourceAssetBundleURL(string absolutePath)
        {
        }

        /// <summary>
        /// Reads the bundle manifest. The bundle set is the local content folder, which needs no
        /// manifest download, so this finishes after a frame without error.
        /// </summary>
        public static AssetBundleLoadManifestOperation Initialize()
        {
            return new AssetBundleLoadManifestOperation();
        }

        /// <summary>
        /// Every bundle is already there, so there is nothing to download or process: returns null
        /// (the caller counts the bundle as already up to date).
        /// </summary>
        public static AssetBundleLoadOperation LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest, bool isSticky)
        {
            return null;
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type, bool isSticky = false)
        {
            return new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
        }

        public static AssetBundleLoadLevelBaseOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            return new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
        }

        /// <summary>No bundle is held in memory: nothing to unload.</summary>
        public static void UnloadAssetBundle(string assetBundleName)
        {
        }

        /// <summary>No bundle is held in memory: nothing to unload.</summary>
        public static void UnloadUnusedBundles()
        {
        }

        /// <summary>No bundle is held in memory: nothing to unload.</summary>
        public static void ForceUnloadAllBundles()
        {
        }

        /// <summary>Downloads in progress: never any.</summary>
        public static int GetCurrentDownloadCount()
        {
            return 0;
        }

        /// <summary>Share of the current downloads done, 0 to 1: with none running, all is done.</summary>
        public static float DownloadProgressFromSnapshot()
        {
            return 1f;
        }
    }

    /// <summary>A bundle download. None is ever made here: every bundle is local.</summary>
    public abstract class AssetBundleDownloadOperation : AssetBundleLoadOperation
    {
        public string AssetBundleName { get; protected set; }

        public abstract string GetSourceURL();
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    /// <summary>
    /// Loads one asset a frame after it was asked for: the resource "bundle/asset", or else
    /// "asset". If neither exists the operation ends with an Error and GetAsset gives null.
    /// </summary>
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        private readonly string m_assetBundleName;
        private readonly string m_assetName;
        private readonly Type m_type;
        private readonly int m_startFrame;
        private bool m_done;
        private UnityEngine.Object m_asset;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, Type type)
        {
            m_assetBundleName = bundleName;
            m_assetName = assetName;
            m_type = type;
            m_startFrame = Time.frameCount;
        }

        public override T GetAsset<T>()
        {
            IsDone();
            return m_asset as T;
        }

        /// <summary>Returns true while the operation still has work to do.</summary>
        public override bool UpdateOperation()
        {
            if (m_done)
            {
                return false;
            }
            if (Time.frameCount <= m_startFrame)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(m_assetBundleName))
            {
                m_asset = Resources.Load(m_assetBundleName + "/" + m_assetName, m_type);
            }
            if (m_asset == null)
            {
                m_asset = Resources.Load(m_assetName, m_type);
            }
            if (m_asset == null)
            {
                Error = string.Format("There is no asset with name \"{0}\" of type {1} in {2}", m_assetName, m_type, m_assetBundleName);
            }

            m_done = true;
            return false;
        }

        public override bool IsDone()
        {
            UpdateOperation();
            return m_done;
        }
    }

    /// <summary>The bundle manifest: the local bundle set needs none, so it is done after a frame.</summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        private readonly int m_startFrame;

        public AssetBundleLoadManifestOperation()
        {
            m_startFrame = Time.frameCount;
        }

        public override bool UpdateOperation()
        {
            return !IsDone();
        }

        public override bool IsDone()
        {
            return Time.frameCount > m_startFrame;
        }
    }

    public abstract class AssetBundleLoadLevelBaseOperation : AssetBundleLoadOperation
    {
        /// <summary>The scene load, once it has started.</summary>
        public AsyncOperation LevelLoadOperation { get; protected set; }
    }

    /// <summary>Loads the scene through SceneManager; done when that load is done.</summary>
    public class AssetBundleLoadLevelOperation : AssetBundleLoadLevelBaseOperation
    {
        public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
        {
            LevelLoadOperation = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            if (LevelLoadOperation == null)
            {
                Error = "Scene \"" + levelName + "\" of bundle " + assetbundleName + " could not be loaded.";
            }
        }

        public override bool UpdateOperation()
        {
            return !IsDone();
        }

        public override bool IsDone()
        {
            return LevelLoadOperation == null || LevelLoadOperation.isDone;
        }
    }
}
