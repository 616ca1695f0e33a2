using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using GameTools;

//************************************
// Global handler for loading / saving user custom pet data
//************************************
public class PetBuilder : ManagerBase
{
	/// <summary>
	/// Save data lives under Data.PDP_PATH; pets and habitat assignments share this folder,
	/// textures sit in a subfolder of it.
	/// </summary>
	private const string _userPetsFolder = "UserPets/";
	private const string _userPetsFilename = "UserPets.txt";
	private const string _userPetsTextureFolder = "Textures/";

	private const string _habitatAssignmentsFilename = "HabitatAssignments.txt";

	public string UserPetsPath
	{
		get { return _userPetsPath; }
	}
	public string UserPetsTexturePath
	{
		get { return Path.Combine(_userPetsPath, _userPetsTextureFolder); }
	}

	// The full path to the Pet save data
	private string _userPetsPath;

	// List of pets defined by user
	private UserPets _userPets = new UserPets();
	public List<PetDefinition> PetsList
	{
		get { return _userPets.Pets; }
	}

	// List of Colors for Pet Eggs
	private List<string> _baseColorOptions = new List<string>();

	// Keeps track of which pet is assigned to which habitat for pet team in habitat
	private PetHabitatAssignments _habitatAssignments = new PetHabitatAssignments();

	//--------------------------------------
	// Init
	//--------------------------------------
	public override IEnumerator RunInitialization()
	{
		// Look up path
		_userPetsPath = Path.Combine(Data.PDP_PATH, _userPetsFolder);

		// Load Stored Pet data
		LoadUserPets();

		// Load Habitat - Pet id assignments
		LoadHabitatAssignments();

		// Load best guesses for random color options
		LoadEggColors();

		InitState = GameTools.InitState.Initialized;
		yield return null;
	}

	public override IEnumerator RunSetup()
	{
		InitState = GameTools.InitState.Complete;
		yield return null;
	}

	public override void OnFullyInitialized()
	{
		base.OnFullyInitialized();
	}

	public override IEnumerator Reset(Action<string> _finished)
	{
		_baseColorOptions = new List<string>();
		LoadEggColors();

		yield return null;
	}

	//--------------------------------------
	// UserPets
	//--------------------------------------
	public void LoadUserPets()
	{
		string filepath = Path.Combine(_userPetsPath, _userPetsFilename);
		// A missing file is not an error: the empty UserPets created at construction stays in use.
		if (!File.Exists(filepath))
		{
			return;
		}

		bool isEncoded = false;

		// On a failed load the previous in-memory list is kept rather than replaced with null.
		UserPets loadedPetList = Data.LoadData<UserPets>(_userPetsPath, _userPetsFilename, isEncoded);
		if (loadedPetList != null)
		{
			_userPets = loadedPetList;
		}
		else
		{
			Debug.LogError("Error loading UserPets data!");
		}
	}

	public void SaveUserPets()
	{
		bool isEncoded = false;
		bool result = Data.WriteData<UserPets>(_userPets, _userPetsPath, _userPetsFilename, isEncoded);
		if (result == false)
		{
			Debug.LogError("Error writing UserPets data!");
		}
	}

	/// <summary>
	/// Every add writes the whole pet list to disk straight away.
	/// </summary>
	public void AddUserPet(PetDefinition petDef)
	{
		_userPets.Pets.Add(petDef);

		// Save changes
		SaveUserPets();
	}

	/// <summary>
	/// Linear search; returns the first match, so duplicate ids resolve to the earlier pet.
	/// </summary>
	public PetDefinition GetUserPet(string petId)
	{
		foreach (PetDefinition petDef in _userPets.Pets)
		{
			if (petDef.Id == petId)
			{
				return petDef;
			}
		}

		return null;
	}

	public PetDefinition GetRandomUserPet()
	{
		if (_userPets.Pets.Count == 0)
		{
			return null;
		}

		// Unity's integer Range excludes the maximum, so the index is always within the list.
		int rndIdx = UnityEngine.Random.Range(0, _userPets.Pets.Count);
		return _userPets.Pets[rndIdx];
	}

