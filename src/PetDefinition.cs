using System;
using System.Collections.Generic;
using UnityEngine;

//************************************
// A custom defined pet
//************************************
[Serializable]
public class PetDefinition : BaseData
{
	// data references, stored as names
	public string BaseAsset;
	public List<string> Parts;
	/// <summary>
	/// Stored without '#'; GetBaseColor adds it before parsing.
	/// </summary>
	public string BaseColor;        // Html Converted to a hex color string that many be written into save files etc
	public string TexturePath;		// Used mostly for user generated pets, will be empty for defaults
	public List<string> Accessories;

	public PetDefinition()
	{
		Parts = new List<string>();
		Accessories = new List<string>();
	}

	public Color GetBaseColor()
	{
		Color col = Color.white;
		// If parsing fails, Unity sets the output to its default rather than white.
		ColorUtility.TryParseHtmlString("#" + BaseColor, out col);
		return col;
	}
}

//************************************
// Root level list of all Custom pets currently defined
//************************************
[Serializable]
public class UserPets : DataFile
{
	public List<PetDefinition> Pets = new List<PetDefinition>();
}
