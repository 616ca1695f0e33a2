/*
 * Base class for a location that lives in its own Unity scene and moves through a small state
 * machine. On Awake, if the core managers do not exist yet, it keeps itself alive, loads the
 * "Main" scene additively, unloads its own scene, and records its scene name as the start location
 * override once the core reports ready. Otherwise it sets up states, enters Loading, registers
 * with the location manager and calls Initialize. InitComplete moves to Entering, which runs
 * BaseEnter and Enter, and Entered makes it Active. LeaveLocation moves to Exiting, which runs
 * BaseExit and Exit, and Exited returns it to Inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class LocationController : MonoBehaviour
{
    // props
    [SerializeField]
    public bool DisableNavigation;

    [SerializeField]
    public NavigationButtonType NavigationStyle;

    [SerializeField]
    public MusicId MusicId;

    [SerializeField]
    public bool MusicFadeOnExit;

    [SerializeField] 
    public bool ShowRewardMeter;
    
    [SerializeField]
    public bool ShowQuickNav;

    // cache
    protected string _name;
    protected SaveFile _saveState;

    // reserved / const
    public const string DEST = "Destination";

    /// <summary>
    /// Normal order is Inactive, then Loading in BaseInitialize, Entering in InitComplete, Active
    /// in Entered, Exiting in LeaveLocation, and back to Inactive in Exited.
    /// </summary>
    protected enum LocationState
    {
        Inactive,
        Entering,
        Active,
        Exiting,
        Loading
    }

    // state
    protected EnumStates<LocationState> _state;
    /// <summary>
    /// Set by LeaveLocation, cleared on each BaseEnter and passed to the subclass Exit so it can
    /// tell a backward trip from a forward one.
    /// </summary>
    protected bool _travelingBack;

    // activity override
    public System.Action BackOverride = null;

    public abstract string Parent { get; }

    // virtuals
    protected abstract void Initialize();
    protected abstract void Enter();
    protected abstract void Exit(bool back);

    // callbacks
    protected List<LocationChangeCallback> ExitedActions = new List<LocationChangeCallback>();
    /// <summary>
    /// One-shot callbacks run and cleared by Entered; LeaveLocation queues itself here when asked
    /// to leave before the location is Active.
    /// </summary>
    protected List<LocationChangeCallback> EnteredActions = new List<LocationChangeCallback>();

    // -- handlers
    public bool Terminated { get; set; }

    // -- props
    public bool IsInactive { get { return _state.CurrentState == LocationState.Inactive; } }
    public bool IsExiting { get { return _state.CurrentState == LocationState.Exiting; } }

    #region Getters & Setters

    public SaveFile LocationStateInfo
    {
        get
        {
            return _saveState;
        }
    }    

    public string Name
    {
        get
        {
            return _name;
        }
    }

    #endregion //|-> Getters & Setters

    #region Initialization

    void Awake()
    {
        Debug.Log("New Scene is Awake!");

        _name = gameObject.scene.name;

        // if core system has not initialized yet
        if(GameTools.ManagerDirector.Inst == null)
        {
            Signal.AddListener(SignalType.CoreInitializeComplete, HandleCoreInitialized, true);
            // Keeps this object alive when its own scene is unloaded below, so the coroutine and
            // the signal listener on it keep running.
            DontDestroyOnLoad(gameObject);
            StartCoroutine(LoadMainSceneAsync());
        }
        else
        {
            BaseInitialize();
        }
    }

    IEnumerator LoadMainSceneAsync()
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("Main", LoadSceneMode.Additive);
        if (asyncLoad == null)
        {
            Debug.LogError("Core System Scene Load Failed");
            yield break;
        }

        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        // Unloads the scene this location came from once "Main" is fully loaded; the loop checks
        // for null because UnloadSceneAsync can return null instead of an operation.
        AsyncOperation unload = SceneManager.UnloadSceneAsync(_name);
        while (unload != null && !unload.isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs when the core signals it has initialized: removes itself as a listener and hands the
    /// scene name to the game manager as the location to start at.
    /// </summary>
    private void HandleCoreInitialized()
    {
        Signal.RemoveListener(SignalType.CoreInitializeComplete, HandleCoreInitialized);
        Managers.Game.StartLocationOverride = _name;
    }

    /// <summary>
    /// SetUpStates must run first because it creates _state; Begin leaves it Inactive, and the
    /// switch to Loading happens before the manager is told about this scene and before the
    /// subclass Initialize runs.
    /// </summary>
    private void BaseInitialize()
    {
        Debug.Log("Initializing Scene: " + Name);

        // set up states
        SetUpStates();

        // initialize
        SetState(LocationState.Loading);
        Managers.LocationManager.NewSceneLoaded(this);
        Initialize();
    }

    #endregion // |.| Initialization

    #region Enter & Exit

    // internal
    private void BaseEnter()
    {
        Debug.Log("Scene: " + Name + " Entering...");

        _travelingBack = false;
        
        // start loc music?
        if(MusicId != MusicId.None)
        {
            Managers.MusicManager.PlayMusic(MusicId, Managers.MusicManager.DefaultFadeTime);
        }

        // base enter
        Enter();
    }

    private void BaseExit()
    {
        if(MusicFadeOnExit && MusicId != MusicId.None)
        {
            // Fades out in half the default fade time, and only when this location both plays
            // music and asks to fade it on exit.
            Managers.MusicManager.StopMusic(0.5f * Managers.MusicManager.DefaultFadeTime);
        }

        // hide meter
        Managers.DialogManager.Hide("RewardFillDialog");

        // call 
        Exit(_travelingBack);
    }

    // back button override via activity override
    public virtual bool GoBackOverride()
    {
        // no override found
        if (BackOverride == null)
            return false;

        // invoke override
        BackOverride.Invoke();
        return true;
    }

    /// <summary>
    /// Marks the location terminated and stops onboarding and stop-sound sequences; overrides
    /// should call the base so these steps still run.
    /// </summary>
    public virtual void Terminate()
    {
        Terminated = true;
        Managers.OnboardingManager.Stop();
        Managers.SoundManager.StopAllStopSoundSequences();
    }

    // unload hook

    public virtual void SaveReturnData(SaveFile saveTo, string returnFrom)
    {

    }

    /// <summary>
    /// A null save is replaced with a new empty SaveFile so that later reads such as
    /// GetDestinationDataField have an object to read from.
    /// </summary>
    public void SetSaveData(SaveFile save)
    {
        if (save == null)
        {
            _saveState = new SaveFile();
            return;
        }

        _saveState = save;
    }

    protected virtual IEnumerator InitializeAsync()
    {
        yield break;
    }

    /// <summary>
    /// Moving to Entering fires the Entering OnEnter hook, so BaseEnter and the subclass Enter run
    /// inside this call.
    /// </summary>
    protected void InitComplete(bool success = true)
    {
        Managers.LocationManager.NewSceneInitialized(this, true);
        SetState(LocationState.Entering);
    }

    /// <summary>
    /// The state is set to Inactive before the callbacks run, so a callback that calls
    /// LeaveLocation again completes at once instead of queuing. The loop reads Count on each pass,
    /// so callbacks added during the loop also run before the Clear.
    /// </summary>
    protected void Exited(bool success = true)
    {
        SetState(LocationState.Inactive);

        // complete exit callbacks
        for (int i = 0; i < ExitedActions.Count; ++i)
        {
            if (ExitedActions[i] != null)
            {
                ExitedActions[i](success);
            }
        }
        ExitedActions.Clear();
    }

    public SaveField GetDestinationDataField(string key)
    {
        return _saveState.GetField(DEST, key, true);
    }

    /// <summary>
    /// The state becomes Active before the callbacks run, so a LeaveLocation deferred from Loading
    /// or Entering now gets past that check and starts the exit.
    /// </summary>
    protected void Entered(bool success = true)
    {
        // show meter
        if (ShowRewardMeter)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<RewardFill_Ctrl>("RewardFillDialog", "Perspective", null, null, null));
        }

        // set state active
        SetState(LocationState.Active);

        // complete enter callbacks
        for (int i = 0; i < EnteredActions.Count; ++i)
        {
            if (EnteredActions[i] != null)
            {
                EnteredActions[i](success);
            }
        }
        EnteredActions.Clear();
    }

    #endregion // |.| Enter & Exit

    #region State

    /// <summary>
    /// Creates one state per LocationState value and wires BaseEnter and BaseExit as the OnEnter
    /// hooks of Entering and Exiting, so entering those states drives the subclass Enter and Exit.
    /// </summary>
    private void SetUpStates()
    {
        _state = new EnumStates<LocationState>("LocationState");
        _state.CreateStates(EnumUtils.GetEnumArray<LocationState>());
        _state.GetState(LocationState.Entering).OnEnter = BaseEnter;
        _state.GetState(LocationState.Exiting).OnEnter = BaseExit;
        _state.Begin(LocationState.Inactive);
    }

    protected void SetState(LocationState state)
    {
        _state.SetState(state);
    }

    #endregion // |.| State

    void Start()
    {
        
    }

    void Update()
    {
    }

    /// <summary>
    /// Example: called twice while Active, the first call queues its callback and switches to
    /// Exiting; the second only queues its callback, and both run when the subclass calls Exited.
    /// Called while Loading, the request waits in EnteredActions and is retried once Entered makes
    /// the location Active.
    /// </summary>
    public void LeaveLocation(bool goingBack, LocationChangeCallback onComplete)
    {
        // bail if we're already inactive
        if (_state.Is(LocationState.Inactive))
        {
            onComplete(true);
            return;
        }

        // if we're still arriving, add to the onEnter queue
        if(_state.Is(LocationState.Loading) || _state.Is(LocationState.Entering))
        {
            EnteredActions.Add( (bool s) => {
                LeaveLocation(goingBack, onComplete);
            });
            return;
        }

        // queue the completion callback for when we have exited
        ExitedActions.Add(onComplete);

        // if we're aleady exiting, exit
        if (_state.Is(LocationState.Exiting))
            return;

        // start exit process
        _travelingBack = goingBack;
        SetState(LocationState.Exiting);
    }
}