	public PetDefinition GenerateRandomPet()
	{
		PetOptionsData options = Managers.DataHub.GetData<PetOptionsData>();
		PetDefinition petDef = new PetDefinition();
		petDef.Id = Guid.NewGuid().ToString();
		petDef.BaseAsset = options.BaseAssetId;

		PetPartType[] partTypes = EnumUtils.GetEnumArray<PetPartType>();
		foreach(PetPartType partType in partTypes)
		{
			// NONE is not a real part and BASE comes from BaseAssetId, so neither is picked as a
			// part.
			if (partType == PetPartType.NONE || partType == PetPartType.BASE)
			{
				continue;
			}

			// A part type with no options yields null and is simply left off the pet.
			PetPartData partData = options.PickRandomPart(partType);
			if (partData != null)
			{
				petDef.Parts.Add(partData.Id);
			}
		}

		// With no egg colours loaded, BaseColor stays unset and GetBaseColor falls back to white.
		if (_baseColorOptions.Count > 0)
		{
			// Pick a random color from one of the base pet body colors
			int rndIdx = UnityEngine.Random.Range(0, _baseColorOptions.Count);
			petDef.BaseColor = _baseColorOptions[rndIdx];
		}

		return petDef;
	}

	/// <summary>
	/// Builds a fixed pet without touching DataHub, so it works even when option data is
	/// unavailable.
	/// </summary>
	public PetDefinition GenerateDefaultPet()
	{
		// Normally we store asset ids not names, but don't want to invoke
		// DataHub to find the right PetBase, so hardcoding for improved performance
		PetDefinition petDef = new PetDefinition()
		{
			Id = Guid.NewGuid().ToString(),
			BaseAsset = "PetBasePrefab",
			Parts =
			{
				"PetPart_Antenna_01",
				"PetPart_Tail_01",
			},

			BaseColor = "8955D6"
		};

		return petDef;
	}

	public GameObject InstantiatePet(PetDefinition petDef, Transform parent, InstantiatePetCallback callback = null)
	{
		return InstantiatePet(petDef, parent, Vector3.zero, callback);
	}

