/*
 * Turns a UI selection index into travel to a configured location. It may switch the game section,
 * pulses at the last touch and tweens the environment camera toward the target. Partway through
 * the tween it hands off to the location manager, and it fires the setting's extra event straight
 * away.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using GameTools;

using Red;

[Serializable]
public class LocationNavSetting
{
	public GameSection Section;
	public string Location;
	public Transform NavTarget;
	public UnityEvent OnSelect;
}

public class LocationNav : MonoBehaviour
{
	public Camera EnvCamera;
	public LocationNavSetting[] NavSettings;

	private bool _transitioning;

    public void OnSelectNav(int index)
	{
		// Out-of-range indices are ignored, and so is any call made while the transition flag is
		// set.
		if(index < 0 || index >= NavSettings.Length || _transitioning)
		{
			return;
		}
		_transitioning = true;

		LocationNavSetting setting = NavSettings[index];
		Debug.Log("Selected " + setting.Location);

		//Update game section
		if(setting.Section != GameSection.None)
		{
			Managers.Game.SetGameSection(setting.Section);
		}

		//Handle pulse and camera move
		TouchPulse.Pulse(Managers.InputManager.LastTouch);

		RedTween.Set t = RedTween.CreateSet("LocationNavSelect");
		if(setting.NavTarget != null)
		{
			Vector3 localTarget = setting.NavTarget.position;
			// Converting to camera-local space lets the x component serve directly as the sideways
			// offset for a local move.
			localTarget = EnvCamera.transform.InverseTransformPoint(localTarget);
			t.Track(0).AddLocalMoveBy(EnvCamera.gameObject, new Vector3(localTarget.x, 0f, 0f), 0.5f, EaseType.EaseOutQuad);
		}
		t.Track(1).AddLocalMoveBy(EnvCamera.gameObject, new Vector3(0f, 0f, 1f), 0.75f, EaseType.EaseInQuad);
		t.Track(2).AddWait(0.5f, () =>
		{
			Managers.LocationManager.GoTo(setting.Location);
		});
		t.Play();

		if(setting.OnSelect != null)
		{
			setting.OnSelect.Invoke();
		}
	}
}
