using UnityEngine;

//************************************
// Pet Parts are stored as inventory items; associates definition
//	data with actual PrefabAsset
//************************************
public class PetPartItem : BaseData
{
	/// <summary>
	/// Links inventory data to the prefab that is instantiated for a part.
	/// </summary>
	public PetPartType Type;
	public GameObject PartPrefab;

	public PetPartItem(string id, PetPartType type, GameObject partPrefab)
	{
		Id = id;
		Type = type;
		PartPrefab = partPrefab;
	}
}
