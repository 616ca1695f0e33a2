/*
 * Data record for a mold: id, name and sprites that are filled in after construction.
 */
using UnityEngine;

public class MoldItem : BaseData
{
	public string Name;
	public Sprite Icon;
	public Sprite Shape;
	public Sprite ShapeBlur;
	public Sprite Shading;
	
	public MoldItem(string id, string name)
	{
		Id = id;
		Name = name;
	}
}
