/*
 * Runs the game-level manager: it classes the screen by aspect ratio, pumps the job queue each
 * frame, rescales input thresholds for screen density, loads the touch-pulse and pillar-box
 * dialogs, and sends the player to a start location once all managers are ready. It also keeps a
 * session record in _sessionData. InitSession loads that record from SaveUtil.Session and then
 * either reuses it or logs it and replaces it. Signal handlers bump its counters in memory, and
 * OnApplicationPause writes it back on pause and re-runs the session check on resume. While debug
 * keys are on, single keystrokes trigger test actions such as writing sample data files or
 * switching asset caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameTools;
using InputInterfaces;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Red;

public class Game : ManagerBase, IKeyListener, ITapListener
{
    /// <summary>
    /// Used by OnFullyInitialized when no location is current and StartLocationOverride is null or
    /// empty.
    /// </summary>
    public string DefaultStartLocation;
    /// <summary>
    /// When set, this replaces DefaultStartLocation at startup; its GoTo call passes false where
    /// the default's call passes true in the fourth argument.
    /// </summary>
    public string StartLocationOverride;
    /// <summary>
    /// Searched in list order by GetGameSectionInfo; the first entry for a section wins, so a later
    /// duplicate is never returned.
    /// </summary>
    public List<GameSectionInfo> GameSectionInfos;

    /// <summary>
    /// Null until RegisterSurfaceManager runs, and null again after RemoveSurfaceManager.
    /// </summary>
    private SurfaceManager _currentSurfaceManager;
    private ScreenAspectType _screenType;

    /// <summary>
    /// Stays false until OnFullyInitialized, so OnApplicationPause ignores any pause that arrives
    /// before setup has finished.
    /// </summary>
    private bool _fullyInitialized;

    /// <summary>
    /// Time.time of the previous DebugMenuTap; starts at 0.
    /// </summary>
    private float _prevDebugTap;

    /// <summary>
    /// Created here so Session, SessionId and IsFirstSession have a record before RunSetup calls
    /// InitSession, which replaces it with the saved data.
    /// </summary>
    private SessionRecord _sessionData = new SessionRecord();

    /// <summary>
    /// Defaults to true; OnKeyDown returns at once after ToggleDebugKeys has set it to false.
    /// </summary>
    private bool _debugKeysActive = true;


    #region Save String Constants

        private const string _saveString_SessionRecord           = "Session";

        private const string _saveString_SessionId               = "SessionId";
        private const string _saveString_IsFirstSession          = "IsFirstSession";                                                  
        private const string _saveString_IsSubscribed            = "IsSubscribed";
        private const string _saveString_StartTime               = "StartTime";
        private const string _saveString_LastTime                = "LastTime";
        private const string _saveString_LastTimestamp           = "LastTimestamp";     
        private const string _saveString_RewardCount             = "RewardCount";
        private const string _saveString_ColoringActivityCount   = "ColoringActivityCount";
        private const string _saveString_PetActivityCount        = "PetActivityCount";
        private const string _saveString_LabActivityCount        = "LabActivityCount";
        private const string _saveString_ArcadeActivityCount     = "ArcadeActivityCount";
        private const string _saveString_LearningActivityCount   = "LearningActivityCount";
        

    #endregion

    public SurfaceManager Surface 
    { 
        get { return _currentSurfaceManager; }
    }

    public ScreenAspectType ScreenType
    {
        get { return _screenType; }
    }

    public string SessionId
    {
        get { return _sessionData.SessionId; }
    }

    public bool IsFirstSession
    {
        get { return _sessionData.IsFirstSession; }
    }

    /// <summary>
    /// Changed only through SetGameSection, which also repaints the loading screen for the new
    /// section.
    /// </summary>
    public GameSection CurrentGameSection { get; private set; }

    public SessionRecord Session
    {
        get { return _sessionData; }
    }


    /// <summary>
    /// Marks InitState as Initialized, then computes the screen class that RunAssetLoad reads and
    /// readies the JobQueue that Update pumps every frame.
    /// </summary>
    public override IEnumerator RunInitialization()
    {
        Debug.Log("Initializing Game");

        InitState = InitState.Initialized;

        // calculate the screen type
        CalculateScreenType();

        // JobQueue
        JobQueue.Instance.Initialize();

        yield return null;
    }

    /// <summary>
    /// Loads or starts a session, then passes each input-manager threshold and the EventSystem drag
    /// threshold through UIUtils.GetDPIAdjustedValue with 320 as the second argument. Each value
    /// read is the current one, so running this twice would apply the adjustment twice.
    /// </summary>
    public override IEnumerator RunSetup()
    {
        Debug.Log("Setup Game");

        // Handle session stuff
        InitSession();

        if (Managers.InputManager != null) 
		{
            InputManager inputManager = Managers.InputManager;
            Debug.LogFormat("Screen.DPI = {0}. DPI Adjustment Value = {1}", 
                Screen.dpi, UIUtils.GetDPIAdjustedValue(1, 320));
            inputManager.TapDistanceTolerance = UIUtils.GetDPIAdjustedValue(
                inputManager.TapDistanceTolerance, 320);
            inputManager.DragDeltaThreshold = UIUtils.GetDPIAdjustedValue(
                inputManager.DragDeltaThreshold, 320);
            inputManager.SwipeDistDelta = UIUtils.GetDPIAdjustedValue(
                inputManager.SwipeDistDelta, 320);
            inputManager.PinchDeltaThreshold = UIUtils.GetDPIAdjustedValue(
                inputManager.PinchDeltaThreshold, 320);
        }

        if (UnityEngine.EventSystems.EventSystem.current != null)
        {
            int pixelDragThreshold = UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold;
            // The cast to int drops any fraction of the adjusted value, e.g. 12.7 becomes 12.
            pixelDragThreshold = (int)UIUtils.GetDPIAdjustedValue(pixelDragThreshold, 320);
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = pixelDragThreshold;
        }

        InitState = InitState.Complete;

        yield return null;
    }

    /// <summary>
    /// Opens input and signal handling, then announces CoreInitializeComplete. After that it goes
    /// to StartLocationOverride or DefaultStartLocation, but only if LocationManager has no current
    /// location yet; a location already entered is left alone.
    /// </summary>
    public override void OnFullyInitialized()
    {
        Debug.Log("Game Fully Initialized");

        _fullyInitialized = true;

        RegisterForInputs();

        // Add Signal Listeners
        AddSignalListeners();

        // Notify the world that Core managers are all initialized
        Signal.Send(SignalType.CoreInitializeComplete);

        if (string.IsNullOrEmpty(Managers.LocationManager.CurrentLocationName))
        {
            if (!string.IsNullOrEmpty(StartLocationOverride))
            {
                Debug.Log("Overriding Start Location: " + StartLocationOverride);
                Managers.LocationManager.GoTo(StartLocationOverride, null, false, false, false);
            }
            else
            {
                Managers.LocationManager.GoTo(DefaultStartLocation, null, false, true, false);
            }
        }
    }

    /// <summary>
    /// Shows the touch-pulse dialog and stores its controller in TouchPulse.DialogRef from the
    /// callback. The pillar-box dialog is added only for the X aspect class, so CalculateScreenType
    /// must have run first.
    /// </summary>
    public override IEnumerator RunAssetLoad()
    {
        // Load Pulse 
        yield return Managers.DialogManager.ShowAsync<TouchPulse_Ctrl>("TouchPulseDialog", "Standard", (TouchPulse_Ctrl ctrl) =>
        {
            Debug.Log("registered Pulse");
            TouchPulse.DialogRef = ctrl;
        });

        if (ScreenType == ScreenAspectType.X)
        {
            yield return Managers.DialogManager.ShowAsync<PillarBox_Ctrl>("PillarBoxDialog", "Dialog");
        }
    }

    // Use this for initialization
	void Awake ()
	{
        Application.targetFrameRate = 60;
	}

    // Use this for initialization
    void Start ()
    {
    }	

    // Update is called once per frame
    void Update ()
    {
        // Drives queued jobs once per frame; JobQueue is initialized in RunInitialization.
        JobQueue.Instance.Update();
    }

    /// <summary>
    /// On pause, this stamps LastTime with Time.time and LastTimestamp with UTC ticks, then saves.
    /// On resume, InitSession uses that timestamp to decide whether the session continues. Counters
    /// bumped since the last save exist only in memory until a pause saves them.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (! _fullyInitialized)
        {
            return;
        }

        if (pause)
        {
            // save session data
            _sessionData.LastTime = Time.time;
            _sessionData.LastTimestamp = DateTime.UtcNow.Ticks;

            SaveSessionData(_sessionData);
        }
        else
        {
            InitSession();
        }
    }

    #region Signal Handlers

    /// <summary>
    /// Reloads the saved record and takes one of three paths. With no SessionId, this is the first
    /// session: nothing is logged and a fresh record gets IsFirstSession true. With a non-zero
    /// timestamp less than 5 minutes old, the record is kept, e.g. resuming 3 minutes after a pause
    /// gives 3 &lt; 5, so the counters carry on. Otherwise, e.g. after 7 minutes or with a zero
    /// timestamp, the old session is logged to analytics and a new one starts with IsFirstSession
    /// false.
    /// </summary>
    private void InitSession()
    {
        bool isFirstSession = false;
        bool startNewSession = true;

        _sessionData = GetSessionData();

        // if no session id exists, then this is the first session
        if (string.IsNullOrEmpty(_sessionData.SessionId))
        {
            isFirstSession = true;
        }
        else // check the last timestamp
        {
            // -- if it's within 5 minutes, then reuse same session
            // -- else save session data, then start a new session
            double millisToKeepSessionAlive = 5;
            // LastTimestamp holds DateTime ticks in UTC, as written by OnApplicationPause and by
            // the new-session branch.
            DateTime lastTimestamp = new DateTime(_sessionData.LastTimestamp, DateTimeKind.Utc);
            TimeSpan timeBetweenLastTimestampAndNow = DateTime.UtcNow.Subtract(lastTimestamp);
            double minutesBetweenLastTimestampAndNow = timeBetweenLastTimestampAndNow.TotalMinutes;

            // We are within the acceptable time limit. Don't start a new session!
            if (_sessionData.LastTimestamp != 0
                && minutesBetweenLastTimestampAndNow < millisToKeepSessionAlive)
            {
                startNewSession = false;
            }
            else // Gotta log the last Session
            {
                // The old record is logged here, before ClearSessionData wipes its id and
                // counters.
                LogSession(_sessionData);
                startNewSession = true;
            }
        }

        if (startNewSession)
        {
            // clear current data and use fresh data
            ClearSessionData(_sessionData);

            // A new GUID string becomes the id, so the next InitSession finds an id and no longer
            // treats the session as the first.
            _sessionData.SessionId = System.Guid.NewGuid().ToString();
            _sessionData.IsFirstSession = isFirstSession;
            _sessionData.IsSubscribed = false;
            _sessionData.StartTime = Time.time;
            _sessionData.LastTime = Time.time;
            _sessionData.LastTimestamp = DateTime.UtcNow.Ticks;

            // Saved at once so the new id and timestamp persist even if no pause follows.
            SaveSessionData(_sessionData);
        }
    }

    /// <summary>
    /// Builds a new record from SaveUtil.Session field by field, carrying over the counters, the
    /// id, both flags and all three time values.
    /// </summary>
    private SessionRecord GetSessionData()
    {
        SessionRecord retval = new SessionRecord();
        SessionRecord sessionInfo = SaveUtil.Session;

        retval.RewardCount            = sessionInfo.RewardCount;
        retval.ColoringActivityCount  = sessionInfo.ColoringActivityCount;
        retval.PetActivityCount       = sessionInfo.PetActivityCount;
        retval.LabActivityCount       = sessionInfo.LabActivityCount;
        retval.ArcadeActivityCount    = sessionInfo.ArcadeActivityCount;
        retval.LearningActivityCount  = sessionInfo.LearningActivityCount;

        retval.SessionId              = sessionInfo.SessionId;
        retval.IsFirstSession         = sessionInfo.IsFirstSession;
        retval.IsSubscribed           = sessionInfo.IsSubscribed;
        retval.StartTime              = sessionInfo.StartTime;
        retval.LastTime               = sessionInfo.LastTime;
        retval.LastTimestamp          = sessionInfo.LastTimestamp;

        return retval;
    }

    /// <summary>
    /// Hands the whole record to SaveUtil.Session.SetData; called on pause and whenever a new
    /// session starts.
    /// </summary>
    private void SaveSessionData(SessionRecord sessionData)
    {
        SaveUtil.Session.SetData(sessionData);
    }

    /// <summary>
    /// Resets every field of the given record to empty, false or zero; InitSession then fills in
    /// the id, flags and times.
    /// </summary>
    private void ClearSessionData(SessionRecord sessionData)
    {
        sessionData.SessionId = string.Empty;
        sessionData.IsFirstSession = false;
        sessionData.IsSubscribed = false;
        sessionData.StartTime = 0f;
        sessionData.LastTime = 0f;
        sessionData.LastTimestamp = 0;
        sessionData.RewardCount = 0;
        sessionData.ColoringActivityCount = 0;
        sessionData.PetActivityCount = 0;
        sessionData.LabActivityCount = 0;
        sessionData.ArcadeActivityCount = 0;
        sessionData.LearningActivityCount = 0;
    }

    /// <summary>
    /// Sends two analytics events, both keyed by the same session id. SESSION carries the
    /// first-session and subscribed flags plus time parameters built from LastTime minus StartTime
    /// (e.g. 30 and 450 give 420). SESSION_COUNTS carries the reward counter and the five activity
    /// counters.
    /// </summary>
    private void LogSession(SessionRecord sessionData)
    {
        Dictionary<string, object> keyValues = new Dictionary<string, object>();

        keyValues.Add(AnalyticsStrings.session_id, sessionData.SessionId);
        keyValues.Add(AnalyticsStrings.is_first_session, sessionData.IsFirstSession);
        keyValues.Add(AnalyticsStrings.is_subscribed, sessionData.IsSubscribed);
        Managers.AnalyticsManager.AddTimeParameters(keyValues, sessionData.LastTime 
            - sessionData.StartTime);

        Managers.AnalyticsManager.LogEvent(AnalyticsStrings.SESSION, keyValues, AnalyticsFlags.ALL);

        // The dictionary is emptied and reused for the second event; without this, Add would throw
        // on the repeated session_id key.
        keyValues.Clear();

        keyValues.Add(AnalyticsStrings.session_id, sessionData.SessionId);
        keyValues.Add(AnalyticsStrings.reward_count, sessionData.RewardCount);
        keyValues.Add(AnalyticsStrings.coloring_activity_count, sessionData.ColoringActivityCount);
        keyValues.Add(AnalyticsStrings.pet_activity_count, sessionData.PetActivityCount);
        keyValues.Add(AnalyticsStrings.lab_activity_count, sessionData.LabActivityCount);
        keyValues.Add(AnalyticsStrings.arcade_activity_count, sessionData.ArcadeActivityCount);
        keyValues.Add(AnalyticsStrings.learning_activity_count, sessionData.LearningActivityCount);

        Managers.AnalyticsManager.LogEvent(AnalyticsStrings.SESSION_COUNTS, keyValues, AnalyticsFlags.ALL);
    }

	/// <summary>
	/// These handlers change _sessionData only in memory; the counts reach storage on the next
	/// save.
	/// </summary>
	private void AddSignalListeners()
	{
		Signal.AddListener<InvType>(SignalType.RewardEarned, OnRewardEarned);
		Signal.AddListener<GameSection>(SignalType.MiniGameFinished, OnMiniGameFinished);
	}

	private void RemoveSignalListeners()
	{
		Signal.RemoveListener<InvType>(SignalType.RewardEarned, OnRewardEarned);
		Signal.RemoveListener<GameSection>(SignalType.MiniGameFinished, OnMiniGameFinished);
	}

	/// <summary>
	/// Counts every earned reward, whatever its type.
	/// </summary>
	private void OnRewardEarned(InvType rewardType)
	{
        _sessionData.RewardCount++;
	}

    /// <summary>
    /// Adds one to the counter for the finished section; sections other than the five listed change
    /// nothing.
    /// </summary>
    private void OnMiniGameFinished(GameSection section)
    {
        switch (section)
        {
            case GameSection.COLORING:
            {
                _sessionData.ColoringActivityCount++;
            }
            break;

            case GameSection.PETS:
            {
                _sessionData.PetActivityCount++;
            }
            break;

            case GameSection.LAB:
            {
                _sessionData.LabActivityCount++;
            }
            break;

            case GameSection.ARCADE:
            {
                _sessionData.ArcadeActivityCount++;
            }
            break;

            case GameSection.LEARNING:
            {
                _sessionData.LearningActivityCount++;
            }
            break;
        }
    }

    #endregion

    /// <summary>
    /// Fetches both input managers through ManagerDirector and subscribes OnKeyDown and OnTap;
    /// called from OnFullyInitialized.
    /// </summary>
    void RegisterForInputs()
    {
        KeystrokeManager km = ManagerDirector.Inst.GetManager<KeystrokeManager>();
        km.AddKeyListener(OnKeyDown);

        InputManager itm = ManagerDirector.Inst.GetManager<InputManager>();
        itm.AddTapListener(OnTap);
    }

    /// <summary>
    /// A second registration replaces the first after only a warning, so the last caller wins.
    /// </summary>
    public void RegisterSurfaceManager (SurfaceManager sm)
    {
        if(_currentSurfaceManager != null)
            Debug.LogWarning("WARNING: Attempt to Register Multiple Surface Managers");
        _currentSurfaceManager = sm;
    }

    public void RemoveSurfaceManager ()
    {
        _currentSurfaceManager = null;
    }

    /// <summary>
    /// Divides the longer screen side by the shorter, so orientation does not matter, then classes
    /// the ratio: above 1.8 is X, above 1.35 is Phone, and the rest are Tablet. E.g. 2436x1125
    /// gives 2.17 (X), 1920x1080 gives 1.78 (Phone) and 2048x1536 gives 1.33 (Tablet). A ratio of
    /// exactly 1.8 falls to Phone, and exactly 1.35 falls to Tablet.
    /// </summary>
    public void CalculateScreenType()
    {
        float ratio = 1f;

        if (Screen.width > Screen.height)
        {
            ratio = (float)Screen.width / (float)Screen.height;
        }
        else
        {
            ratio = (float)Screen.height / (float)Screen.width;
        }

        if (ratio > 1.8f)
        {
            _screenType = ScreenAspectType.X;
        }
        else if (ratio > 1.35)
        {
            _screenType = ScreenAspectType.Phone;
        }
        else
        {
            _screenType = ScreenAspectType.Tablet;
        }
    }

    public void SetGameSection(GameSection section)
    {
        CurrentGameSection = section;
        ChangeLoadingColors(CurrentGameSection);
    }

    /// <summary>
    /// Linear search that returns the first info whose Section matches, or null when none does; a
    /// null GameSectionInfos makes the foreach throw.
    /// </summary>
    public GameSectionInfo GetGameSectionInfo(GameSection section)
    {
        GameSectionInfo retval = null;

        foreach (GameSectionInfo info in GameSectionInfos)
        {
            if (info.Section == section)
            {
                retval = info;
                break;
            }
        }

        return retval;
    }

    /// <summary>
    /// Does nothing when the section has no info, the info has no RoomColor, or no LoadingScreen
    /// dialog is found.
    /// </summary>
    public void ChangeLoadingColors(GameSection section)
    {
        GameSectionInfo info = GetGameSectionInfo(section);
        if(info != null && info.RoomColor != null)
        {
            LoadingScreen_Ctrl load = Managers.DialogManager.GetDialog<LoadingScreen_Ctrl>("LoadingScreen");
            if(load != null)
            {
                load.SetGradient(info.RoomColor.Grad);
            }
        }
    }

    public void ToggleDebugKeys(bool active)
    {
        _debugKeysActive = active;
    }


    // This function will reset the app
    public void GoToStartLocation()
    {
        // The reload mode is set before GoTo so that the move to TitleSplash uses it.
        Managers.LocationManager.ReloadAssetsMode = ReloadAssetsMode.CheckAndUpdateStrict;
        Managers.LocationManager.GoTo("TitleSplash", null, false, false, false);
    }

    // A second tap within a second of the first opens the debug menu.
    public void DebugMenuTap()
    {
        // E.g. taps at 10.0 and 10.6 seconds differ by 0.6, so the menu opens. Every tap moves the
        // reference time, whether or not it opened the menu, so a third tap at 11.3 opens it
        // again. Because the reference starts at 0, a first tap within the first second of play
        // also opens it.
        if (Time.time - _prevDebugTap < 1f)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<DebugMain_Ctrl>("DebugDialog", "Dialog"));
        }
        _prevDebugTap = Time.time;
    }

    /// <summary>
    /// Each listed keystroke triggers one independent test action; keystrokes without a branch only
    /// produce the log line.
    /// </summary>
    public void OnKeyDown(Keystroke key)
    {
        if (! _debugKeysActive)
        {
            return;
        }

        Debug.Log("Touch Detected: " + key);

        if (key == Keystroke.A)
        {
            Managers.RewardManager.PrintNextReward();
        }
        else if (key == Keystroke.B)
        {
            // Runs the save manager's Firebase sync as a coroutine on this component, passing
            // true.
            StartCoroutine(Managers.SaveManager.SyncAllFirebaseData(true));
        }
        else if (key == Keystroke.C)
        {
            // Dumps the save JSON to TestSave.txt under Data.PDP_PATH; WriteAllText replaces any
            // earlier dump.
            string fileContentJson = Managers.SaveManager.GetSaveFileJson(true);

            System.IO.FileInfo file = new System.IO.FileInfo(System.IO.Path.GetDirectoryName(Data.PDP_PATH + "TestSave.txt"));
            file.Directory.Create();
            System.IO.File.WriteAllText(Data.PDP_PATH + "TestSave.txt", fileContentJson);
        }
        else if (key == Keystroke.D)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog", "Standard"));
        }
        else if (key == Keystroke.E)
        {
            // Writes a version-1 RewardSchedule listing eight reward types, in this order, to
            // RewardSchedule.txt.
            RewardSchedule schedule = new RewardSchedule();
            schedule.Id = "RewardSchedule";
            schedule.Version = 1;
            schedule.RewardTypes = new List<InvType>();
            schedule.RewardTypes.Add(InvType.Egg);
            schedule.RewardTypes.Add(InvType.AccessoryUI);
            schedule.RewardTypes.Add(InvType.Pattern);
            schedule.RewardTypes.Add(InvType.Sticker);
            schedule.RewardTypes.Add(InvType.Stamp);
            schedule.RewardTypes.Add(InvType.Instrument);
            schedule.RewardTypes.Add(InvType.LineArt);
            schedule.RewardTypes.Add(InvType.MoldModifier);
            Data.WriteData<RewardSchedule>(schedule, Data.PDP_PATH, "RewardSchedule.txt", false);
        }
        else if (key == Keystroke.F)
        {
            Debug.Log("LOADING...");
            Debug.Log("Cache Count: " + Caching.cacheCount);
            List<string> cachePaths = new List<string>();
            Caching.GetAllCachePaths(cachePaths);
            List<Hash128> hashes = new List<Hash128>();
            Caching.GetCachedVersions("effects", hashes);

            // Copies the current write cache into newCache under persistentDataPath, registers the
            // copy with Caching.AddCache and makes it the write cache; the logged paths show the
            // write cache before and after the switch.
            string newCachePath = System.IO.Path.Combine(Application.persistentDataPath, "newCache");
            Utils.DirectoryCopy(Caching.currentCacheForWriting.path, newCachePath, true);

            Debug.Log("Current Cache 01: " + Caching.currentCacheForWriting.path);

            UnityEngine.Cache newCache = Caching.AddCache(newCachePath);

            Debug.Log("Current Cache 02: " + Caching.currentCacheForWriting.path);

            Caching.currentCacheForWriting = newCache;

            Debug.Log("Current Cache 03: " + Caching.currentCacheForWriting.path);

            Caching.GetCachedVersions("effects", hashes);

            Debug.Log("Current Cache 03: " + Caching.currentCacheForWriting.path);
        }
        else if (key == Keystroke.G)
        {
            // Only logs the cache count and gathers the cache paths and the effects versions into
            // local lists.
            Debug.Log("UNLOADING...");
            Debug.Log("Cache Count: " + Caching.cacheCount);
            List<string> cachePaths = new List<string>();
            Caching.GetAllCachePaths(cachePaths);
            List<Hash128> hashes = new List<Hash128>();
            Caching.GetCachedVersions("effects", hashes);
        }
        else if (key == Keystroke.H)
        {
            Debug.Log("Switch to Cache: BASE");
            // The remote manager's cache and the asset bundle DataVersion are switched to the same
            // name: BASE here, SMALL_PAT under key J.
            Managers.RemoteManager.SwitchToCache("BASE");
            AssetBundles.AssetBundleManager.DataVersion = "BASE";

        }
        else if (key == Keystroke.I)
        {
            // Writes a sample AudioData with two bundles of two item names each to AudioData.txt.
            AudioData data = new AudioData();
            data.Bundles = new List<AudioItemData>();

            AudioItemData data1 = new AudioItemData();
            data1.Id = "audioBundle1";
            data1.Items = new List<string>();
            data1.Items.Add("audioItem1");
            data1.Items.Add("audioItem2");

            AudioItemData data2 = new AudioItemData();
            data2.Items = new List<string>();
            data2.Id = "audioBundle2";
            data2.Items.Add("audioItem3");
            data2.Items.Add("audioItem4");

            data.Bundles.Add(data1);
            data.Bundles.Add(data2);

            Data.WriteData<AudioData>(data, Data.PDP_PATH, "AudioData.txt", false);
        }
        else if (key == Keystroke.J)
        {
            Debug.Log("Switch to Cache: SMALL_PAT");
            Managers.RemoteManager.SwitchToCache("SMALL_PAT");
            AssetBundles.AssetBundleManager.DataVersion = "SMALL_PAT";
        }
        else if (key == Keystroke.K)
        {
            // Asks the current location, fetched as a HabitatLocation, to save its habitat state.
            HabitatLocation habLoc = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
            habLoc.SaveHabitatState();
        }
        else if( key == Keystroke.M)
        {
            Debug.Log("Generating Habitat Save Data File.");
            // Writes HabitatSave_Beach.txt containing two objects, name1 and name2, both with zero
            // vectors.
            HabitatSaveData data = new HabitatSaveData();
            HabitatObjectData d1 = new HabitatObjectData("name1", Vector3.zero, Vector3.zero, "settings", false, string.Empty);
            HabitatObjectData d2 = new HabitatObjectData("name2", Vector3.zero, Vector3.zero, "settings", false, string.Empty);
            data.Objects.Add(d1);
            data.Objects.Add(d2);
            Data.WriteData<HabitatSaveData>(data, Data.PDP_PATH, "HabitatSave_Beach.txt", false);
        }
        else if (key == Keystroke.N)
        {
            Managers.RewardManager.FillRewardQueue(null);
        }
        else if (key == Keystroke.O)
        {
            string citeData = Managers.UnlocksManager.PrintUnlocks();
        }
    }

    public void OnLoadComplete(BundlePathData data, bool success)
    {
        Debug.Log("Load Data Complete: ");
    }

    public void OnWriteComplete(bool success)
    {
        Debug.Log("Write Data Complete");
    }

    public void OnTap(Vector3 position)
    {
    }
}
