/*
 * Location used for initial setup. On entry it configures the remote store and hides the splash
 * root if one exists. Each frame after that, it waits for the store to report initialized and then
 * navigates once: to "Subscribe" if the paywall is up, otherwise to the game's start location.
 */
using UnityEngine;
using GameTools;

public class InitialSetupLocation : LocationController
{
    private bool m_isLeaving;

    public override string Parent
    {
        get
        {
            return "ActivityMap";
        }
    }
    protected override void Initialize()
    {
        InitComplete();
    }
    protected override void Enter()
    {
        Managers.RemoteManager.ConfigureStore();
        SplashVideoManager svm = ManagerDirector.Inst.GetManager<SplashVideoManager>();
        if (svm != null)
        {
            if (svm.SplashRoot != null)
                svm.SplashRoot.SetActive(false);
        }
        Entered();
    }

    protected override void Exit(bool back)
    {
        Exited();
    }

    void Update()
    {
        if (m_isLeaving)        // already leaving
            return;

        if (!Managers.RemoteManager.IsStoreInitialized())                     // store not initialized
            return;

        if (Managers.RemoteManager.IsPayWallUp)
        {
            // Set before each navigation call so that later frames return early and only one GoTo
            // or GoToStartLocation is requested.
            m_isLeaving = true;
            Managers.LocationManager.GoTo("Subscribe");
        }
        else
        {
            m_isLeaving = true;
            Managers.Game.GoToStartLocation();
        }
    }

   
}
