/*
 * Stamp record that holds the id, the name and the stamp sprite.
 */
using UnityEngine;

public class StampItem : BaseData
{
	public Sprite Stamp;
	public string Name;

	public StampItem(string id, string name, Sprite s)
	{
		Id = id;
		Name = name;
		Stamp = s;
	}
}
