/*
 * Reward schedule dialog listing one module per reward type and highlighting the last awarded one.
 * It has a shortcut that fills the creativity meter and closes. While it is shown,
 * RewardFillDialog is hidden, and it is shown again on exit if it was active on entry.
 */
using System.Collections.Generic;
using UnityEngine;
using GameTools;
using GameTools.DataHub;

public class RewardSched_Ctrl : DialogController
{
	public RectTransform SchedContainer;

	RewardSchedule _rewards;
	int _lastAwarded;
	bool _fillWasShown;

	protected override void OnEnter ()
	{
		// Records whether the fill dialog was active before hiding it, so OnExit restores it only
		// in that case.
		_fillWasShown = Managers.DialogManager.GetActiveDialog<RewardFill_Ctrl>("RewardFillDialog") != null;
		Managers.DialogManager.Hide("RewardFillDialog");
		Entered();
	}

	protected override void OnExit ()
	{
		// The show coroutine runs on DialogManager, so it is tied to the manager rather than to
		// this exiting dialog.
		if (_fillWasShown)
			Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<RewardFill_Ctrl>("RewardFillDialog", "Perspective"));
		Exited();
	}

	protected override bool OnInitialize ()
	{
		_rewards = Managers.DataHub.GetData<RewardSchedule>();
		_lastAwarded = Managers.RewardManager.LastAwardIndex;
		
		LoadSchedule();

		return true;
	}

	void LoadSchedule()
	{
		for(int i = 0; i < _rewards.RewardTypes.Count; i++)
		{
			RewardSched_Module modInst = AddModule<RewardSched_Module>("RewardSchedule_Module", SchedContainer.gameObject, Vector3.zero);
			modInst.SetData(_rewards.RewardTypes[i], i, i == _lastAwarded);

		}
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	public void Close()
	{
		Managers.DialogManager.Remove("RewardScheduleDialog");
	}

	public void FillMeter()
	{
		Managers.RewardManager.AddCreativityDust(CreativityRewardSize.Fill, (CreativityFillReturnType type)=>{
			Debug.Log("Completed Adding Creativity Dust: " + type);
		});
		Close();
	}

	protected override void OnTerminate ()
	{
	}
}
