/*
 * Location with no parent that shows the error recovery dialog on entry and reports Entered once
 * that dialog has been shown; on exit it hides the dialog only if present, then reports Exited at
 * once.
 */
using GameTools;

public class ErrorRecoveryLocation : LocationController
{
    public override string Parent { get { return string.Empty; } }

    protected override void Initialize()
    {
        InitComplete(true);
    }

    protected override void Enter()
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>(
            "ErrorRecoveryDialog", "Standard", null, Entered));
    }

    protected override void Exit(bool back)
    {
        if (Managers.DialogManager.GetDialog("ErrorRecoveryDialog") != null)
        {
            Managers.DialogManager.Hide("ErrorRecoveryDialog", null);
        }

        Exited(true);
    }

    void Update()
    {

    }
}
