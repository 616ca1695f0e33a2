/*
 * Shows a confirmation dialog with a title and a message, and reports the user's choice through a
 * callback passed to SetUp. Both buttons invoke that callback, true for OK and false for Cancel,
 * before the dialog removes itself by name. Entering and exiting complete at once, with no
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

//-------------------------------------------------------------------
public class ConfirmMessage_Ctrl : DialogController {

	//-------------------------------------------------------------------
	public Text Title;
	public Text Message;

	/// <summary>
	/// Stays null until SetUp runs; Close then just removes the dialog.
	/// </summary>
	private System.Action<bool> _callback;

	//-------------------------------------------------------------------
	protected override void OnEnter () {
		Entered();
	}

	//-------------------------------------------------------------------
	protected override void OnExit () {
		Exited();
	}
	
	//-------------------------------------------------------------------
	protected override bool OnInitialize () {

		return(true);
	}
	
	//-------------------------------------------------------------------
	protected override void OnTerminate () {
	}

	//-------------------------------------------------------------------
	public void SetUp(string title, string message, System.Action<bool> callBack) {
		Title.text = title;
		Message.text = message;

		_callback = callBack;
	}

	public void HandleCancel() {
		Close(false);
	}

	public void HandleOk() {
		Close(true);
	}


	private void Close(bool ok) {
		// The callback runs before removal, so it can react while this dialog is still registered.
		if(_callback != null) {
			_callback(ok);
		}

		// Removal uses the fixed name, so this closes the dialog registered under that name.
		Managers.DialogManager.Remove("ConfirmMessageDialog");
	}
}
