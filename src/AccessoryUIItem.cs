/*
 * Holds an accessory id and type with icon and shadow sprites; the shorter constructor leaves both
 * sprites unset.
 */
using UnityEngine;

public class AccessoryUIItem : BaseData
{
	public AccessoryType Type;
	public Sprite Icon;
	public Sprite Shadow;

	public AccessoryUIItem(string id, AccessoryType type)
	{
		Id = id;
		Type = type;
	}

	public AccessoryUIItem(string id, AccessoryType type, Sprite icon, Sprite shadow)
	{
		Id = id;
		Type = type;
		Icon = icon;
		Shadow = shadow;
	}
}
