/*
 * Holds the pet base asset id and the weighted part options, and picks random parts by weight.
 * CalculatePartProbabilities, directly or through PostLoadInit, must run before PickRandomPart,
 * because only it builds the per-type table of running weight totals that picking reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


//************************************
// Top level list of all available Pet Options
//************************************
[Serializable]
public class PetOptionsData : DataFile
{
	public string BaseAssetId;

	public List<PetPartData> PartList;

	// List of all parts, broken down by type
	private Dictionary<PetPartType, List<PetPartProbability>> _partProbabilites;

	public void PostLoadInit()
	{
		CalculatePartProbabilities();
	}

	/// <summary>
	/// Groups parts by type in PartList order, storing each part with the sum of its own weight and
	/// all earlier weights of that type; calling it again rebuilds the whole table.
	/// </summary>
	public void CalculatePartProbabilities()
	{
		_partProbabilites = new Dictionary<PetPartType, List<PetPartProbability>>();

		foreach(PetPartData partDef in PartList)
		{
			List<PetPartProbability> partTypeList;
			bool found = _partProbabilites.TryGetValue(partDef.Type, out partTypeList);
			if (!found)
			{
				partTypeList = new List<PetPartProbability>();
				_partProbabilites.Add(partDef.Type, partTypeList);
			}

			float prevCumulativeWeight = 0f;
			if (partTypeList.Count > 0)
			{
				prevCumulativeWeight = partTypeList[partTypeList.Count - 1].cumulativeWeight;
			}
			float cumulativeWeight = prevCumulativeWeight + partDef.Weight;

			partTypeList.Add(new PetPartProbability(partDef, cumulativeWeight));
		}
	}

	/// <summary>
	/// Returns the first part whose running total is above a random draw up to the type's total, or
	/// null for a type with no parts. Example: weights 1 and 3 give totals 1 and 4, so a draw of
	/// 2.5 picks the second part; a zero-weight part is never picked.
	/// </summary>
	public PetPartData PickRandomPart(PetPartType type)
	{
		PetPartProbability bestFoundPart = null;

		List<PetPartProbability> partTypeList;
		bool found = _partProbabilites.TryGetValue(type, out partTypeList);
		if (found && partTypeList.Count > 0)
		{
			float totalCumulativeWeight = partTypeList[partTypeList.Count - 1].cumulativeWeight;

			float val = UnityEngine.Random.Range(0f, totalCumulativeWeight);

			foreach (PetPartProbability parProb in partTypeList)
			{
				if (val < parProb.cumulativeWeight)
				{
					bestFoundPart = parProb;
					break;
				}
			}
		}

		if (bestFoundPart != null)
		{
			return bestFoundPart.partDef;
		}

		return null;
	}


}

/// <summary>
/// One entry in a type's list: a part and its running weight total.
/// </summary>
public class PetPartProbability
{
	public PetPartData partDef;
	public float cumulativeWeight;

	public PetPartProbability(PetPartData partDef, float cumulativeWeight)
	{
		this.partDef = partDef;
		this.cumulativeWeight = cumulativeWeight;
	}
}

//************************************
// Data for a single pet part option
//************************************
[Serializable]
public class PetPartData : BaseData
{
	public PetPartType Type;
	public string PrefabId;
	public float Weight;
}
