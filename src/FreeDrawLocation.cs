/*
 * Shows the free-draw options dialog and reports entry once it is shown; a chosen option leads to
 * the coloring location, which receives either a fresh free-draw id or an existing page id to
 * load.
 */
using UnityEngine;

public class FreeDrawLocation : LocationController
{
    protected override void Initialize()
    {
        InitComplete(true);
    }

    protected override void Enter()
    {
        StartCoroutine(
            Managers.DialogManager.ShowAsync<FreeDrawOptions_Ctrl>(
            "FreeDrawOptionsDialog", 
            "Standard",
            null,
            (bool success) =>
            {
                Entered(true);
            }));
    }

    protected override void Exit(bool back)
    {
        // Exit is reported before the options dialog is removed, without waiting for the removal.
        Exited(true);
        Managers.DialogManager.Remove("FreeDrawOptionsDialog", null);
    }

    public override string Parent
    {
        get
        {
            return "ColoringMap";
        }
    }

    /// <summary>
    /// The id is replaced only for new pages, inside the GoTo callback after a successful switch;
    /// loadPage is the inverse of newPage, so only an existing id is loaded.
    /// </summary>
    public void StartFreeDraw(bool newPage, string id)
    {
        Managers.DialogManager.Remove("FreeDrawOptionsDialog", null);
        Debug.Log(newPage ? "Start a new Page." : "Color an existing Page: " + id);
        Managers.LocationManager.GoTo("Coloring", (bool success) =>
        {
            if (success)
            {
                ColoringLocation loc = Managers.LocationManager.
                    GetCurrentLocationController() as ColoringLocation;

                if (loc != null)
                {
                    if (newPage)
                    {
                        id = ColoringSerialization.GenerateFreeDrawId();
                    }

                    bool loadPage = !newPage;

                    loc.Surface.SetColoringSavePageId(id, loadPage);
                }
            }
        });
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
