/*
 * Controls an artwork viewer dialog: close and save are forwarded to the current GalleryLocation,
 * and a successful save hides the save button and plays a checkmark animation. Entering the dialog
 * shows the button again and hides the checkmark. Terminating kills any checkmark animation still
 * running.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtWorkView_Ctrl : DialogController
{
	public Button SaveButton;
	public Image SaveCheckmark;

	Red.RedTween.Set _animateCheckmark;

	#region DialogController interface

	protected override void OnEnter()
	{
		SaveButton.gameObject.SetActive(true);
		// The checkmark starts fully transparent; only the save animation fades it in.
		SaveCheckmark.color = SetColorAlpha(SaveCheckmark.color, 0);

		Entered();
	}

	protected override void OnExit()
	{
		Exited();
	}

	protected override bool OnInitialize()
	{
		return true;
	}

	protected override void OnTerminate()
	{
		StopAnimatingCheckmark();
	}

	#endregion

	void Start()
	{

	}

	void Update()
	{

	}

	public void HandleClose()
	{
		var location = Managers.LocationManager.GetCurrentLocation<GalleryLocation>();
		location.CloseViewer();
	}

	public void HandleEdit()
	{
	}

	public void HandleSave()
	{
		var location = Managers.LocationManager.GetCurrentLocation<GalleryLocation>();
		var success = location.SaveToDevice();
		if (success)
		{
			// Hide button
			SaveButton.gameObject.SetActive(false);
			StopAnimatingCheckmark();

			// Scale is read from x and used for all axes, e.g. 1 gives a peak of 1.25 before
			// settling back to 1.
			float size = SaveCheckmark.transform.localScale.x;

			_animateCheckmark = Red.RedTween.CreateSet("AnimateCheckmark");
			_animateCheckmark.Track(0).AddUIFadeTo(SaveCheckmark, 1, 0.25f, Red.EaseType.Linear);
			_animateCheckmark.Track(1).AddScaleTo(SaveCheckmark.gameObject, size * 1.25f, 0.25f, Red.EaseType.EaseInBack);
			_animateCheckmark.Track(1).AddScaleTo(SaveCheckmark.gameObject, size, 0.25f, Red.EaseType.EaseOutBack);

			// The checkmark holds for 3 s, then fades out over 0.5 s.
			_animateCheckmark.Track(1).AddWait(3);
			_animateCheckmark.Track(1).AddUIFadeTo(SaveCheckmark, 0, 0.5f, Red.EaseType.Linear);

			_animateCheckmark.Play();
		}
	}

	private void StopAnimatingCheckmark()
	{
		if (_animateCheckmark != null)
		{
			_animateCheckmark.Kill();
			_animateCheckmark = null;
		}
	}

	Color SetColorAlpha(Color color, float alpha)
	{
		// Set alpha
		color.a = alpha;
		return color;
	}
}
