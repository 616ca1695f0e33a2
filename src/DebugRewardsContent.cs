/*
 * Debug section listing the reward schedule, one module per reward type, with the last awarded
 * entry highlighted. It also has a shortcut that fills the creativity meter.
 */
using System.Collections.Generic;
using UnityEngine;
using GameTools;
using GameTools.DataHub;
using UnityEngine.UI;

public class DebugRewardsContent : DebugContent_Controller 
{
	public RectTransform ScheduleContainer;

	RewardSchedule _rewards;
	int _lastAwarded;

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public override void Initialize()
	{
		_rewards = Managers.DataHub.GetData<RewardSchedule>();
		_lastAwarded = Managers.RewardManager.LastAwardIndex;

		LoadSchedule();
	}

	void LoadSchedule()
	{
		for(int i = 0; i < _rewards.RewardTypes.Count; i++)
		{
			RewardSched_Module modInst = AddModule<RewardSched_Module>("RewardSchedule_Module", ScheduleContainer.gameObject, Vector3.zero);
			modInst.SetData(_rewards.RewardTypes[i], i, i == _lastAwarded);

		}
	}

	/// <summary>
	/// Adds a full-meter amount of creativity dust, then removes the whole debug dialog without
	/// waiting for the callback.
	/// </summary>
	public void FillMeter()
	{
		Managers.RewardManager.AddCreativityDust(CreativityRewardSize.Fill, (CreativityFillReturnType type)=>{
			Debug.Log("Completed Adding Creativity Dust: " + type);
		});
		Managers.DialogManager.Remove("DebugDialog");
	}

	/// <summary>
	/// Called by a RewardSched_Module after the last award index changes. Rebuilding reads the new
	/// index, so the highlight moves.
	/// </summary>
	public void Reset()
	{
		DestroyAllModules();

		Initialize();
	}
}
