/*
 * Runs a temporary home dialog that slides in from 1200 units above and offers one button handler
 * per activity. Each handler writes a destination choice onto the current activity map location
 * and then goes to that activity's map. The choice strings and map names do not always match; for
 * example, "Coloring" leads to ColoringMap and "Arcade" to ArcadeMap.
 */
using UnityEngine;

using Red;

public class TempHomeDialog_Ctrl : DialogController
{
    #region Dialog Controls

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
        // Entry passes two more arguments than the exit slide: 0.5 and EaseOutQuad.
        SlideDown(gameObject, 1200f, 0.5f, () => { Entered(); }, 0.5f, EaseType.EaseOutQuad);
    }

    protected override void OnExit()
    {
        SlideUp(gameObject, 1200f, 0.5f, () => { Exited(); });
    }

    #endregion



    void Start()
    {
    }

    void Update()
    {
    }

    /************************[Temp for Demo]*************************/
    public void SelectColoring()
    {
        Debug.Log("Selected Coloring");

        // This assumes the current location is an ActivityMapLocation; the choice is set before
        // GoTo leaves it.
        Managers.LocationManager.GetCurrentLocation<ActivityMapLocation>().DestinationChoice = "Coloring";
        Managers.LocationManager.GoTo("ColoringMap");
    }

    public void SelectColorLab()
    {
        Debug.Log("Selected Color Lab");

        Managers.LocationManager.GetCurrentLocation<ActivityMapLocation>().DestinationChoice = "LabMap";
        Managers.LocationManager.GoTo("LabMap");
    }

    public void SelectPets()
    {
        Debug.Log("Selected Pets");

        Managers.LocationManager.GetCurrentLocation<ActivityMapLocation>().DestinationChoice = "Pets";
        Managers.LocationManager.GoTo("PetsMap");
    }

    public void SelectGames()
    {
        Debug.Log("Selected Arcade");

        Managers.LocationManager.GetCurrentLocation<ActivityMapLocation>().DestinationChoice = "Arcade";
        Managers.LocationManager.GoTo("ArcadeMap");
    }

    public void SelectReading()
    {
        Debug.Log("Selected Learning");

        Managers.LocationManager.GetCurrentLocation<ActivityMapLocation>().DestinationChoice = "LearningMap";
        Managers.LocationManager.GoTo("LearningMap");
    }
}
