/*
 * Tool record that keeps its ToolData and reads the type, brush flag, main brush and brush list
 * from it on each access.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToolItem : BaseData
{
	public Sprite Tool;
	public string Name;
	ToolData _data;
	public GameObject Prefab;
	
	public ToolItem(ToolData data, GameObject prefab)
	{
		Id = data.Id;
		Name = data.Asset;
		Prefab = prefab;
		this._data = data;
	}
	
	public ToolType Type
	{
		get {return (ToolType)_data.ToolType;}
	}
	
	public bool IsBrush
	{
		get {return _data.IsBrush;}
	}
	
	public string MainBrush
	{
		get {return _data.MainBrushId;}
	}
	
	/// <summary>
	/// Returns the data's own list, so edits to it change the ToolData.
	/// </summary>
	public List<string> Brushes
	{
		get {return _data.Brushes;}
	}
}
