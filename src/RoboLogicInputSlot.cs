/*
 * Pairs an input type with the group shown for it. RoboLogicInputSlot activates only the groups
 * that match its type and holds at most one tile, despawning the old tile through the location
 * when another is dropped.
 */
using UnityEngine;

[System.Serializable]
public class RoboLogicInputSlotSetting
{
	public RoboLogicInputType InputType;
	public GameObject InputGrp;
}

public class RoboLogicInputSlot : MonoBehaviour {

	public RoboLogicInputSlotSetting[] SlotSettings;
	public Collider ColliderRef;

	[EditorReadOnly]
	public RoboLogicInputType InputType;

	[EditorReadOnly]
	public RoboLogicInputTile Tile;

	public void Setup(RoboLogicLocation location, RoboLogicInputType inputType)
	{
		_location = location;

		InputType = inputType;

		ColliderRef.enabled = true;

		for(var i=0;i < SlotSettings.Length;i++)
			if(SlotSettings[i].InputGrp)
				SlotSettings[i].InputGrp.SetActive(SlotSettings[i].InputType == InputType);
	}

	public void OnDroppedTile(RoboLogicInputTile tile)
	{
		// The replaced tile is despawned only when Setup supplied a location; otherwise its
		// reference is simply overwritten.
		if(Tile != null && _location != null)
			_location.DespawnTile(Tile);
		Tile = tile;
	}

	public void OnPickedUpTile()
	{
		ColliderRef.enabled = true;
		Tile = null;
	}

	private void OnDisable()
	{
		Tile = null;
	}

	private RoboLogicLocation _location;
}
