/*
 * Loads a pet habitat from a saved layout, enters it with a focused pet's activity dialog, and
 * writes the layout back on exit. Initialize reads whether the player came from the overworld.
 * LoadSaveData then takes the default layout in that case, or the per-habitat save file otherwise,
 * and waits for the callback. InitializeAsync then loads pet inventories and places the objects,
 * and Exit saves state before terminating the environment.
 */
using UnityEngine;
using System.Collections;

public class HabitatLocation : LocationController
{
    public Habitat_Environment Env;
    public string HabitatName;

    private HabitatSaveData _saveData;
    private bool _saveDataLoaded;
    private bool _arriveFromOverworld;

    /// <summary>
    /// Per-habitat file name: a HabitatName of Den gives HabitatSave_Den, stored as
    /// GameSave/HabitatSave_Den.txt and also used for the default in Resources/Habitats.
    /// </summary>
    private string SaveFileName
    {
        get
        {
            return "HabitatSave_" + HabitatName;
        }
    }

    protected override void Initialize()
    {
        Debug.Log("Init Habitat: " + _name);

        _arriveFromOverworld = false;
        _saveState.GetBool(DEST, "FromOverworld", ref _arriveFromOverworld);

        StartCoroutine(LoadSaveData());
    }

    public IEnumerator LoadSaveData()
    {
        Debug.Log("Loading Save Data.");
        // Arriving from the overworld skips the player's file and takes the default layout through
        // the failure branch of FinishLoadSaveData.
        if (_arriveFromOverworld)
        {
            FinishLoadSaveData(null, false);
        }
        else
        {
            Data.LoadDataAsync<HabitatSaveData>(Data.PDP_PATH + "GameSave/", SaveFileName + ".txt", false, FinishLoadSaveData);
        }

        // Polls every frame until FinishLoadSaveData sets the flag; a null result is logged, but
        // setup still goes on.
        while (!_saveDataLoaded)
        {
            Debug.Log("waiting to load save data.");
            yield return null;
        }

        if (_saveData == null)
        {
            Debug.LogError("Unable to Load Habaitat Save Data.");
        }

        StartCoroutine(InitializeAsync());
    }

    protected override IEnumerator InitializeAsync()
    {
        float prevTime = Time.time;
        Debug.Log("==>* HabitatLocation: START  " + Time.time);

        CoroutineJoin join = new CoroutineJoin(this);
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetActivity));
        yield return join.WaitForAll();

        // Objects and touchables are placed from _saveData only after both pet inventories finish
        // loading.
        Env.Initialize();
        Env.PlaceObjects(_saveData);
        Env.SetTouchables(_saveData);

        Debug.Log("==>* HabitatLocation: END  Time: " + Time.time + "  Delta: " + (Time.time - prevTime));
        InitComplete(true);
    }

    public void LoadDefaultSave()
    {
        Debug.Log("Loading Default Save Data.");
        _saveData = Data.LoadFromResources<HabitatSaveData>("Habitats/", SaveFileName, false);
        if (_saveData == null)
        {
            Debug.LogError("Could not load Habaitat Save Data.");
        }
    }

    /// <summary>
    /// Falls back to the bundled default on failure or null data. The loaded flag is set in every
    /// case, which ends LoadSaveData's wait.
    /// </summary>
    public void FinishLoadSaveData(HabitatSaveData data, bool success)
    {
        if (!success || data == null)
        {
            LoadDefaultSave();
        }
        else
        {
            _saveData = data;
        }

        _saveDataLoaded = true;
        if (_saveData != null)
        {
            _saveData.Print();
        }
    }

    protected override void Enter()
    {
        //Load up PetActivity Dialog
        string focusPetId = string.Empty;
        // The focus pet comes from destination data, or else is the character nearest the camera.
        // With a pet, entry waits until the activity dialog is shown and wired to the environment;
        // with none, the environment is entered at once.
        _saveState.GetString(DEST, "FocusPet", ref focusPetId);

        if (string.IsNullOrEmpty(focusPetId))
        {
            Character pet = Env.GetClosestCharacter(Env.EnvCam.transform.position);
            if(pet != null)
            {
                focusPetId = pet.Id;
            }
        }

        if (!string.IsNullOrEmpty(focusPetId))
        {
            Env.SetFocusPet(focusPetId);
            StartCoroutine(Managers.DialogManager.ShowAsync<PetActivity_Ctrl>("PetActivityDialog", "Standard", null, null, (PetActivity_Ctrl ctrl) =>
           {
               Env.ActivityDialog = ctrl;
               ctrl.SetEnvironment(Env);
               EnterEnvironment();
           }));
        }
        else
        {
            EnterEnvironment();
        }
    }

    private void EnterEnvironment()
    {
        Debug.Log("Entering Habitat Location.");
        Env.Enter(() => { Entered(true); });
    }

    protected override void Exit(bool back)
    {
        // Tells the next location which habitat was left.
        Managers.LocationManager.SetDestinationData("FromHabitat", HabitatName);
        Managers.DialogManager.Remove("PetActivityDialog");
        
        SaveHabitatState();
        Env.Terminate();
        Exited(true);
    }

    public override string Parent
    {
        get
        {
            return "PetsMap";
        }
    }

    public void SaveHabitatState()
    {
        // Stacks are collapsed first, so each object's data is taken in its collapsed state.
        Env.CollapseAllStacksInstant();

        HabitatSaveData data = new HabitatSaveData();
        data.Objects = new System.Collections.Generic.List<HabitatObjectData>();

        System.Collections.Generic.List<EnvObject> envObjects = Env.EnvObjects;
        for (int i = 0; i < envObjects.Count; i++)
        {
            HabitatObjectData hdata = envObjects[i].GenerateObjectData();
            data.Objects.Add(hdata);
        }

        foreach (Touchable tar in Env.Touchables.Values)
        {
            HabitatTouchableData data2 = tar.GetTouchableData();
            data.Touchables.Add(data2);
        }

        // Written to the same path LoadSaveData reads, and not awaited.
        Data.WriteDataAsync<HabitatSaveData>(data, Data.PDP_PATH + "GameSave/", SaveFileName + ".txt", false);
    }

    void Start () 
	{
		
	}
	
	void Update () 
	{
	
	}
}
