/*
 * Collects a user name and password in a dialog and hands both to a callback supplied by the
 * caller. Debug keys are switched off when the dialog enters and back on when it exits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AcountInfo_Ctrl : DialogController 
{
	public Text Title;
	public Text NameLabel;
	public Text ButtonLabel;
	public InputField User;
	public InputField Password;

	Action<string, string> _submitCallback;

	protected override void OnEnter ()
	{
		Managers.Game.ToggleDebugKeys(false);
		Entered();
	}

	protected override void OnExit ()
	{
		Managers.Game.ToggleDebugKeys(true);
		Exited();
	}

	protected override bool OnInitialize ()
	{
		return true;
	}

	protected override void OnTerminate ()
	{

	}

	public void SetData(string title, string button, string userLabel, Action<string, string> submitCallback)
	{
		Title.text = title;
		ButtonLabel.text = button;
		NameLabel.text = userLabel;

		_submitCallback = submitCallback;
	}

	/// <summary>
	/// Passes both field values to the callback from SetData; if SetData was never called, only an
	/// error is logged.
	/// </summary>
	public void HandleSubmit()
	{
		Debug.Log("Submit: " + User.text);

		if(_submitCallback != null)
		{
			_submitCallback(User.text, Password.text);
		}else
		{
			Debug.LogError("Could not Submit account info. Callback is Null.");
		}
	}
}
