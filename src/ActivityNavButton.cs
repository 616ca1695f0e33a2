/*
 * Drives a touchable navigation button that selects a pet activity on a PetActivity_Ctrl. Touch
 * shrinks the pressed object to 80% of its scale over 0.08 s. Release restores that scale and
 * calls SelectActivity, waiting for the press tween to end if it is still running. Cancel restores
 * the scale without selecting anything. PopIn and PopOut grow or shrink the back panel and icon
 * when the button is shown or hidden. Init must run before Touch, because Touch reads the
 * controller it stores.
 */
using System;
using Red;
using UnityEngine;
using UnityEngine.UI;

public class ActivityNavButton : MonoBehaviour
{
	public PetActivityType Activity;

	public RectTransform BackPanel;

	public RectTransform Icon;

	public NewContentBadge Badge;

	private PetActivity_Ctrl _control;

	/// <summary>
	/// True between an accepted Touch and the next Release or Cancel. Release does nothing unless
	/// it is set, so a touch ignored while the controller was busy never selects.
	/// </summary>
	private bool _touching;

	/// <summary>
	/// The object actually scaled. For the game button while the controller is not open, it is the
	/// controller's Container; otherwise it is this button.
	/// </summary>
	private GameObject _touched;

	/// <summary>
	/// Non-null only while the press tween runs, because its end action clears it. Release checks
	/// it to decide whether to wait.
	/// </summary>
	private RedTween.Set _press;

	private Vector3 _originalScale;

	public ActivityNavButton()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void Init(PetActivity_Ctrl ctrl, bool visible)
	{
		_control = ctrl;
		base.gameObject.SetActive(visible);
	}

	public void OnDestory()
	{
	}

	public void Touch()
	{
		Debug.Log("Touch: " + Activity);
		if (_control.IsBusy)
		{
			return;
		}
		_touching = true;
		if (Activity == PetActivityType.game && !_control.IsOpen)
		{
			_touched = _control.Container.gameObject;
		}
		else
		{
			_touched = base.gameObject;
		}
		// Captured before scaling so Release and Cancel can return to it. For example, a scale of
		// (1,1,1) shrinks to (0.8,0.8,0.8).
		_originalScale = _touched.transform.localScale;
		_press = RedTween.CreateSet("press", null);
		_press.Track(0, trackWait: true).AddScaleTo(_touched, _originalScale * 0.8f, 0.08f, EaseType.EaseOutQuad, null);
		_press.SetEndAction(delegate
		{
			_press = null;
		});
		_press.Play();
		Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
	}

	public void Release()
	{
		Debug.Log("Release: " + Activity);
		if (_touching)
		{
			_touching = false;
			if (_press != null)
			{
				// A new end action is set on the running press, so the scale-back and selection
				// happen after the 0.08 s shrink completes.
				_press.SetEndAction(delegate
				{
					RedTween.ScaleTo(_touched, _originalScale, 0.1f, EaseType.EaseOutQuad, null);
					_control.SelectActivity(Activity);
				});
			}
			else
			{
				RedTween.ScaleTo(_touched, _originalScale, 0.1f, EaseType.EaseOutQuad, null);
				_control.SelectActivity(Activity);
			}
			Managers.SoundManager.PlaySound(SoundId.General_Button_Release);
		}
	}

	public void Cancel()
	{
		Debug.Log("Cancel: " + Activity);
		_touching = false;
		RedTween.ScaleTo(_touched, _originalScale, 0.1f, EaseType.EaseOutQuad, null);
	}

	public void PopIn()
	{
		// Both parts start at zero scale so the pop grows from nothing once the object is
		// activated.
		BackPanel.transform.localScale = Vector3.zero;
		Icon.transform.localScale = Vector3.zero;
		base.gameObject.SetActive(true);
		if (Badge != null)
		{
			Badge.Initialize(true);
		}
		RedTween.Set set = RedTween.CreateSet("pop", null);
		// The back panel overshoots to 1.1 and settles to 1 in two 0.15 s steps on track 0. The
		// icon uses track 1 with a 1.2 overshoot and 0.2 s steps.
		set.Track(0, trackWait: true).AddScaleTo(BackPanel.gameObject, Vector3.one * 1.1f, 0.15f, EaseType.EaseInQuad, null);
		set.Track(0, trackWait: true).AddScaleTo(BackPanel.gameObject, Vector3.one, 0.15f, EaseType.EaseOutQuad, null);
		set.Track(1, trackWait: true).AddScaleTo(Icon.gameObject, Vector3.one * 1.2f, 0.2f, EaseType.EaseInQuad, null);
		set.Track(1, trackWait: true).AddScaleTo(Icon.gameObject, Vector3.one, 0.2f, EaseType.EaseOutQuad, null);
		set.Play();
	}

	public void PopOut()
	{
		if (Badge != null)
		{
			Badge.Hide(false);
		}
		RedTween.ScaleTo(BackPanel.gameObject, Vector3.zero, 0.1f, EaseType.EaseOutQuad, null);
		RedTween.ScaleTo(Icon.gameObject, Vector3.zero, 0.1f, EaseType.EaseOutQuad, null);
		// Deactivation follows the 0.1 s shrink calls immediately, so the button disappears at
		// once.
		base.gameObject.SetActive(false);
	}
}
