/*
 * Stamp color record that maps an id to one color.
 */
using UnityEngine;

public class StampColorItem : BaseData
{
	public Color StampColor;
	
	public StampColorItem(string id, Color c)
	{
		Id = id;
		StampColor = c;
	}
}
