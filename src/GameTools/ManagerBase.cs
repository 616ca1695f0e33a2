using System;
using System.Collections;
using UnityEngine;

namespace GameTools
{
    /// <summary>
    /// Base of every manager that ManagerDirector runs at start-up: initialization, then setup, then
    /// asset load, then OnFullyInitialized once every manager has been through all three.
    /// </summary>
    public abstract class ManagerBase : MonoBehaviour
    {
        private InitState _initState = InitState.Uninitialized;

        /// <summary>
        /// Set by the manager itself; ManagerDirector moves on once it has reached the stage asked for.
        /// </summary>
        public InitState InitState
        {
            get { return _initState; }
            set { _initState = value; }
        }

        public bool IsInitialized()
        {
            return _initState >= InitState.Initialized && _initState != InitState.Failed;
        }

        /// <summary>
        /// Stage one. An override sets InitState to Initialized when it is done.
        /// </summary>
        public virtual IEnumerator RunInitialization()
        {
            InitState = InitState.Initialized;
            yield break;
        }

        /// <summary>
        /// Stage two, run once every manager is initialized. An override sets InitState to Complete.
        /// </summary>
        public virtual IEnumerator RunSetup()
        {
            InitState = InitState.Complete;
            yield break;
        }

        /// <summary>
        /// Stage three: loading of the manager's assets. Managers without assets keep this one.
        /// </summary>
        public virtual IEnumerator RunAssetLoad()
        {
            yield break;
        }

        /// <summary>
        /// Called on every manager once all of them have been through the three stages.
        /// </summary>
        public virtual void OnFullyInitialized()
        {
            Debug.Log(GetType().Name + " fully initialized");
        }

        /// <summary>
        /// Runs initialization and setup again, then reports to _finished with an empty string
        /// (a non-empty string would be an error).
        /// </summary>
        public virtual IEnumerator Reset(Action<string> _finished = null)
        {
            InitState = InitState.Initializing;
            yield return RunInitialization();
            InitState = InitState.SettingUp;
            yield return RunSetup();
            if (_finished != null)
            {
                _finished(string.Empty);
            }
        }
    }
}