	public GameObject InstantiatePet(PetDefinition petDef, Transform parent, Vector3 localOffest, InstantiatePetCallback callback = null)
	{
		// get prefab for base of Pet
		PetPartItem petBasePrefabItem = null;
		if (petDef != null)
		{
			petBasePrefabItem = Managers.Inventory.GetItem<PetPartItem>(InvType.PetPart, petDef.BaseAsset);
		}
		// Covers both a null definition and a base asset missing from inventory; the callback
		// still fires, with null.
		if (petBasePrefabItem == null)
		{
			if (callback != null)
			{
				callback(null);
			}
			return null;
		}

		// Stays true unless accessories must load, in which case the accessory callbacks fire the
		// final callback instead.
		bool hasCallbackOccurred = true;
		
		// Instantiate the prefab into the world, as a child of the given parent transform
		GameObject petObj = GameObject.Instantiate(petBasePrefabItem.PartPrefab, parent);
		petObj.transform.localPosition += localOffest;

		// Now add the individual parts to the PetBase master control script
		PetBase petBase = petObj.GetComponent<PetBase>();
		if (petBase != null)
		{
			petBase.PetDef = petDef;

			foreach (string partId in petDef.Parts)
			{
				PetPartItem partItem = Managers.Inventory.GetItem<PetPartItem>(InvType.PetPart, partId);
				if (partItem == null)
				{
					continue;
				}
				
				// Only the PetPart component is kept; the instantiated shell is destroyed once the
				// part is handed to PetBase.
				GameObject partObj = GameObject.Instantiate(partItem.PartPrefab, petBase.MeshParent);
				PetPart partScript = partObj.GetComponent<PetPart>();
				if (partScript != null)
				{
					petBase.AddPart(partScript);
				}
				
				// Get rid of the shell of the GameObject, just keep the PetPart script
				GameObject.Destroy(partObj);
			}

			// Read in a texture file for this petBase, if one is associated.
			Texture2D texture = null;
			// Only the file name is kept, so the texture is always looked up under
			// UserPetsTexturePath whatever folder was saved.
			string filename = Path.GetFileName(petDef.TexturePath);
			if (!string.IsNullOrEmpty(filename))
			{
				filename = Path.Combine(UserPetsTexturePath, filename);
			}
			if (!string.IsNullOrEmpty(filename))
			{
				if (File.Exists(filename))
				{
					Texture2D loadTexture = new Texture2D(0, 0);
					byte[] fileData = File.ReadAllBytes(filename);

					// Wrap mode can only be set when created, so set here
					// Note: There was also a strange issue where all other textures started appearing smeared when one with "Clamp" was used
					loadTexture.wrapMode = TextureWrapMode.Mirror;

					// auto-resizes the texture dimensions.
					bool result = loadTexture.LoadImage(fileData);
					if (result)
					{
						texture = loadTexture;
					}
					else
					{
						Debug.LogErrorFormat("Error reading Pet Texture file! {0}", filename);
					}
				}
				else
				{
					Debug.LogErrorFormat("Pet Texture file does not exist! {0}", filename);
				}
			}

			// Called even with null, so a pet without a texture file gets its skin texture
			// cleared.
			petBase.SetSkinTexture(texture);

			// Counts down as each accessory callback arrives; the final callback fires when it
			// reaches zero, so a failed accessory load still counts.
			int accessoryCount = petDef.Accessories.Count;
			if (accessoryCount > 0)
			{
				hasCallbackOccurred = false;

				foreach (string accessoryId in petDef.Accessories)
				{
					LoadAccessory(accessoryId, delegate (AccessoryItem accessoryItem)
					{
						ApplyAccessory(petBase, accessoryItem, null);

						accessoryCount--;

						if (accessoryCount == 0 && callback != null)
						{
							callback(petObj);
						}
					});
				}
			}
		}

		// Reached with no accessories, or when PetBase is missing; the pet object is still
		// returned either way.
		if (hasCallbackOccurred && callback != null)
		{
			callback(petObj);
		}

		return petObj;
	}

	// Pull the most likely colors for Eggs from the Global Color list
	// (based on how Instruments look up colors when there are multiple options)
	public void LoadEggColors()
	{
		ColorsData colorsData = Managers.DataHub.GetData<ColorsData>();
		if (colorsData == null)
		{
			return;
		}

		// Keeps EggColors order; ids with no matching swatch are skipped, and repeated calls
		// append, which is why Reset clears the list first.
		for (int i = 0; i < colorsData.EggColors.Count; i++)
		{
			foreach (SwatchData sd in colorsData.Colors)
			{
				if (colorsData.EggColors[i] == sd.Id)
				{
					_baseColorOptions.Add(sd.Color);
					break;
				}
			}
		}
	}

	//--------------------------------------
	// Habitat Assignments
	//--------------------------------------
	public void LoadHabitatAssignments()
	{
		string filepath = Path.Combine(_userPetsPath, _habitatAssignmentsFilename);
		// Missing file leaves the empty assignment list in place.
		if (!File.Exists(filepath))
		{
			return;
		}

		bool isEncoded = false;

		PetHabitatAssignments loadedAssignmentList = Data.LoadData<PetHabitatAssignments>(_userPetsPath, _habitatAssignmentsFilename, isEncoded);
		if (loadedAssignmentList != null)
		{
			_habitatAssignments = loadedAssignmentList;
		}
		else
		{
			Debug.LogError("Error loading HabitatAssignment data!");
		}
	}

	public void SaveHabitatAssignments()
	{
		bool isEncoded = false;
		bool result = Data.WriteData<PetHabitatAssignments>(_habitatAssignments, _userPetsPath, _habitatAssignmentsFilename, isEncoded);
		if (result == false)
		{
			Debug.LogError("Error writing HabitatAssignment data!");
		}
	}

