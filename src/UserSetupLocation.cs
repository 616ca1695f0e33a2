/*
 * Location whose entry shows the user setup dialog and hands Entered to ShowAsync as its last
 * argument, so becoming Active depends on the dialog manager calling it; exiting removes the
 * dialog.
 */
using UnityEngine;

public class UserSetupLocation : LocationController
{
    public override string Parent => "Root";

    protected override void Initialize()
    {
        InitComplete(true);
    }

    protected override void Enter()
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("UserSetupDialog", "Standard", null, Entered));
    }

    protected override void Exit(bool back)
    {
        Managers.DialogManager.Remove("UserSetupDialog");
        Exited(true);
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
