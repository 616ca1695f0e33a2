/*
 * Record for a mold modifier. The constructor sets the id and name; the icon and prefabs are
 * assigned later.
 */
using UnityEngine;

public class MoldModifierItem : BaseData
{
	public string Name;
	public Sprite Icon;
	public GameObject ItemPrefab;
	public GameObject TankFXPrefab;
	public GameObject FXPrefab;
	
	public MoldModifierItem(string id, string name)
	{
		Id = id;
		Name = name;
	}
}
