/*
 * Error dialog that drops in from 1200 units above and slides back up on exit. Retrying sets a
 * strict asset check-and-update mode and returns to the InitialSetup location.
 */
using UnityEngine;

using GameTools;
using GameTools.DataHub;
using Red;

public class ErrorRecovery_Ctrl : DialogController
{
    protected override bool OnInitialize ()
	{
        MoveBy(gameObject, new Vector3(0f, 1200f, 0f));
        return true;
	}

	protected override void OnTerminate ()
	{
		
	}

    protected override void OnEnter ()
	{
        SlideDown(gameObject, 1200f, 0.5f, Entered);
	}
	
	protected override void OnExit ()
	{
        SlideUp(gameObject, 1200f, 0.5f, Exited);
	}

    public void OnRetry()
    {
        Managers.LocationManager.ReloadAssetsMode = ReloadAssetsMode.CheckAndUpdateStrict;

        Managers.LocationManager.GoTo("InitialSetup");
    }
}
