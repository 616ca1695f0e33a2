using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On Escape, invokes this object's Button click once, unless the current location is exiting or
/// inactive. _triggered is never reset, so later presses are ignored.
/// </summary>
public class UIBackButton : MonoBehaviour 
{
	private bool _triggered;

	private void Update ()
	{		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			TrigggerButton();
		}
	}

	private void TrigggerButton ()
	{
		if (_triggered || Managers.LocationManager.CurrentLocation.IsExiting || Managers.LocationManager.CurrentLocation.IsInactive)
		{
			return;
		}

		_triggered = true;

		Button btn = gameObject.GetComponent<Button>();
		if (btn && btn.onClick != null)
		{
			btn.onClick.Invoke();
		}
    }
}
