/*
 * Shape object record: an id and name, with its prefab assigned later.
 */
using UnityEngine;

public class ShapeObjectItem : BaseData
{
	public string Name;
	public GameObject ObjectPrefab;
	
	public ShapeObjectItem(string id, string name)
	{
		Id = id;
		Name = name;
	}
}
