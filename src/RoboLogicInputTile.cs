/*
 * A tile that moves through the InDrawer, Dragged, Placed and Dropped states. Setup shows the
 * group matching its type. Dragging hides the shadow, turns off the collider and frees any slot;
 * placing records the slot; dropping despawns the tile. Despawn goes through the location passed
 * to Setup, or destroys the object when none was given.
 */
using UnityEngine;

using Red;

[System.Serializable]
public class RoboLogicInputTileSetting
{
	public RoboLogicInputType InputType;
	public GameObject InputGrp;
}

public class RoboLogicInputTile : MonoBehaviour {

	public RoboLogicInputTileSetting[] TileSettings;
	public Collider ColliderRef;
	public GameObject Grp;
	public SpriteRenderer Shadow;
	public Animator SpringSpineAnimator;

	[EditorReadOnly]
	public RoboLogicInputType InputType;

	[EditorReadOnly]
	public RoboLogicInputTileState State;

	[EditorReadOnly]
	public RoboLogicInputSlot Slot;

	public void Setup(RoboLogicLocation location, RoboLogicInputType inputType)
	{
		_location = location;

		InputType = inputType;
		State = RoboLogicInputTileState.InDrawer;
		ColliderRef.enabled = true;

		ToggleShadow(true);

		ToggleVisible(true);

		for(var i=0;i < TileSettings.Length;i++)
			if(TileSettings[i].InputGrp)
				TileSettings[i].InputGrp.SetActive(TileSettings[i].InputType == InputType);
	}

	public void OnDragged()
	{
		State = RoboLogicInputTileState.Dragged;
		ColliderRef.enabled = false;
		ToggleShadow(false);

		// The slot is notified first so it clears its own tile reference and re-enables its
		// collider.
		if(Slot != null)
		{
			Slot.OnPickedUpTile();
			Slot = null;
		}
	}

	public void OnPlaced(RoboLogicInputSlot slot)
	{
		State = RoboLogicInputTileState.Placed;
		ColliderRef.enabled = true;
		ToggleShadow(true);

		Slot = slot;
	}

	public void OnDropped()
	{
		State = RoboLogicInputTileState.Dropped;
		ColliderRef.enabled = false;
		ToggleShadow(false);

		Despawn();
	}

	public void OnHit()
	{
		// Only a placed spring tile reacts; other types or states ignore hits.
		if(InputType == RoboLogicInputType.Spring && State == RoboLogicInputTileState.Placed)
			SpringSpineAnimator.SetTrigger("OnHit");
	}

	public void ToggleVisible(bool show)
	{
		ColliderRef.enabled = show;
		Grp.SetActive(show);
	}

	public void ToggleShadow(bool show)
	{
		Shadow.gameObject.SetActive(show);
	}

	public void Despawn()
	{
		if(_location != null)
			_location.DespawnTile(this);
		else
			GameObject.Destroy(gameObject);
	}

	private void OnDisable()
	{
		// Disabling resets the state to InDrawer and drops the slot, so the tile is no longer tied
		// to any slot afterwards.
		State = RoboLogicInputTileState.InDrawer;
		Slot = null;
	}

	private RoboLogicLocation _location;
}
