/*
 * Shows a confirm panel for the hatchery that slides in from the right and, once fully entered,
 * calls Advance on the current hatchery location. It starts 300 units to the right; OnEnter slides
 * it 300 to the left and OnExit slides it back.
 */
using Red;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class HatcheryConfirm_Ctrl : DialogController
{
    public RectTransform Container;

    HatcheryLocation _location;

    SwatchData[] _colorsData;

	protected override bool OnInitialize()
	{
        _location = Managers.LocationManager.GetCurrentLocation<HatcheryLocation>();

        MoveBy(Container.gameObject, new Vector3(300, 0, 0));
        return true;
	}

    protected override void OnTerminate()
    {
        
    }

    protected override void OnEnter()
    {
        SlideLeft(Container.gameObject, 300, 0.5f, Entered, 0, EaseType.EaseOutQuart);
    }
    
    protected override void OnExit()
    {
        SlideRight(Container.gameObject, 300, 0.25f, Exited, 0, EaseType.EaseOutQuart);
    }

    private void Start()
    {
	}
	
    private void Update()
    {
		
	}

    /// <summary>
    /// Advances the hatchery location.
    /// </summary>
    public void SelectAdvance()
    {
        // Presses made during the entry slide are ignored until Entered has been reported.
        if (!IsEntered) {
            return;
        }

        _location.Advance();
    }
}
