/*
 * Menu dialog that starts 1200 units above its place, slides down on enter and up on exit, and
 * routes its choices. The coloring activity opens the free-draw options dialog, Create a Page and
 * the library switch to their locations, and the gallery choice only logs.
 */
using UnityEngine;
using Red;

public class ColoringMapDialog_Ctrl : DialogController
{
    #region DialogController implementation
    protected override bool OnInitialize()
    {
        MoveBy(gameObject, new Vector3(0f, 1200f, 0f));
        return true;
    }
    protected override void OnTerminate()
    {
    }

    protected override void OnEnter()
    {
        SlideDown(gameObject, 1200f, 0.5f, Entered, 0f, Red.EaseType.EaseOutQuad);
    }
    protected override void OnExit()
    {
        SlideUp(gameObject, 1200f, 0.5f, Exited, 0f, Red.EaseType.EaseOutQuart);
    }
    #endregion

    #region General
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SelectColorActivity()
    {
        Debug.Log("Selected Coloring Activity");
        // Shown without a setup callback, so the options dialog opens with its own defaults.
        StartCoroutine(Managers.DialogManager.ShowAsync<FreeDrawOptions_Ctrl>("FreeDrawOptionsDialog", "Standard"));
    }

    public void SelectCreateAPage()
    {
        Debug.Log("Selected Create a Page");
        Managers.LocationManager.GoTo("CreateAPage");
    }

    public void SelectLibrary()
    {
        Debug.Log("Selected Coloring Book Library");
        Managers.LocationManager.GoTo("BookBrowser");
    }

    public void SelectGallery()
    {
        Debug.Log("Selected Gallery");
    }
    #endregion
}
