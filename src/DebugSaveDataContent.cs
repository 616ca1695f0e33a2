/*
 * Debug section that shows the save file as JSON, with actions to clear it, write it to Firebase,
 * or merge it with Firebase data. Clearing and merging show "Processing..." and re-read the JSON
 * once their coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameTools;
using GameTools.DataHub;
using UnityEngine.UI;

public class DebugSaveDataContent : DebugContent_Controller 
{
	public Text SaveJson;

	public override void Initialize()
	{
		string json = Managers.SaveManager.GetSaveFileJson(true);
		SaveJson.text = json;
	}

	public void ClearSave()
	{
		StartCoroutine(InternalClearSaveData());
	}

	public void WriteToFirebase()
	{
		StartCoroutine(InternalWriteToFirebase());
	}

	public void MergeWithFirebase()
	{
		StartCoroutine(InternalMergeWithFirebase());
	}

	public IEnumerator InternalClearSaveData()
	{
		SaveJson.text = "Processing...";
		yield return Managers.SaveManager.ClearPlayerSaveData();
		Initialize();
	}

	/// <summary>
	/// This path leaves the JSON text unchanged and only logs when the save completes.
	/// </summary>
	public IEnumerator InternalWriteToFirebase()
	{
		Managers.SaveManager.SaveFile.MarkDirty();
		yield return Managers.SaveManager.SavePlayerData(true);
		Debug.Log("Firebase Save Complete");
	}

	public IEnumerator InternalMergeWithFirebase()
	{
		SaveJson.text = "Processing...";
		yield return Managers.SaveManager.SyncAllFirebaseData(true);
		Initialize();
		Debug.Log("Firebase Save Merge Complete.");
	}
}
