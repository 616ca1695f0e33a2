/*
 * Pressing Escape opens a confirm dialog asynchronously. _confirming is set once the dialog opens
 * and cleared when it is answered, and a positive answer quits the application.
 */
using UnityEngine;


public class ExitAppConfirm : MonoBehaviour
{
	private bool _confirming;

	private void Update ()
	{		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			TriggerExitApp();
		}
	}

	private void TriggerExitApp ()
	{
		if (_confirming)
		{
			return;
		}

		StartCoroutine(Managers.DialogManager.ShowAsync<ConfirmMessage_Ctrl>("ConfirmMessageDialog", "Dialog", OnOpenMessage));
	}

	private void OnOpenMessage (ConfirmMessage_Ctrl dialog)
	{
		dialog.SetUp("Exit", "Are you sure you want to exit?", OnConfirmMessage);
		_confirming = true;
	}

	private void OnConfirmMessage (bool close)
	{
		if (close)
		{
			Application.Quit();
		}
		_confirming = false;
	}


}
