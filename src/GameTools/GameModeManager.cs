/*
 * Switches the game between GameMode objects, loading their scenes and calling each mode's
 * lifecycle hooks. Both SwitchToGameMode overloads lead to SwitchToGameModeCoroutine, which
 * optionally shows a loading screen, loads the next mode's main and additive scenes, retires the
 * current mode, activates the next and hides the screen. OnFullyInitialized creates the optional
 * loading screen and may start a first switch from a GameModeDebugData override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameTools
{
    public class GameModeManager : ManagerBase
    {
        #region VARIABLES

        [SerializeField]
        private GameObject m_initialLoadingScreenPrefab;

        #endregion
        #region PROPERTIES

        public GameMode CurrentGameMode { get; set; }
        public GameModeDebugData DebugData { get; set; }
        public LoadingScreenBase LoadingScreen { get; set; }

        #endregion
        #region COROUTINES

        public override IEnumerator RunInitialization()
        {
            InitState = InitState.Initialized;
            Debug.Log("GameModeManager: Initialized: " + Time.time);
            yield break;
        }
        public override IEnumerator RunSetup()
        {
            InitState = InitState.Complete;
            yield break;
        }

        public override void OnFullyInitialized()
        {
            Debug.Log("Game Manager: Fully Initiailized");

            // Without this prefab LoadingScreen stays null, and switches requested with loading
            // skip the show and hide steps.
            if(m_initialLoadingScreenPrefab != null)
            {
                GameObject go = Instantiate(m_initialLoadingScreenPrefab, transform);
                LoadingScreen = go.GetComponent<LoadingScreenBase>();
            }

            // Only the first GameModeDebugData found is read; an empty override leaves the game
            // without an initial switch here.
            GameModeDebugData[] debugs = FindObjectsOfType(typeof(GameModeDebugData)) as GameModeDebugData[];
            if(debugs.Length > 0 && debugs[0].GameModeOverride != string.Empty)
            {
                SwitchToGameMode(debugs[0].GameModeOverride);
            }
        }

        #endregion

        public void SwitchToGameMode(string _nextGameModeResourcePath, bool _withLoading = false)
        {
            GameObject nextRes = Resources.Load<GameObject>(_nextGameModeResourcePath);
            if (nextRes != null)
            {
                // The mode object is created as a child of this manager; a prefab without a
                // GameMode component passes null on, which the coroutine treats as no mode.
                GameObject newObj = Instantiate(nextRes, transform);
                GameMode nextGameMode = newObj.GetComponent<GameMode>();

                SwitchToGameMode(nextGameMode, _withLoading);
            }
            else
            {
                Debug.LogError("GameModeManager.SwitchToGameMode: Could not find GameMode with Resource path: " + _nextGameModeResourcePath);
            }
        }

        public void SwitchToGameMode(GameMode _nextGameMode, bool _withLoading = false)
        {
            // Packed in the order the coroutine unpacks them: index 0 the mode, index 1 the
            // loading flag.
            object[] switchArgs = new object[] {_nextGameMode, _withLoading };
            StartCoroutine(SwitchToGameModeCoroutine(switchArgs));
        }

        #region COROUTINES

        public virtual IEnumerator SwitchToGameModeCoroutine(object[] _p)
        {
            GameMode nextGameMode = (GameMode)_p[0];
            bool withLoading = (bool)_p[1];

            // Taken before the loading screen shows, so the comparison below uses the scene that
            // was active when the switch began.
            Scene currentScene = SceneManager.GetActiveScene();
            if (withLoading && LoadingScreen != null)
            {
                yield return StartCoroutine(LoadingScreen.StartShow());
            }

            // With a null mode nothing changes, and only the loading screen is shown and hidden.
            if(nextGameMode != null)
            {
                // Reduces a path to a scene name, e.g. "Scenes/Levels/Forest" has its last '/' at
                // index 13, giving "Forest"; a name without '/' is used as is.
                string mainScene = nextGameMode.Scenes != null ? nextGameMode.Scenes.MainScene : null;
                int idx = string.IsNullOrEmpty(mainScene) ? -1 : mainScene.LastIndexOf('/');
                string nextSceneName;
                if (idx == -1)
                {
                    nextSceneName = mainScene;
                }
                else
                {
                    nextSceneName = mainScene.Substring(idx + 1);
                }

                if (nextGameMode.Scenes != null)
                {
                    // The main scene loads only when it differs from the active one; otherwise the
                    // preparing and unloading hooks are skipped too, but additive scenes below
                    // still load.
                    if (!string.IsNullOrEmpty(nextGameMode.Scenes.MainScene) && currentScene.name != nextSceneName)
                    {
                        //Preload Scenes
                        nextGameMode.GameModeState = GameModeState.ePreparing;
                        nextGameMode.OnPreparing();

                        //Current GameMode = Unloading;
                        if (CurrentGameMode != null)
                        {
                            CurrentGameMode.GameModeState = GameModeState.eUnloading;
                            CurrentGameMode.OnUnloading();
                        }

                        // Single mode replaces all loaded scenes; the loop yields one frame per
                        // check until loading ends.
                        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(nextGameMode.Scenes.MainScene, LoadSceneMode.Single);
                        while (!asyncOp.isDone)
                        {
                            Debug.Log("Loading Next Main Scene " + asyncOp.progress.ToString("n2"));
                            yield return null;
                        }
                    }
                    // Loaded one after another, each awaited before the next starts.
                    foreach (string additiveScene in nextGameMode.Scenes.AdditiveScenes)
                    {
                        AsyncOperation addAsync = SceneManager.LoadSceneAsync(additiveScene, LoadSceneMode.Additive);
                        while (!addAsync.isDone)
                        {
                            Debug.Log("Loading Main Scene " + addAsync.progress.ToString("n2"));
                            yield return null;
                        }
                    }
                }

                // The old mode is retired only after all scenes have loaded, then its game object
                // is destroyed.
                if (CurrentGameMode != null)
                {
                    CurrentGameMode.GameModeState = GameModeState.eNotActive;
                    CurrentGameMode.OnNotActive();
                    Destroy(CurrentGameMode.gameObject);
                }

                CurrentGameMode = nextGameMode;
                nextGameMode.GameModeState = GameModeState.eActive;
                nextGameMode.OnActive();
            }

            if (withLoading && LoadingScreen != null)
            {
                yield return StartCoroutine(LoadingScreen.StartHide());
            }
        }

        #endregion
    }
}
