using UnityEngine;
using GameTools;
using GameTools.DataHub;

/// <summary>
/// Developer page for inventory checks.
/// </summary>
public class DebugInventoryContent : DebugContent_Controller 
{
	public override void Initialize()
	{
		
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public void HandleUnlockAllItems()
	{
		// The reward queue is reset after unlocking everything, so new rewards are worked out from
		// the unlocked state.
		Managers.UnlocksManager.UnlockAllItems();
		Managers.RewardManager.ResetRewardQueue();
	}

	public void HandleLockAllItems()
	{
	}

	public void HandleChangeInventoryType(int invType)
	{

	}
}
