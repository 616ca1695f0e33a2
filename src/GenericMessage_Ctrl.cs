/*
 * A simple message dialog: SetUp fills the title and message text and stores an optional callback.
 * The callback is invoked when the dialog exits, just before Exited is reported. HandleClose asks
 * DialogManager to remove the dialog by its name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GenericMessage_Ctrl : DialogController {
    public Text Title;
    public Text Message;

    private Action _closeAction;

    #region DIALOG CONTROL
    protected override void OnEnter() {
        Entered();
    }

    protected override void OnExit() {
        // The close action is optional; with null, the dialog just exits.
        if(_closeAction != null)
        {
            _closeAction();
        }
        
        Exited();
    }

    protected override bool OnInitialize() {
        return true;
    }

    protected override void OnTerminate() {
    }
    #endregion

    public void SetUp(string title, string message, Action closeAction)
    {
        Title.text = title;
        Message.text = message;

        _closeAction = closeAction;
    }

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void HandleClose()
    {
        // Removes by dialog name through DialogManager; the stored close action runs from OnExit,
        // not here.
        DialogManager.Remove(DialogName.GenericMessageDialog);
    }
}
