/*
 * A parent portal dialog that shows the subscribe section when the remote manager reports the
 * paywall up, and the manage-subscription section otherwise. Its buttons send subscribers to the
 * remote manager's subscription management, and send non-subscribers to the Subscribe location, or
 * simply close when already there. Closing runs an optional caller callback and removes the
 * dialog.
 */
using UnityEngine;
using System;

public class ParentPortal_Ctrl : DialogController 
{
    public GameObject SubscribeSection;
    public GameObject SubbedMonthlySection;
    public GameObject ManageSubSection;

    private Action _callback;

    protected override bool OnInitialize ()
    {
        Load();
        return true;
    }

    protected override void OnTerminate ()
    {
        Unload();
    }

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }

    /// <summary>
    /// Runs once from OnInitialize; both branches keep the monthly section turned off.
    /// </summary>
    private void Load()
    {
        if(Managers.RemoteManager.IsPayWallUp)
        {
            SubscribeSection.SetActive(true);
            SubbedMonthlySection.SetActive(false);
            ManageSubSection.SetActive(false);
        }
        else
        {
            SubscribeSection.SetActive(false);
            SubbedMonthlySection.SetActive(false);
            ManageSubSection.SetActive(true);
        }
    }

    private void Unload()
    {
    }

    public void SetCallback(Action callback)
    {
        _callback = callback;
    }

    public void Close()
    {
        // The callback runs before the dialog is removed and stays set for any later close.
        if(_callback != null)
        {
            _callback();
        }
        Managers.DialogManager.Remove("ParentPortalDialog");
    }

    public void SubscribeNow()
    {
        // When the current location is already Subscribe, the portal only closes instead of
        // navigating there again.
        if (IsSubscribeScreen()) 
        {
            Close();
        }
        else
        {
            GoToSubscribeScreen();
        }
    }

    public void SubscribeYearly()
    {
        ManageSubscription();
    }

    public void ManageSubscription()
    {
        Managers.RemoteManager.ManageSubscription();
    }

    private void GoToSubscribeScreen()
    {
        Managers.LocationManager.GoTo("Subscribe");
    }

    private bool IsSubscribeScreen()
    {
        return Managers.LocationManager.CurrentLocationName.Equals("Subscribe");
    }
}
