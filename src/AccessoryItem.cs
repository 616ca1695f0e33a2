/*
 * Pairs an accessory id and type with its loaded prefab, as PetBuilder caches it.
 */
using UnityEngine;

public class AccessoryItem : BaseData
{
	public AccessoryType Type;

	public GameObject AccessoryPrefab;

	public AccessoryItem(string id, AccessoryType type, GameObject accessoryPrefab)
	{
		Id = id;
		Type = type;
		AccessoryPrefab = accessoryPrefab;
	}
}
