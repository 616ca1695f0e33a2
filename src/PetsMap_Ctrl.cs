/*
 * Shows a map dialog that starts 1200 units above view, slides down over 0.5 seconds on entry and
 * slides back up on exit. Its buttons send the location manager to the hatchery or to the beach
 * habitat.
 */
using Red;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PetsMap_Ctrl : DialogController
{
  	protected override bool OnInitialize()
	{
        MoveBy(gameObject, new Vector3(0, 1200, 0));
        
        return true;
	}

    protected override void OnTerminate()
    {
        
    }

    protected override void OnEnter()
    {
        SlideDown(gameObject, 1200.0f, 0.5f, Entered, 0.5f, EaseType.EaseOutQuad);
    }
    
    protected override void OnExit()
    {
        SlideUp(gameObject, 1200.0f, 0.5f, Exited, 0, EaseType.EaseOutQuart);
    }

    private void Start()
    {
	}
	
    private void Update()
    {
		
	}
    
    public void SelectHatchery()
    {
        Managers.LocationManager.GoTo("Hatchery");
    }
    
    public void SelectHabitat(string habitatId)
    {
        Debug.Log("Selected Habitat: " + habitatId);

        Managers.LocationManager.GoTo("HabitatBeach");
    }
}
