/*
 * Pet treat record that holds only the id, plus sprites and a prefab assigned later.
 */
using UnityEngine;

public class PetTreatItem : BaseData
{
	public Sprite Icon;
	public Sprite Thumbnail;
	public GameObject TreatPrefab;
	
	public PetTreatItem(string id) : base(id)
	{

	}
}
