/*
 * Manager holding one parsed DataFile per concrete type and serving them by type. Initialization,
 * when asset bundle setup succeeded, starts one subtask per JSON text asset through a
 * CoroutineJoin, parses each with JsonUtility, stores it under its runtime type and waits for all
 * before marking itself initialized. Reset clears the table and reloads the same set. Lookups of
 * an absent type log an error and return null.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class DataHub : GameTools.ManagerBase {

	public static DataHub _instance;
	
	/// <summary>
	/// Keyed by the stored object's runtime type, not by a base type.
	/// </summary>
	Dictionary<Type, DataFile> _data = new Dictionary<Type,DataFile>();


	public override	IEnumerator RunInitialization()  {
		
        Debug.Log("Begin Datahub Init");
        // If bundle setup failed nothing is loaded, yet InitState still becomes Initialized, so
        // later GetData calls log errors and return null.
        if(Managers.AssetBundleHelperManager.SetUpSuccessful) {
            yield return StartCoroutine(LoadAllDataAsync());
        }

        InitState = GameTools.InitState.Initialized;
        yield return null;
	}

	  /// <summary>
	  /// Runs the setup stage. 
	  /// </summary>
	  /// <returns>The setup stage.</returns>
	  public  override	IEnumerator RunSetup(){

		InitState = GameTools.InitState.Complete;
		yield return null;
	}



	public override IEnumerator Reset(Action<string> _finished = null)
    {
        Debug.Log("Reset Data hub");
        // Clearing first matters because the loaders use Dictionary.Add, which throws on a type
        // already present.
        _data.Clear();
        yield return StartCoroutine(LoadAllDataAsync());
    }

	void LoadDefaultData(){

		GameConfigData defaultData = Data.LoadFromResources<GameConfigData>("DataFiles/", "DefaultGameConfigData", false);
		if(defaultData == null){
			defaultData = new GameConfigData();
		}
		// Add throws if a GameConfigData is already stored.
		_data.Add(defaultData.GetType(), defaultData);
	}



	public T GetData<T>() where T : DataFile{
		
		Type type = typeof(T);
		// The as cast gives null when the entry is missing.
		T result = GetData(type) as T;
		return result;
	}
	
	public DataFile GetData(Type dataType) {
		DataFile dataObject = null;		
		_data.TryGetValue(dataType, out dataObject);
		if (null == dataObject) {
			Debug.LogError("Error - Data File: " + dataType.ToString() + " was not found.");
		}
		return dataObject;	
	}

	public IEnumerator LoadAllDataAsync() {

		var asyncTasks = new CoroutineJoin (this);

		LoadSimpleData<GameConfigData>("GameConfigData", asyncTasks);
		LoadSimpleData<BrushesData>("BrushesData", asyncTasks);
		LoadSimpleData<ColorsData>("ColorsData", asyncTasks);
		LoadSimpleData<RoughPatternsData>("RoughPatternsData", asyncTasks);
		LoadSimpleData<ToolsData>("ToolsData", asyncTasks);
		LoadSimpleData<PatternsData>("PatternsData", asyncTasks);
		LoadSimpleData<StickersData>("StickersData", asyncTasks);
		LoadSimpleData<StampsData>("StampsData", asyncTasks);
		LoadSimpleData<ColoringBooksData>("ColoringBooksData", asyncTasks);
		LoadSimpleData<ColoringPagesData>("ColoringPagesData", asyncTasks);
		LoadSimpleData<LineArtData>("LineArtData", asyncTasks);
		LoadSimpleData<EffectsData>("EffectsData", asyncTasks);
		// The asset name differs from the type here; CharacterAnimationData is read from the
		// PetAnimationData asset.
		LoadSimpleData<CharacterAnimationData>("PetAnimationData", asyncTasks);
		LoadSimpleData<CrayonAnimationData>("CrayonAnimationData", asyncTasks);
		LoadSimpleData<PetOptionsData>("PetOptionsData", asyncTasks, (data =>
		{
		    // Runs after the parsed object has been stored in the table.
		    data.PostLoadInit();
		}));
		LoadSimpleData<AccessoriesData>("AccessoriesData", asyncTasks);
		LoadSimpleData<PetTreatsData>("PetTreatsData", asyncTasks);
		LoadSimpleData<PetActivitiesData>("PetActivitiesData", asyncTasks);
		LoadSimpleData<AudioData>("AudioData", asyncTasks);
		LoadSimpleData<InstrumentsData>("InstrumentsData", asyncTasks);
		LoadSimpleData<MoldsData>("MoldsData", asyncTasks);
		LoadSimpleData<ShapesData>("ShapesData", asyncTasks);
		// UnlocksData comes from the DefaultUnlocksData asset.
		LoadSimpleData<UnlocksData>("DefaultUnlocksData", asyncTasks);
		LoadSimpleData<RewardSchedule>("RewardSchedule", asyncTasks);
		LoadSimpleData<VideosData>("VideosData", asyncTasks);
		LoadSimpleData<LettersData>("LettersData", asyncTasks);
		// Resumes only after every subtask started above has finished.
		yield return asyncTasks.WaitForAll ();
	}

	void LoadSimpleData<T>(string assetName, CoroutineJoin coroutineJoin, Action<T> callback = null)
		where T : DataFile
	{
		coroutineJoin.StartSubtask (
			Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<TextAsset> (assetName, false,
				(txtData =>
				{
					if (txtData != null) {
						T newData = JsonUtility.FromJson<T> (txtData.text);
						// FromJson<T> builds a T, so the key is typeof(T); loading the same type
						// twice without a Clear throws here.
						_data.Add (newData.GetType (), newData);

						if (callback != null)
							callback(newData);
					}
					else {
						// A missing asset is only logged; the type stays absent and GetData
						// returns null for it.
						Debug.LogErrorFormat("DataHub: Missing DataFile {0}!", typeof(T).ToString());
					}
				}))
		);
	}
	
	/// <summary>
	/// Inserts or replaces, unlike the Add calls in the loaders.
	/// </summary>
	private void AddDataFile(DataFile data)
	{
		if (!_data.ContainsKey(data.GetType())) 
		{
			_data.Add(data.GetType(), data);
		}
		else 
		{
			_data[data.GetType()] = data;
		}	
	}
}

/// <summary>
/// Completion callback for Data.WriteDataAsync, called on the main thread.
/// </summary>
public delegate void DataWriteDelegate(bool success);
/// <summary>
/// Completion callback for Data.LoadDataAsync; success is true only when data is not null.
/// </summary>
public delegate void DataLoadDelegate<T>(T data, bool success);

// The debug screens, the RewardSched files, CreateAPageHUD_Ctrl, ErrorRecovery_Ctrl and ExpandableNav_Ctrl
// import this namespace for DataHub; DataHub itself stays in the global namespace.
namespace GameTools.DataHub { }
