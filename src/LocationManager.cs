/*
 * Moves the game between scenes with a four-state machine: Ready, Unloading, Loading and
 * Finishing. GoTo builds a TransitionRequest and queues it while a transition is running;
 * otherwise a first load goes straight to Loading and any other goes to Unloading. Unloading
 * leaves the current location, saves return data, shows the loading screen, and terminates and
 * unloads its scene. Loading fills the reward queue, may check for asset updates, saves player
 * data and loads the destination additively. The new scene's controller reports through
 * NewSceneLoaded and NewSceneInitialized, which lead to Finishing and then back to Ready, where
 * the next queued request starts.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Red;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocationManager : GameTools.ManagerBase  // Singleton instance in Managers.cs
{
    /// <summary>
    /// State names are compared as plain strings, so "Ready" and the others must match exactly here
    /// and in InitStates.
    /// </summary>
    private SimpleStates _state;

    /// <summary>
    /// Null before the first load, and again from the end of an unload until NewSceneLoaded or
    /// NewSceneInitialized hands in the next controller.
    /// </summary>
    private LocationController _currentLocation;

    /// <summary>
    /// The request in progress; EnterReady clears it once the queue is empty.
    /// </summary>
    private TransitionRequest _currentTransition;
    /// <summary>
    /// First-in, first-out: requests made while the state is not Ready wait here, and EnterReady
    /// takes them one at a time.
    /// </summary>
    private readonly Queue<TransitionRequest> _transitionQueue = new Queue<TransitionRequest>();

    /// <summary>
    /// Per-location SaveFiles keyed by location name, created in RunInitialization, so every method
    /// that reads it needs initialization to have run.
    /// </summary>
    private Dictionary<string, SaveFile> _locationStateHistory;

    /// <summary>
    /// Optional; it is enabled once a scene unload has started and disabled after the next scene
    /// finishes loading, so it covers the gap between scenes.
    /// </summary>
    private AudioListener _defaultAudioListener;

    private readonly Dictionary<string, string> _locationParents = new Dictionary<string, string>();

    /// <summary>
    /// Set when Loading is entered, so the time logged on exit includes the load.
    /// </summary>
    private float _currentLocationEnterTimestamp;

    /// <summary>
    /// Holds the flag from the most recent GoTo, even a queued one, and is consumed by the next
    /// unload that completes.
    /// </summary>
    private bool _unloadAssets;

    private class TransitionRequest
    {
        public string Destination;
        public string FromLocation;

        public AsyncOperation AsyncLoad, AsyncUnload;

        public bool TransitionSuccess;
        public bool TravelingBack;
        public bool HideLoadingScreen;

        public List<LocationChangeCallback> EndActions = new List<LocationChangeCallback>();

        /// <summary>
        /// The callback is stored even when null; RunEndActions skips null entries.
        /// </summary>
        public TransitionRequest(string from, string to, LocationChangeCallback end)
        {
            FromLocation = from;
            Destination = to;

            EndActions.Add(end);
        }

        public TransitionRequest(string from, LocationChangeCallback end)
        {

        }

        public void RunEndActions()
        {
            // Each callback receives the request's TransitionSuccess flag, so that flag must be
            // set before this runs.
            for (int i = 0; i < EndActions.Count; i++)
            {
                if (EndActions[i] != null)
                {
                    EndActions[i].Invoke(TransitionSuccess);
                }
            }
        }
    }

    #region Init

    public override IEnumerator RunInitialization()
    {
        Debug.Log("Initializing Location Manager");

        // Marked initialized before the work below, which finishes in the same frame.
        InitState = GameTools.InitState.Initialized;

        _locationStateHistory = new Dictionary<string, SaveFile>();

        _currentLocation = null;

        // With DoNothing the first LoadSceneAsync skips CheckForUpdates unless someone changes
        // this property first.
        ReloadAssetsMode = ReloadAssetsMode.DoNothing;

        // Look for Default Listener in Scene
        GameObject listenerObj = GameObject.FindWithTag("DefaultAudioListener");
        if (listenerObj != null)
        {
            _defaultAudioListener = listenerObj.GetComponent<AudioListener>();
        }

        InitStates();

        yield return null;
    }

    public override IEnumerator RunSetup()
    {
        Debug.Log("Setting Up Location Manager");

        InitState = GameTools.InitState.Complete;

        yield return null;
    }

    private void InitStates()
    {
        // Unloading, Loading, Finishing and Ready each get an OnEnter handler, and Loading alone
        // also has an OnExit; the chain of transitions runs through these handlers.
        _state = new SimpleStates("LocationManager");
        _state.CreateState("Ready");
        _state.CreateState("Unloading");
        _state.CreateState("Loading");
        _state.CreateState("Finishing");

        _state.GetState("Unloading").OnEnter = EnterUnloading;
        _state.GetState("Loading").OnEnter = EnterLoading;
        _state.GetState("Loading").OnExit = LeaveLoading;
        _state.GetState("Finishing").OnEnter = EnterFinishing;
        _state.GetState("Ready").OnEnter = EnterReady;

        _state.Begin("Ready");
    }

    #endregion

    #region Monobehaviour

    void Start()
    {
    }

    void Update()
    {
    }

    void OnApplicationPause(bool pause)
    {
        // Analytics on pause and resume are skipped in the editor and when there is no location or
        // analytics manager.
        if (Application.isEditor)
        {
            return;
        }

        if (_currentLocation == null || Managers.AnalyticsManager == null)
        {
            return;
        }

        if (pause)
        {
            // On Exit App
            LogLocationExited(_currentLocation.Name, Time.time - _currentLocationEnterTimestamp);
        }
        else
        {
            // On Return to App
            LogLocationEntered(_currentLocation.Name, 0f);
        }
    }

    #endregion

    #region States

    void EnterUnloading()
    {
        Managers.DialogManager.Hide("NavigationDialog");
        Managers.DialogManager.Hide("QuickNavDialog");

        Managers.DialogManager.Remove("RewardDialog");
            
        LogLocationExited(_currentLocation.Name, Time.time - _currentLocationEnterTimestamp);

        Debug.Log("==> Time in Location: " + _currentLocation.Name + " , " + (Time.time - _currentLocationEnterTimestamp) + " secs");

        // TravelingBack is passed so the location can tell a GoBack from forward travel; the
        // success value the callback receives is not used here.
        _currentLocation.LeaveLocation(_currentTransition.TravelingBack, (success) =>
        {
            Signal.Send(SignalType.LocationLeaving, _currentLocation);

            // Must run while _currentLocation is still the outgoing location, because that
            // location writes the return data.
            SaveLocationState();

            Debug.Log("Start Scene Unload: " + _currentTransition.FromLocation);

            // Once the loading screen is shown, the first callback starts the unload; the second
            // deactivates the dialog object when the request asked to hide the loading screen.
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("LoadingScreen", "Standard", null,
                s => { StartCoroutine(UnloadSceneAsync()); },
                dialog =>
                {
                    if (_currentTransition != null && _currentTransition.HideLoadingScreen)
                    {
                        dialog.gameObject.SetActive(false);
                    }
                })
            );
        });
    }

    void EnterLoading()
    {
        // Example: entering Loading at 10 s and Unloading at 70 s logs 60 seconds in that
        // location.
        _currentLocationEnterTimestamp = Time.time;

        Managers.DialogManager.Remove("NavigationDialog");

        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("LoadingScreen", "Standard", null,
            s =>
            {
                // Make sure rewards are done before loading next scene
                Managers.RewardManager.FillRewardQueue(() =>
                {
                    StartCoroutine(LoadSceneAsync());
                });
            },
            dialog =>
            {
                if (_currentTransition != null && _currentTransition.HideLoadingScreen)
                {
                    dialog.gameObject.SetActive(false);
                }
            })
        );
    }

    void LeaveLoading()
    {
        Debug.Log("Loading Scene: " + _currentTransition.Destination + (_currentTransition.TransitionSuccess ? "Succeeded" : "Failed"));
    }

    void EnterFinishing()
    {
        // On failure GoTo only queues a return trip, because the state is still Finishing;
        // EnterReady starts it after the loading screen hides.
        if (!_currentTransition.TransitionSuccess)
        {
            GoTo(_currentTransition.FromLocation);
            StartCoroutine(FinishingCoroutine());
            return;
        }

        StartCoroutine(FinishingCoroutine());
    }

    IEnumerator FinishingCoroutine()
    {
        if (_currentTransition != null)
        {
            if (_currentTransition.AsyncLoad != null)
            {
                // The scene may still be finishing its load even after its controller has reported
                // in.
                while (!_currentTransition.AsyncLoad.isDone)
                {
                    yield return null;
                }
            }

            Scene loadedScene = SceneManager.GetSceneByName(_currentTransition.Destination);
            if (loadedScene.IsValid())
            {
                // A scene loaded additively is not active by itself, so it is made active here;
                // IsValid skips this when no scene has the destination name.
                SceneManager.SetActiveScene(loadedScene);
            }
        }

        Managers.DialogManager.Hide("LoadingScreen", s =>
        {
            // Ready is entered only after the loading screen has finished hiding.
            _state.SetState("Ready");
        });
    }

    void EnterReady()
    {
        Debug.Log("Location Transition Complete");

        if (_transitionQueue.Count > 0)
        {
            _currentTransition = _transitionQueue.Dequeue();

            if (_currentLocation == null)
            {
                // Loading a scene for the first time!
                _state.SetState("Loading");
            }
            else
            {
                // Something else is loaded
                _currentTransition.FromLocation = _currentLocation.Name;

                _state.SetState("Unloading");
            }
        }
        else
        {
            // Now that we're all ready to go, create the quick-nav UI!
            UpdateNavigation();

            // Clearing this ends the transition; NewSceneInitialized then runs no end actions
            // while Ready.
            _currentTransition = null;
        }
    }

    #endregion

    #region Properties

    public string CurrentLocationName
    {
        // Both properties return null while no location is loaded.
        get { return _currentLocation == null ? null : _currentLocation.Name; }
    }

    public string CurrentLocationParentName
    {
        get { return _currentLocation == null ? null : _currentLocation.Parent; }
    }

    public LocationController CurrentLocation
    {
        get { return _currentLocation; }
    }

    /// <summary>
    /// Any value other than DoNothing makes the next LoadSceneAsync run CheckForUpdates, which sets
    /// it back to DoNothing, so a check happens once per setting.
    /// </summary>
    public ReloadAssetsMode ReloadAssetsMode
    {
        get;
        set;
    }

    #endregion

    #region Location Methods

    public T GetCurrentLocation<T>() where T : LocationController
    {
        // The as-cast gives null when no location is loaded or when it is of another type.
        return _currentLocation as T;
    }

    public SurfaceManager FindSurfaceManager()
    {
        SurfaceManager inst = null;

        // Returns null when the current location does not implement ISurfaceManagerReference.
        ISurfaceManagerReference iSurf = Managers.LocationManager.CurrentLocation as ISurfaceManagerReference;
        if (iSurf != null)
        {
            inst = iSurf.SurfaceManager;
        }

        return inst;
    }

    public void GoTo(string location, LocationChangeCallback endAction = null, bool goingBack = false, bool hideLoadingScreen = false, bool unloadAssets = false)
    {
        // Set at once even if the request is only queued, so a later call replaces the flag for
        // whichever unload finishes next.
        _unloadAssets = unloadAssets;

        TransitionRequest request = null;

        if (_currentLocation == null)
        {
            // A first load has an empty origin, so NewSceneLoaded skips the save lookup and passes
            // null.
            request = new TransitionRequest(string.Empty, location, endAction);
        }
        else
        {
            request = new TransitionRequest(_currentLocation.Name, location, endAction);
        }

        request.TravelingBack = goingBack;
        request.HideLoadingScreen = hideLoadingScreen;

        // If transitioning is currently busy, stash the request in a queue for later
        if (_state.CurrentState != "Ready")
        {
            _transitionQueue.Enqueue(request);
            return;
        }

        // We're not busy? Great let's get to work ...
        _currentTransition = request;

        if (_currentLocation == null)
        {
            // Loading a scene for the first time!
            _state.SetState("Loading");
        }
        else
        {
            // Something else is loaded
            _state.SetState("Unloading");            
        }
    }

    public void GoBack(LocationChangeCallback endAction = null)
    {
        // Each failed check logs and returns without calling endAction; only the override path
        // below reports false.
        if (_currentLocation == null)
        {
            Debug.LogWarning("Request to GoBack failed. Current Locaiton is not set.");
            return;
        }

        if (string.IsNullOrEmpty(_currentLocation.Parent))
        {
            Debug.LogWarning("Request to GoBack failed. Current Locaiton PARENT is not set.");
            return;
        }

        if (_currentLocation.Parent == "Root")
        {
            Debug.LogWarning("The current Scene is the Root Location. You cannot travel Back from here.");
            return;
        }

        // Location has a behavior that needs to be intercepted before leaving
        if (_currentLocation.GoBackOverride())
        {
            if (endAction != null)
            {
                // GO BACK was cancelled!
                endAction(false);
            }

            // Intercept! Location will handle the GoBack after it's behavior is complete
            return;
        }

        // goingBack true marks the request as TravelingBack, which lets GetLocationStateSave
        // return stored files without force.
        GoTo(_currentLocation.Parent, endAction, true);
    }

    public void NewSceneLoaded(LocationController ctrl)
    {
        _currentLocation = ctrl;

        SaveFile saveData = null;
        if (_currentTransition != null && !string.IsNullOrEmpty(_currentTransition.FromLocation))
        {
            // The incoming location gets the SaveFile kept under the name of the location it came
            // from, which is where SetDestinationData writes; force creates it if missing, so it
            // is null only on a first load.
            saveData = GetLocationStateSave(_currentTransition.FromLocation, true);
        }

        _currentLocation.SetSaveData(saveData);
    }

    public void NewSceneInitialized(LocationController ctrl, bool success)
    {
        _currentLocation = ctrl;

        // Outside a transition the state is not changed and no signal is sent; end actions run
        // again only if a request is still set.
        if(_state.CurrentState == "Ready")
        {
            if(_currentTransition != null)
            {
                _currentTransition.RunEndActions();
            }

            return;
        }

        if (_currentTransition != null)
        {
            _currentTransition.TransitionSuccess = success;
            // End actions run before Finishing, so they fire while the loading screen is still up.
            _currentTransition.RunEndActions();
        }

        Signal.Send(SignalType.LocationInitialized, ctrl);

        _state.SetState("Finishing");
    }

    public LocationController GetCurrentLocationController()
    {
        return _currentLocation;
    }

    public void UnloadUnusedAssets()
    {
        AssetBundleManager.UnloadUnusedBundles();
        Resources.UnloadUnusedAssets();

        // Forces a full garbage collection after dropping bundles and unreferenced resources.
        System.GC.Collect();
    }

    private void SaveLocationState()
    {
        // The outgoing location writes its return data into the file kept under the destination's
        // name.
        SaveFile locationSave = GetLocationStateSave(_currentTransition.Destination, true);
        _currentLocation.SaveReturnData(locationSave, _currentTransition.Destination);
    }

    public void SetDestinationData(string key, string value)
    {
        // A null string is stored as empty; every overload writes to the "Destination" section of
        // the current location's file, so a location must be loaded.
        value = value ?? string.Empty;

        SaveFile locationSave = GetLocationStateSave(_currentLocation.Name, true);
        locationSave.SetString("Destination", key, value);
    }

    public void SetDestinationData(string key, int value)
    {
        SaveFile locationSave = GetLocationStateSave(_currentLocation.Name, true);
        locationSave.SetInt("Destination", key, value);
    }

    public void SetDestinationData(string key, float value)
    {
        SaveFile locationSave = GetLocationStateSave(_currentLocation.Name, true);
        locationSave.SetFloat("Destination", key, value);
    }

    public void SetDestinationData(string key, bool value)
    {
        SaveFile locationSave = GetLocationStateSave(_currentLocation.Name, true);
        locationSave.SetBool("Destination", key, value);
    }

    /// <summary>
    /// Without force, a file is returned or created only while the current request is traveling
    /// back; in any other case the result is null and nothing is added.
    /// </summary>
    public SaveFile GetLocationStateSave(string name, bool force = false)
    {
        SaveFile save = null;

        // Only enters the Dictionary when needed
        if ((_currentTransition != null && _currentTransition.TravelingBack) || force)
        {
            if (_locationStateHistory.ContainsKey(name))
            {
                save = _locationStateHistory[name];
            }
            else
            {
                save = new SaveFile();
                _locationStateHistory.Add(name, save);
            }
        }

        return save;
    }

    #endregion

    #region AssetBundle Methods

    IEnumerator LoadSceneAsync()
    {
        if (ReloadAssetsMode != ReloadAssetsMode.DoNothing)
        {
            yield return StartCoroutine(CheckForUpdates());
        }

        // Save player progress before loading the next scene
        yield return Managers.SaveManager.SavePlayerData();

        // Despite its name this holds the start time; a start at 12.0 s and an end at 15.5 s logs
        // a 3.5 s load.
        float timeScale = Time.time;
        Debug.Log("==> LocationManager Loading Scene START " + Time.time);

        AssetBundleLoadLevelBaseOperation bundleLoadLevel = Managers.AssetBundleHelperManager.LoadSceneAsyncFromMap(_currentTransition.Destination, true);

        if (bundleLoadLevel != null)
        {
            // Waits until the bundle operation exposes its scene load, or ends without one, which
            // leaves AsyncLoad null and leads to the error dialog.
            while (bundleLoadLevel.LevelLoadOperation == null)
            {
                if (bundleLoadLevel.IsDone())
                {
                    if (!string.IsNullOrEmpty(bundleLoadLevel.Error))
                    {
                        Debug.LogError("Scene Bundle Load Failed! Scene: " + _currentTransition.Destination + " Error: " + bundleLoadLevel.Error);
                    }
                    break;
                }

                yield return null;
            }

            _currentTransition.AsyncLoad = bundleLoadLevel.LevelLoadOperation;
        }
        else
        {
            // Without a bundle mapping, the scene is loaded additively by name from the build.
            _currentTransition.AsyncLoad = SceneManager.LoadSceneAsync(_currentTransition.Destination, LoadSceneMode.Additive);
        }

        if (_currentTransition.AsyncLoad == null)
        {
            Debug.LogError("Scene Load Failed: " + _currentTransition.Destination);

            yield return Managers.DialogManager.ShowAsync<GenericMessage_Ctrl>("GenericMessageDialog", "Dialog", (ctrl) =>
            {
                string title = "Sorry!";
                string message = "Something went wrong loading this scene. Please try connecting to WiFi and restarting your game.";
                ctrl.SetUp(title, message, () =>
                {
                    _currentTransition.TransitionSuccess = false;
                    _currentTransition.RunEndActions();

                    // Captured before SetState, because entering Ready with an empty queue clears
                    // _currentTransition.
                    string from = _currentTransition.FromLocation;

                    _state.SetState("Ready");

                    // Since the unload has already cleared _currentLocation, this GoTo takes the
                    // first-load path straight back to Loading.
                    GoTo(from, null, true);
                });
            });


            yield break;
        }

        // The loop also ends if the transition is cleared while waiting.
        while (_currentTransition != null && !_currentTransition.AsyncLoad.isDone)
        {
            UpdateProgress();
            yield return null;
        }

        if (_defaultAudioListener != null)
        {
            _defaultAudioListener.enabled = false;
        }

        Debug.Log("==> LocationManager Loading Scene: " + _currentTransition.Destination + " END  Time: " + Time.time + "  Delta: " + (Time.time - timeScale));

        LogLocationEntered(_currentTransition.Destination, Time.time - timeScale);
    }

    IEnumerator UnloadSceneAsync()
    {
        // The flag is reset first, so the wait below lasts until the location sets it again after
        // Terminate.
        _currentLocation.Terminated = false;
        _currentLocation.Terminate();

        while (!_currentLocation.Terminated)
        {
            yield return null;
        }

        _currentTransition.AsyncUnload = SceneManager.UnloadSceneAsync(_currentTransition.FromLocation);
        if (_currentTransition.AsyncUnload == null)
        {
            Debug.LogError("Scene Unload Failed: " + _currentTransition.FromLocation);

            // GoTo is queued because the state is still Unloading; setting Ready then dequeues it.
            GoTo(_currentTransition.FromLocation);
            _state.SetState("Ready");
            yield break;
        }

        // Scene Is Unloaded, enable the default audio listener
        if (_defaultAudioListener != null)
        {
            _defaultAudioListener.enabled = true;
        }

        while (_currentTransition != null && !_currentTransition.AsyncUnload.isDone)
        {
            UpdateProgress();
            yield return null;
        }

        // With no current location, the following Loading state and EnterReady treat the game as
        // empty.
        _currentLocation = null;
		
        if (_unloadAssets)
        {
            _unloadAssets = false;
            UnloadUnusedAssets();
        }

        _state.SetState("Loading");
    }

    IEnumerator CheckForUpdates()
    {
        AssetUpdateStatus updateResult = AssetUpdateStatus.AlreadyUpToDate;

        if (ReloadAssetsMode != ReloadAssetsMode.DoNothing)
        {
            Debug.Log("----- CHECKING FOR UPDATES -----");

            LoadingScreen_Ctrl loadCtrl = Managers.DialogManager.GetDialog<LoadingScreen_Ctrl>("LoadingScreen");
            loadCtrl.ProgressGrp.gameObject.SetActive(true);

            yield return StartCoroutine(Managers.RemoteManager.BeginAssetUpdateFlow((result) =>
            {
                // An unrecoverable failure always sends the load to "ErrorRecovery"; a recovered
                // failure does so only in the CheckAndUpdateStrict mode.
                if (result == AssetUpdateStatus.FailedUnrecoverable || (result == AssetUpdateStatus.FailedButRecovered && ReloadAssetsMode == ReloadAssetsMode.CheckAndUpdateStrict))
                {
                    // If ReloadAssetsMode = Strict update then ANY failure should send us to the error page
                    _currentTransition.Destination = "ErrorRecovery";
                }

                updateResult = result;

                loadCtrl.ProgressGrp.gameObject.SetActive(false);

                Debug.Log("----- " + result);
            }));

            // Reset so the check runs only once per setting of the mode.
            ReloadAssetsMode = ReloadAssetsMode.DoNothing;

            //Destroy all non-character assets
            UnloadUnusedAssets();
        }
    }

    void UpdateProgress()
    {
        // Update Progress Here
        float progress = 0f;

        // Reports unload progress while Unloading and load progress otherwise; a progress of 0.45
        // is logged as 45%. The value is only logged.
        if (_state.CurrentState != "Unloading")
        {
            progress = _currentTransition.AsyncLoad.progress * 100f;
            Debug.Log("Scene " + _currentTransition.Destination + " - Loading Progress: " + progress + "%");
        }
        else
        {
            progress = _currentTransition.AsyncUnload.progress * 100f;
            Debug.Log("Scene " + _currentTransition.FromLocation + " - Unloading Progress: " + progress + "%");
        }
    }

    #endregion

    #region Quick Navigation

    void UpdateNavigation()
    {
        if (_currentLocation == null)
        {
            return;
        }

        // The navigation dialog appears unless the location disables it, and the quick-nav dialog
        // only when the location asks for it.
        if (!_currentLocation.DisableNavigation)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog", "Standard", SetUpNav));
        }

        if (_currentLocation.ShowQuickNav)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog", "Standard"));
        }
    }

    void SetUpNav(NavigationDialog_Ctrl ctrl)
    {
        if (_currentLocation != null)
        {
            // The dialog is set up from whatever location is current when it finishes showing.
            ctrl.SetUp(_currentLocation.Name, _currentLocation.NavigationStyle);
        }
    }

    #endregion

    #region Analytics
    void LogLocationEntered(string name, float loadTime)
    {
        var args = new Dictionary<string, object>();
        args.Add(AnalyticsStrings.name, name);
        args.Add(AnalyticsStrings.load_time, loadTime);

        // Both events get the session parameters; entry also carries the load time, and exit
        // passes the time spent to AddTimeParameters.
        Managers.AnalyticsManager.AddSessionParameters(args);
        Managers.AnalyticsManager.LogEvent(AnalyticsStrings.LOCATION_ENTERED, args);
    }

    void LogLocationExited(string name, float timeSpent)
    {
        var args = new Dictionary<string, object>();
        args.Add(AnalyticsStrings.name, name);

        Managers.AnalyticsManager.AddTimeParameters(args, timeSpent);
        Managers.AnalyticsManager.AddSessionParameters(args);
        Managers.AnalyticsManager.LogEvent(AnalyticsStrings.LOCATION_EXITED, args);
    }
    #endregion
}