	/// <summary>
	/// Each pet holds at most one assignment; setting again moves it rather than adding a second
	/// pair.
	/// </summary>
	public void SetHabitatAssignment(string petId, string habitatId)
	{
		// if already assigned, then update
		PetHabitatAssignment assignment = FindHabitatAssignment(petId);
		if (assignment == null)
		{
			// not already assigned, so add a new pair
			assignment = new PetHabitatAssignment();
			assignment.PetId = petId;
			_habitatAssignments.Assignments.Add(assignment);
		}

		// assign (or re-assign) the habitat
		assignment.HabitatId = habitatId;

		SaveHabitatAssignments();
	}

	/// <summary>
	/// Appends to the caller's list without clearing it; assignments for deleted pets are skipped.
	/// </summary>
	public void FindPetIdsForHabitat(string habitatId, List<string> petIds)
	{
		foreach (PetHabitatAssignment assignment in _habitatAssignments.Assignments)
		{
			if (assignment.HabitatId == habitatId)
			{
				// verify pet Id is valid
				PetDefinition petDef = GetUserPet(assignment.PetId);
				if (petDef != null)
				{
					petIds.Add(assignment.PetId);
				}
			}
		}
	}

	private PetHabitatAssignment FindHabitatAssignment(string petId)
	{
		foreach (PetHabitatAssignment assignment in _habitatAssignments.Assignments)
		{
			if (assignment.PetId == petId)
			{
				return assignment;
			}
		}

		return null;
	}

	//--------------------------------------
	// Accessories
	//--------------------------------------
	private Dictionary<String, AccessoryItem> _loadedAccessories = new Dictionary<string, AccessoryItem>();

	public void PreLoadAccessories(Action callback)
	{
		StartCoroutine(PreLoadAccessoriesCoroutine(callback));
	}

	public IEnumerator PreLoadAccessoriesCoroutine(Action callback)
	{
		AccessoriesData data = Managers.DataHub.GetData<AccessoriesData>();
		if (data == null)
		{
			Debug.LogError("AccessoriesData is not found.");
			yield break;
		}

		// Loads run in parallel and the callback waits for all of them.
		CoroutineJoin join = new CoroutineJoin(this);

		foreach (AccessoryData accData in data.Accessories)
		{
			if (string.IsNullOrEmpty(accData.AccessoryId))
			{
				continue;
			}

			// Cached entries are keyed by Id, so already loaded accessories are skipped.
			if (_loadedAccessories.ContainsKey(accData.Id))
			{
				continue;
			}

			// Do not insert a yield between these two load calls, they must be done syncronously together
			join.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(accData.AccessoryId, false, delegate (GameObject gameObj)
			{
				if (gameObj != null)
				{
					AccessoryItem item = new AccessoryItem(accData.Id, accData.Type, gameObj);
					_loadedAccessories.Add(accData.Id, item);
				}
				else
				{
					Debug.LogWarning("Could not find Prefab for Accessory: " + accData.AccessoryId);
				}
			}));
		}

		yield return join.WaitForAll();

