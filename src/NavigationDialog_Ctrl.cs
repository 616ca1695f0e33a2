/*
 * A top navigation bar dialog whose top container starts 200 units above its place, slides down on
 * enter and slides back up on exit. SetUp picks which of the back and cancel buttons is visible,
 * the back button returns through the location manager, and the account button opens the member
 * debug dialog. OnDebug starts a single asset-bundle download and logs its error text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Red;

public class NavigationDialog_Ctrl : DialogController {

    // Top Bar
    public RectTransform TopContainer;
    public RectTransform TopLeftContainer;
    public RectTransform TopRightContainer;
    public RectTransform TopCenterContainer;

    public GameObject BackButton;
    public GameObject CancelButton;

    protected override bool OnInitialize ()
    {
        MoveBy(TopContainer.gameObject, new Vector3(0f, 200f, 0f));

        return true;
    }

    protected override void OnTerminate ()
    {
    }

    protected override void OnEnter()
    {
        // Uses the same 200-unit distance as the offset applied in OnInitialize, so the bar ends
        // where it was laid out.
        SlideDown(TopContainer.gameObject, 200f, 0.5f, Entered, 0f, Red.EaseType.EaseOutQuad);

        RefreshAccountButton();
    }

    protected override void OnExit()
    {
        SlideUp(TopContainer.gameObject, 200f, 0.5f, Exited, 0f, Red.EaseType.EaseOutQuart);
    }

    // Use this for initialization
    void Start () {
    }
    
    // Update is called once per frame
    void Update () {
    }

    private void RefreshAccountButton()
    {
    }

    public void SetUp(string location, NavigationButtonType navStyle)  {
        Debug.Log("Navigation Location: " + location);
            
        // Back and Cancel each show their own button; any other style hides both.
        if (navStyle == NavigationButtonType.Back) {
            BackButton.SetActive(true);
            CancelButton.SetActive(false);
        }
        else if (navStyle == NavigationButtonType.Cancel) {
            BackButton.SetActive(false);
            CancelButton.SetActive(true);
        }
        else {
            BackButton.SetActive(false);
            CancelButton.SetActive(false);
        }
    }

    public void SelectBack() {
        Managers.LocationManager.GoBack();
    }

    public void SelectAccount() 
    {
        // ShowAsync returns an enumerator, so it has to run as a coroutine on this component.
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("MemberDebugDialog", "Standard"));
    }

    // DEBUG
    public void OnDebug() {
        StartCoroutine(DebugCoroutine());
    }

    private IEnumerator DebugCoroutine() {
        Debug.Log("==> Start Download");

        // The version argument is a random number from 0 to 4110, and a CRC argument of 0 makes
        // Unity skip the checksum test.
        var webRequest = UnityEngine.Networking.UnityWebRequest.GetAssetBundle("https://apptest.example/DataVersions/SMALL_PAT/Android/coloring/coloringpages", (uint)UnityEngine.Random.Range(0, 4111), 0);
        webRequest.timeout = 20;
        // Waits until the request completes; error stays null when no error occurred.
        yield return webRequest.Send();

        Debug.Log("==> Debug Download: " + webRequest.error);
    }
}
