/*
 * Gives a button tactile feedback by scaling a target: pointer down shrinks it to 80% and plays a
 * press sound, and release or exit pops it to 110% and back. A click also runs ClickAction. On
 * first enable, Setup records the resting scale and registers pointer listeners on an EventTrigger
 * on the same object. Every animation shares the single _press tween slot, so each new one kills
 * the previous one first.
 */
using Red;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class BtnUtil : MonoBehaviour
{
	public bool 		Interactable;
	public GameObject	AnimTarget;
	public BtnClickEvent ClickAction;

	/// <summary>
	/// This stays zero until Setup runs, and OnDisable uses that to skip restoring the scale.
	/// </summary>
	private Vector3		_originalScale = Vector3.zero;
	private bool		_touching;
	/// <summary>
	/// This is the only running tween. Each tween's end action clears it, unless Release has
	/// replaced that end action.
	/// </summary>
	private RedTween.Set	_press;
	private Vector3		_pos;
	private bool		_setup;

	public Vector3		TouchPos { get {return _pos; } }
	// =================================================================================================================
	// init

	private void Setup ()
	{
		if (!_setup)
		{
			_setup = true;

			// If no anim target. defaults to self
			if (AnimTarget == null)
			{
				AnimTarget = gameObject;
			}
			// Taken before any tween runs, so every animation scales relative to the resting size;
			// e.g. a scale of 1 gives 0.8 on press and 1.1 at the pop-up peak.
			_originalScale = AnimTarget.transform.localScale;

			// get event trigger
			var eventTrigger = GetComponent<EventTrigger>();
			// Without an EventTrigger no listeners are added, so the button animates only through
			// direct calls to Touch, Release, PopUp or PressRelease.
			if (eventTrigger)
			{
				EventTrigger.Entry entry = new EventTrigger.Entry();
				entry.eventID = EventTriggerType.PointerDown;
				entry.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
				eventTrigger.triggers.Add(entry);

				EventTrigger.Entry entry2 = new EventTrigger.Entry();
				entry2.eventID = EventTriggerType.PointerClick;
				entry2.callback.AddListener((data) => { OnPointerClickDelegate((PointerEventData)data); });
				eventTrigger.triggers.Add(entry2);

				EventTrigger.Entry entry3 = new EventTrigger.Entry();
				entry3.eventID = EventTriggerType.PointerExit;
				entry3.callback.AddListener((data) => { OnPointerExitDelegate((PointerEventData)data); });
				eventTrigger.triggers.Add(entry3);
			}
		}
	}

	private void OnDisable ()
	{	
		KillAnimation();

		// Reset to original scale
		if (AnimTarget && _originalScale != Vector3.zero)
		{
			AnimTarget.transform.localScale = _originalScale;
		}
	}

	private void OnDestroy ()
	{
		KillAnimation();
	}

	private void OnEnable ()
	{
		Setup();
		PopUp();
	}

	// =================================================================================================================
	// event handlers

	public void OnPointerClickDelegate (PointerEventData data)
	{
		Release();
		// Release runs first, so the pop-up and release sound start before ClickAction is invoked.
		ClickAction(this);
	}

	public void OnPointerDownDelegate (PointerEventData data)
	{
		_pos = data.position;
		Touch();
	}

	public void OnPointerExitDelegate (PointerEventData data)
	{
		Release();
	}

	public void Touch ()
	{
		if (AnimTarget == null)
		{
			return;
		}

		_touching = true;
		KillAnimation();
		_press = RedTween.CreateSet("press");
		_press.Track().AddScaleTo(AnimTarget, _originalScale * .8f, .08f, EaseType.EaseOutQuad);
		_press.SetEndAction(() => { _press = null; });
		_press.Play();
		Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
	}

	public void KillAnimation ()
	{
		if (_press != null)
		{
			_press.Kill();
			_press = null;
		}
	}

	public void Release ()
	{
		if (AnimTarget == null)
		{
			return;
		}

		if (_touching)
		{
			_touching = false;
			if (_press != null)
			{
				// While the shrink is still playing, its end action is swapped so the pop-up
				// starts after the shrink finishes instead of cutting it off.
				_press.SetEndAction(()=> { PopUp(); });
			}
			else
			{
				PopUp();
			}
			Managers.SoundManager.PlaySound(SoundId.General_Button_Release);
		}
	}

	public void PopUp ()
	{
		if (AnimTarget == null)
		{
			return;
		}

		KillAnimation();
		_press = RedTween.CreateSet("popup");
		_press.Track().AddScaleTo(AnimTarget, _originalScale * 1.1f, .1f, EaseType.EaseOutQuad);
		_press.Track().AddScaleTo(AnimTarget, _originalScale, .06f, EaseType.EaseInQuad);
		_press.SetEndAction(() => { _press = null; });
		_press.Play();
	}

	public void PressRelease ()
	{
		if (AnimTarget == null)
		{
			return;
		}

		_touching = true;
		KillAnimation();
		_press = RedTween.CreateSet("press");
		_press.Track().AddScaleTo(AnimTarget, _originalScale * .8f, .08f, EaseType.EaseOutQuad);
		// Runs a full press and release without pointer input. _touching is set so that Release,
		// run from the end action once _press is null, calls PopUp straight away and plays the
		// release sound.
		_press.SetEndAction(() => { _press = null; Release(); });
		_press.Play();
		Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
	}
}
