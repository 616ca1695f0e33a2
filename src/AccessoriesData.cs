using UnityEngine;
using System;
using System.Collections.Generic;

//************************************
// Top level list of all available accessory Options
//************************************
[Serializable]
public class AccessoriesData : DataFile
{
	/// <summary>
	/// Entries with an empty AccessoryId are skipped when loading.
	/// </summary>
	public List<AccessoryData> Accessories;

}

//************************************
// Data for a single accessory
//************************************
[Serializable]
public class AccessoryData : BaseData
{
	public AccessoryType Type;
	public string AccessoryId;
	public string Icon;
}