		callback?.Invoke();
	}

	public void LoadAccessory(string accessoryId, LoadAccessoryCallback callback)
	{
		AccessoryItem accessoryItem = null;

		// The cache is keyed by accessory Id, and the search below matches on Id as well.
		if (_loadedAccessories.TryGetValue(accessoryId, out accessoryItem))
		{
			if (callback != null)
			{
				callback(accessoryItem);
			}

			return;
		}

		AccessoriesData data = Managers.DataHub.GetData<AccessoriesData>();
		if (data != null)
		{
			foreach (AccessoryData accData in data.Accessories)
			{
				if (string.IsNullOrEmpty(accData.AccessoryId))
				{
					continue;
				}

				if (accData.Id != accessoryId)
				{
					continue;
				}

				// Do not insert a yield between these two load calls, they must be done syncronously together

				StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(accData.AccessoryId, false, delegate (GameObject gameObj)
				{
					if (gameObj != null)
					{
						accessoryItem = new AccessoryItem(accData.Id, accData.Type, gameObj);

						// Guards against a concurrent load of the same accessory having already
						// cached it.
						if (!_loadedAccessories.ContainsKey(accData.Id))
						{
							_loadedAccessories.Add(accData.Id, accessoryItem);
						}
					}
					else
					{
						Debug.LogWarning("Could not find Prefab for Accessory: " + accData.AccessoryId);
					}
					if (callback != null)
					{
						callback(accessoryItem);
					}
				}));

				// Only the first data entry with a matching Id is loaded.
				return;
			}
		}
		else
		{
			Debug.LogError("AccessoriesData is not found.");
		}

		// Reached only when nothing was found, so the callback receives null.
		if (accessoryItem == null && callback != null)
		{
			callback(accessoryItem);
		}
	}

	public void UnloadAccessories()
	{
		foreach (var pair in _loadedAccessories)
		{
			Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(pair.Value.AccessoryPrefab.name);
		}
		_loadedAccessories.Clear();
	}

	public void SaveAccessoryDefintion(PetBase petBase)
	{
		PetDefinition petDef = null;
		if (petBase != null)
		{
			petDef = petBase.PetDef;
		}
		// A pet without a definition has nothing to save.
		if (petDef == null || petBase == null)
		{
			return;
		}

		// The saved list is rebuilt from what the pet wears now, not merged.
		petDef.Accessories.Clear();
		petBase.GetAccessoryIds(petDef.Accessories);
		SaveUserPets();
	}

	public void ApplyAccessory(PetBase petBase, string accessoryId, ApplyAccessoryCallback callback)
	{
		LoadAccessory(accessoryId, delegate (AccessoryItem accessoryItem)
		{
			ApplyAccessory(petBase, accessoryItem, callback);
		});
	}

	public void ApplyAccessory(PetBase petBase, AccessoryItem accessoryItem, ApplyAccessoryCallback callback)
	{
		if (petBase != null && accessoryItem != null)
		{
			GameObject accessoryObj = GameObject.Instantiate(accessoryItem.AccessoryPrefab, petBase.MeshParent);

			List<PetAccessory> accessoryList = new List<PetAccessory>();
			// One prefab may carry several PetAccessory components; each one is tagged and added.
			accessoryObj.GetComponentsInChildren<PetAccessory>(accessoryList);

			foreach (PetAccessory accessory in accessoryList)
			{
				accessory.AccessoryId = accessoryItem.Id;
				accessory.AccessoryType = accessoryItem.Type;

				petBase.AddAccessory(accessory);
			}

			// Get rid of the shell of the GameObject, just keep the set of PetAccessory scripts
			GameObject.Destroy(accessoryObj);

			if (callback != null)
			{
				callback(accessoryList);
			}
		}
	}

	public void RemoveAccessory(PetBase petBase, string accessoryId)
	{
		petBase.RemoveAccessory(accessoryId);
	}

	public void RemoveAccessoriesForNewType(PetBase petBase, AccessoryType accessoryType)
	{
		List<AccessoryType> typesToRemove = new List<AccessoryType>();
		GetAccessoryTypesToRemoveForNewType(accessoryType, typesToRemove);

		foreach (AccessoryType typeToRemove in typesToRemove)
		{
			petBase.RemoveAccessoriesOfType(typeToRemove);
		}
	}

	public void GetAccessoryTypesToRemoveForNewType(AccessoryType accessoryType, List<AccessoryType> typesToRemove)
	{
		// The list is cleared first, and the new type always replaces any existing one of the same
		// type.
		typesToRemove.Clear();
		typesToRemove.Add(accessoryType);

		// HEAD and COSTUME exclude each other.
		if (accessoryType == AccessoryType.HEAD)
		{
			typesToRemove.Add(AccessoryType.COSTUME);
		}
		if (accessoryType == AccessoryType.COSTUME)
		{
			typesToRemove.Add(AccessoryType.HEAD);
		}
	}
}
