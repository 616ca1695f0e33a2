using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameTools
{
    /// <summary>
    /// Owns the start-up of the managers: every ManagerBase on this GameObject and its children, in
    /// component order, is run through RunInitialization, then all through RunSetup, then all
    /// through RunAssetLoad, and then each gets OnFullyInitialized. Managers are looked up by type
    /// (Managers.cs); an unregistered type gives null.
    /// </summary>
    public class ManagerDirector : MonoBehaviour
    {
        private static ManagerDirector s_inst;

        private readonly List<ManagerBase> _managers = new List<ManagerBase>();
        private readonly Dictionary<Type, ManagerBase> _lookup = new Dictionary<Type, ManagerBase>();

        private bool _assetLoadRunning;

        public static ManagerDirector Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = FindObjectOfType<ManagerDirector>();
                }
                return s_inst;
            }
        }

        /// <summary>
        /// Number of managers run at start-up (each one is an item of the title screen's loading bar).
        /// </summary>
        public int ManagerCount
        {
            get { return _managers.Count; }
        }

        /// <summary>
        /// How many managers have finished RunAssetLoad so far.
        /// </summary>
        public int ManagerAssetLoadCount { get; private set; }

        /// <summary>
        /// True once every manager has finished RunAssetLoad.
        /// </summary>
        public bool AssetDownloadComplete { get; private set; }

        void Awake()
        {
            if (s_inst != null && s_inst != this)
            {
                Debug.LogWarning("ManagerDirector: a second director was found and is ignored.");
                return;
            }
            s_inst = this;
            DontDestroyOnLoad(gameObject);
            CollectManagers();
        }

        IEnumerator Start()
        {
            if (s_inst != this)
            {
                yield break;
            }

            // Managers added to the object after Awake are picked up here.
            CollectManagers();
            Debug.Log("ManagerDirector: starting " + _managers.Count + " managers");

            for (int i = 0; i < _managers.Count; i++)
            {
                _managers[i].InitState = InitState.Initializing;
                yield return RunStage(_managers[i], _managers[i].RunInitialization(), InitState.Initialized, "RunInitialization");
            }

            for (int i = 0; i < _managers.Count; i++)
            {
                _managers[i].InitState = InitState.SettingUp;
                yield return RunStage(_managers[i], _managers[i].RunSetup(), InitState.Complete, "RunSetup");
            }

            yield return LoadManagerAssets();

            for (int i = 0; i < _managers.Count; i++)
            {
                _managers[i].OnFullyInitialized();
            }
        }

        /// <summary>
        /// Runs one stage of one manager on that manager and waits for it to finish. The stage is
        /// expected to leave the manager at least at the given state; a manager that finishes its
        /// stage without reaching it is reported and passed.
        /// </summary>
        private IEnumerator RunStage(ManagerBase manager, IEnumerator stage, InitState expected, string stageName)
        {
            yield return manager.StartCoroutine(stage);

            if (manager.InitState < expected || manager.InitState == InitState.Failed)
            {
                Debug.LogWarning("ManagerDirector: " + manager.GetType().Name + "." + stageName +
                    " finished at " + manager.InitState + " instead of " + expected);
            }
        }

        /// <summary>
        /// Runs RunAssetLoad of every manager in order, counting each one that finishes. Runs once:
        /// a second call while it runs waits for the first, and a call after it finished returns.
        /// </summary>
        public IEnumerator LoadManagerAssets()
        {
            if (AssetDownloadComplete)
            {
                yield break;
            }

            if (_assetLoadRunning)
            {
                while (!AssetDownloadComplete)
                {
                    yield return null;
                }
                yield break;
            }

            _assetLoadRunning = true;
            ManagerAssetLoadCount = 0;
            for (int i = 0; i < _managers.Count; i++)
            {
                yield return _managers[i].StartCoroutine(_managers[i].RunAssetLoad());
                ManagerAssetLoadCount++;
            }
            _assetLoadRunning = false;
            AssetDownloadComplete = true;
        }

        /// <summary>
        /// The manager of exactly this type, else the first one that derives from it; null when
        /// none is registered.
        /// </summary>
        public T GetManager<T>() where T : ManagerBase
        {
            ManagerBase found = Find(typeof(T));
            if (found == null)
            {
                // A manager added after the last scan.
                CollectManagers();
                found = Find(typeof(T));
            }
            return found as T;
        }

        private ManagerBase Find(Type type)
        {
            ManagerBase manager;
            if (_lookup.TryGetValue(type, out manager) && manager != null)
            {
                return manager;
            }

            for (int i = 0; i < _managers.Count; i++)
            {
                if (_managers[i] != null && type.IsAssignableFrom(_managers[i].GetType()))
                {
                    _lookup[type] = _managers[i];
                    return _managers[i];
                }
            }
            return null;
        }

        private void CollectManagers()
        {
            ManagerBase[] found = GetComponentsInChildren<ManagerBase>();
            for (int i = 0; i < found.Length; i++)
            {
                if (!_managers.Contains(found[i]))
                {
                    _managers.Add(found[i]);
                    _lookup[found[i].GetType()] = found[i];
                }
            }
        }
    }
}
