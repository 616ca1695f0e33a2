/*
 * Pet activity record that pairs an id with its activity type and color; the icon is assigned
 * later.
 */
using UnityEngine;

public class PetActivityItem : BaseData
{
    public PetActivityType PetActivityType;
	public Color Color;
	public Sprite Icon;
	
	public PetActivityItem(string id, PetActivityType petActivityType, Color color) : base(id)
	{
	    Id = id;
	    PetActivityType = petActivityType;
	    Color = color;
	}
}
