/*
 * Loads the admin and player data from JSON files on device at startup, creating and writing fresh
 * ones when a file is missing or unreadable. When the Firebase backend is active, it then signs in
 * anonymously if needed and syncs global data, admin data, player data and remote config in turn.
 * Every backend call reports through a callback that sets a local status, and the calling
 * coroutine yields one frame at a time until that status leaves its waiting values. Save methods
 * skip work unless the data is dirty or forced, and then write to device before calling the
 * backend.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class SaveManager : GameTools.ManagerBase
{
    EvmevanSaveFile _saveFile;
    AdminData _admin;
    GlobalData _global;
    EditorData _editor;
    GameTools.BackendManager.StatusCode _readStatus;

    /// <summary>
    /// The file holds JSON from JsonUtility despite its .txt extension.
    /// </summary>
    string SaveFilePath { get { return Data.PDP_PATH + "GameSave/PlayerSave.txt"; } }
    string AdminFilePath { get { return Data.PDP_PATH + "GameSave/Admin.txt"; } }

    public EvmevanSaveFile SaveFile { get { return _saveFile; } }
    public AdminData Admin { get { return _admin; } }
    public GlobalData Global { get { return _global; } set { _global = value; } }
    public string CurrentMember
    {
        // Valid only after ParsePlayerSaveData has set _saveFile.
        get { return _saveFile.PlayerId; }
    }

    public string LastActiveMember
    {
        get
        {
            // Falls back to "Default" when there is no admin data or no name stored; that name is
            // also used to start any new player save.
            if (_admin != null && !string.IsNullOrEmpty(_admin.LastActiveMember))
            {
                return _admin.LastActiveMember;
            }

            return "Default";
        }
    }

    //***********************
    // INITIALIZATION
    //***********************
    public override IEnumerator RunInitialization()
    {
        Debug.Log("<===== Initializing Save Manager =====>");        
        // Local data must be loaded first so the merges in the sync have device data to work with.
        yield return ParseAllSaveData();

        if (Managers.BackendManager.FirebaseActive) {
            yield return InitSyncAllData();
        }

        // Initialization ends here; RunSetup later moves the state to Complete.
        InitState = GameTools.InitState.Initialized;
        yield return null;
    }

    public override IEnumerator RunSetup()
    {
        Debug.Log("Setting Up Save Manager");
        InitState = GameTools.InitState.Complete;
        yield return null;
    }

    //***********************
    // INITIAL SYNCING
    //***********************
    private IEnumerator InitSyncAllData()
    {
        Debug.Log("Starting Data Sync with Firebase.");

        // An existing signed-in user goes straight to the sync, without refreshing systems.
        if (Managers.BackendManager.HasAuthenticatedUser)
        {
            Debug.Log("Game already Has Authenticated User: " + Managers.BackendManager.GetUserID() + " - Authentication Type: " + Managers.BackendManager.CurrentAuthType);
            yield return SyncAllFirebaseData(false);
        }
        else
        {
            // Starts at eWorking, and the loop below waits until the callback replaces it.
            GameTools.BackendManager.StatusCode code = GameTools.BackendManager.StatusCode.eWorking;
            ServerResponse response = new ServerResponse(
                delegate(GameTools.BackendManager.StatusCode iStatus, string iMessage)
                {
                    code = iStatus;
                    Debug.Log("Init Anonymous Authenticate Complete with: " + iStatus.ToString() + " - " + iMessage);
                }
            );

            Debug.Log("No existing Authenticated User was Found. Authenticating Anonymously.");
            Managers.BackendManager.AuthenticateAnonymously(response);

            while (code == GameTools.BackendManager.StatusCode.eWorking) 
            {
                yield return null;
            }

            // The sync runs whatever status the anonymous sign-in returned.
            yield return SyncAllFirebaseData(false);
        }        
        yield return null;
    }

    //***********************
    // PUBLIC INTERFACE
    //***********************

    /// <summary>
    /// Runs a sync of all data against firebase data.
    /// </summary>
    /// <returns>The all firebase data.</returns>
    public IEnumerator SyncAllFirebaseData(bool refreshSystems)
    {
        Debug.Log("Syncing All Data with Firebase");
        // Each step finishes before the next one starts, so global data is in place before the
        // admin and player merges.
        yield return SyncGlobalData();
        yield return SyncFirebaseAdminData();
        yield return SyncFirebasePlayerData(refreshSystems);
        yield return SyncFirebaseRemoteConfig();
        Debug.Log("Firebase Sync Complete");

        yield return null;
    }

    public IEnumerator SyncFirebasePlayerData(bool refreshSystems)
    {
        // Starting at eNone and waiting on both eNone and eWorking covers a backend that has not
        // yet reported that it is working.
        GameTools.BackendManager.StatusCode code = GameTools.BackendManager.StatusCode.eNone;
        EvmevanSaveFile saveFile = null;
        PlayerDataReturn callback = new PlayerDataReturn(
            delegate(EvmevanSaveFile data, GameTools.BackendManager.StatusCode status, string message)
            {
                saveFile = data;
                code = status;
                Debug.Log("PlayerSave Downloaded: " + code.ToString() + " - " + message);
            }
        );

        Managers.BackendManager.GetPlayerData(callback);

        while (code == GameTools.BackendManager.StatusCode.eNone || code == GameTools.BackendManager.StatusCode.eWorking) {
            yield return null;
        }

        if (code == GameTools.BackendManager.StatusCode.eSuccess)
        {
            bool fbChanged;
            bool deviceChanged;
            // Both flags are set by EvmevanSaveFile.Merge, which receives the downloaded save.
            MergePlayerData(saveFile, out fbChanged, out deviceChanged);

            if (refreshSystems)
            {
                // Systems are refreshed after the merge and before any save.
                yield return RefreshSystems();
            }

            if (deviceChanged) {
                // The forced save writes the device file and then also calls the backend player
                // write.
                yield return SavePlayerData(true);
            }
            
            if (fbChanged) {
                yield return Managers.BackendManager.WritePlayerData(null);
            }
        }
        else {
            // On any status other than success, WritePlayerData is still called, with no callback.
            yield return Managers.BackendManager.WritePlayerData(null);
        }

        yield return null;
    }

    public IEnumerator SyncFirebaseAdminData()
    {
        GameTools.BackendManager.StatusCode code = GameTools.BackendManager.StatusCode.eNone;
        AdminData fbData = null;
        AdminDataReturn callback = new AdminDataReturn(
            delegate(AdminData data, GameTools.BackendManager.StatusCode status, string message) {
                fbData = data;
                code = status;
                Debug.Log("PlayerSave Downloaded: " + code.ToString() + " - " + message);
            }
        );

        Managers.BackendManager.GetAdminData(callback);

        while (code == GameTools.BackendManager.StatusCode.eNone || code == GameTools.BackendManager.StatusCode.eWorking) {
            yield return null;
        }

        if (code == GameTools.BackendManager.StatusCode.eSuccess)
        {
            bool fbChanged;
            bool deviceChanged;
            // MergeAdminData always sets fbChanged true and deviceChanged false. A successful
            // download therefore always leads to a backend write and never to a device rewrite.
            MergeAdminData(fbData, out fbChanged, out deviceChanged);

            if (deviceChanged) {
                yield return SaveAdminData(true);
            }

            if (fbChanged) {
                yield return Managers.BackendManager.WriteAdminData(null);
            }
        }
        else
        {
            yield return Managers.BackendManager.WriteAdminData(null);
        }
    }

    public IEnumerator SyncGlobalData()
    {
        GameTools.BackendManager.StatusCode status = GameTools.BackendManager.StatusCode.eWorking;
        GlobalDataReturn response = new GlobalDataReturn(
            delegate(GlobalData iData, GameTools.BackendManager.StatusCode iStatus, string iMessage)
            {
                // _global takes whatever the callback delivers, whatever the status.
                _global = iData;
                status = iStatus;
                Debug.Log("Sync Global Data finished with: " + iStatus.ToString() + " - " + iMessage);
            }        
        );

        Managers.BackendManager.GetGlobalData(response);

        // Only eWorking is waited on here, as in the remote config sync.
        while (status == GameTools.BackendManager.StatusCode.eWorking) {
            yield return null;
        }

        Debug.Log("SyncGlobalData Complete");
    }

    public IEnumerator SyncFirebaseRemoteConfig()
    {
        GameTools.BackendManager.StatusCode status = GameTools.BackendManager.StatusCode.eWorking;
        Managers.BackendManager.FetchRemoteConfigData(new ServerResponse(
            delegate(GameTools.BackendManager.StatusCode iStatus, string iMessage)
            {
                status = iStatus;
                Debug.Log("SyncFirebaseRemoteConfig finished with: " + iStatus.ToString() + " - " + iMessage);
            }
        ));

        while (status == GameTools.BackendManager.StatusCode.eWorking) {
            yield return null;
        }
    }

    //***********************
    // WRITE METHODS
    //***********************
    public IEnumerator SaveAllData(bool force)
    {
        // Player data first, then admin data; each checks its own dirty flag unless forced.
        yield return SavePlayerData(force);
        yield return SaveAdminData(force);
    }

    public IEnumerator SavePlayerData(bool force = false)
    {
        // Without force, a clean save file skips both the device write and the backend write.
        if (!SaveFile.IsDirty && !force){
            yield break;
        }

        Debug.Log("Begining Write Player Save File.");        
        yield return WritePlayerDataToDevice();
        yield return Managers.BackendManager.WritePlayerData(null);
    }

    public IEnumerator SavePlayerRecord(SaveRecordType type, bool force = false)
    {
        // Only the chosen record's flag gates the call, but once it passes, the whole save file is
        // written.
        if (!GetRecord(type).IsDirty && !force) {
            yield break;
        }

        Debug.Log("Begining Write Player Save File.");        
        yield return WritePlayerDataToDevice();
        yield return Managers.BackendManager.WritePlayerData(null);
    }

    public IEnumerator SaveAdminData(bool force)
    {
        if (!_admin.IsDirty && !force)  {
            yield break;
        }

        Debug.Log("Begining Write Admin File.");
        yield return WriteAdminDataToDevice();
        yield return Managers.BackendManager.WriteAdminData(null);
    }

    public IEnumerator ClearPlayerSaveData()
    {
        // The new save starts for the last active member. The forced save then writes it to device
        // and calls the backend write.
        _saveFile = new EvmevanSaveFile(LastActiveMember);
        yield return null;
        yield return SavePlayerData(true);
        Debug.Log("Clear Save File Complete.");
    }

    //***********************
    // Getters
    //***********************
    public BaseRecord GetRecord(SaveRecordType type)
    {
        // Five record types map to properties of the save file; any other value returns null.
        switch (type)
        {
            case SaveRecordType.Onboarding: return _saveFile.Onboarding;
            case SaveRecordType.Rewards: return _saveFile.Rewards;
            case SaveRecordType.Session: return _saveFile.Session;
            case SaveRecordType.Trophies: return _saveFile.Trophies;
            case SaveRecordType.Games: return _saveFile.Games;
        }

        return null;
    }

    public string GetSaveFileJson(bool pretty)
    {
        // JsonUtility includes only public fields and fields marked SerializeField.
        string json = JsonUtility.ToJson(SaveFile);
        // The compact JsonUtility output is returned unless pretty is set.
        if (pretty) {
            json = JsonFormatter.PrettyPrint(json);
        }

        return json;
    }

    //***********************
    // METHODS
    //***********************
    IEnumerator ParseAllSaveData()
    {
        Debug.Log("Loading All Save Data From Device.");
        // Admin data is parsed first because creating a new player save reads LastActiveMember
        // from it.
        yield return ParseAdminSaveData();
        yield return ParsePlayerSaveData();
    }

    IEnumerator ParsePlayerSaveData()
    {
        string json = string.Empty;
        _saveFile = null;
        
        // An IO error is logged and leaves json empty, which later leads to a fresh save file.
        try
        { 
            string directory = Path.GetDirectoryName(SaveFilePath);
            
            //try to get the info about the directory, if it doesn't exist, create it.
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }
            
            // A missing file is not an error; json simply stays empty.
            if (File.Exists(SaveFilePath)) {
                json = File.ReadAllText(SaveFilePath);
            }
            else {
                Debug.Log("No Player Save File found on Device.");
            }
        }
        catch (Exception ex) {
            Debug.LogWarning("Loading Player Save Data: " + ex.Message);
            _saveFile = null; // just incase...
        }

        // These yields spread reading, parsing and creation over separate frames.
        yield return null;

        if (!String.IsNullOrEmpty(json))
        {
            try
            {
                _saveFile = JsonUtility.FromJson<EvmevanSaveFile>(json);
            }
            catch (Exception ex) {
                // A save that does not parse stays null and is replaced below.
                Debug.LogWarning("Parsing Player Save Data: " + ex.Message);
            }

            // A file that parses but has no PlayerId counts as invalid and is replaced.
            if (_saveFile != null && string.IsNullOrEmpty(_saveFile.PlayerId))
            {
                Debug.Log("Player Save File is invalid. No Player ID. Creating a new Save file.");
                _saveFile = null;
            }
        }

        yield return null;

        if (_saveFile == null)
        {
            //create a new save file
            Debug.LogWarning("Creating New Player Save File.");
            _saveFile = new EvmevanSaveFile(LastActiveMember);

            // A new save is written to device only; no backend write happens here.
            yield return WritePlayerDataToDevice();
        }
    }

    IEnumerator ParseAdminSaveData()
    {
        string json = string.Empty;
        // Cleared first so that any failure below leaves it null and triggers creation of new
        // admin data.
        _admin = null;

        try
        {            
            string directory = Path.GetDirectoryName(AdminFilePath);

            //try to get the info about the directory, if it doesn't exist, create it.
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            if (File.Exists(AdminFilePath)) {
                json = File.ReadAllText(AdminFilePath);
            }
            else {
                Debug.Log("No Admin Save File found on Device.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Error Loading Admin Save Data: " + ex.Message);
            _admin = null;
        }

        yield return null;

        if (json != null && json.Length > 0)
        {
            try
            {
                // A parse failure is logged and leaves _admin null, so a new AdminData is created
                // below.
                _admin = JsonUtility.FromJson<AdminData>(json);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Parsing Admin Save Data: " + ex.Message);
            }
        }

        yield return null;

        if (_admin == null)
        {
            Debug.LogWarning("Creating New Admin Save File.");
            // New admin data has the minimum-date LastModified and is written to device at once.
            _admin = new AdminData();
            yield return WriteAdminDataToDevice();
        }
    }

    IEnumerator ParseEditorData()
    {
        Debug.Log("Loading Editor Data from Disk.");

        string json = string.Empty;
        // Starts as an empty EditorData so _editor is set even when no file exists.
        _editor = new EditorData();
        string path = Data.PDP_PATH + "GameSave/EditorData.txt";
        
        string directory = Path.GetDirectoryName(path);

        //try to get the info about the directory, if it doesn't exist, create it.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        if (File.Exists(path))
        {
            json = File.ReadAllText(path);
        }

        if (json != null && json.Length > 0)
        {
            _editor = JsonUtility.FromJson<EditorData>(json);
        }

        yield return null;
    }

    IEnumerator WriteAdminDataToDevice()
    {
        string dataJson = JsonUtility.ToJson(_admin);
        yield return null;

        FileInfo fileInfo = new FileInfo(Path.GetDirectoryName(AdminFilePath));
        fileInfo.Directory.Create();
        File.WriteAllText(AdminFilePath, dataJson);
        yield return null;
        // The dirty flag is cleared only after the file has been written.
        _admin.IsDirty = false;
    }

    IEnumerator WritePlayerDataToDevice()
    {
        string js = JsonUtility.ToJson(_saveFile);
        // Serialising happens one frame before the file write.
        yield return null;
        
        FileInfo fileInfo = new FileInfo(Path.GetDirectoryName(SaveFilePath));
        fileInfo.Directory.Create();
        File.WriteAllText(SaveFilePath, js);

        yield return null;

        // Called only after the file write has returned.
        _saveFile.FinishWriteToDevice();
    }

    void MergePlayerData(EvmevanSaveFile fbData, out bool fbChanged, out bool deviceChanged)
    {
        Debug.Log("Merging Firebase Save Data with Device Save Data");
        fbChanged = false;
        // These defaults are replaced by the out values that Merge assigns.
        deviceChanged = true;

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        // Merge appends its notes to the shared builder, which is then logged as one message.
        _saveFile.Merge(fbData, out fbChanged, out deviceChanged, ref sb);

        Debug.Log(sb.ToString());
    }

    void MergeAdminData(AdminData fbData, out bool fbChanged, out bool deviceChanged)
    {
        // The downloaded data is not examined; the flags are fixed.
        fbChanged = true;
        deviceChanged = false;
    }

    IEnumerator RefreshSystems()
    {
        // Rewards, unlocks and onboarding refresh their save data in that order.
        yield return Managers.RewardManager.RefreshSaveData(true);
        yield return Managers.UnlocksManager.RefreshSaveData();
        yield return Managers.OnboardingManager.RefreshSaveData();
    }

    /// <summary>
    /// The body is empty, so calling this stores nothing.
    /// </summary>
    public void DebugSaveEditorAuthDataToDevice(string name, string pass)
    {
    }
}
