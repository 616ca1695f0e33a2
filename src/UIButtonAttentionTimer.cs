using UnityEngine;
using Red;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// After WaitTime seconds, loops a bounce animation on a target to draw attention. Pressing the
/// button stops the bounce and, when ResetOnPress is set, restarts the wait. Disabling or
/// destroying the component stops both the wait and the bounce and restores the target's scale.
/// </summary>
public class UIButtonAttentionTimer : MonoBehaviour 
{
	public Button		ButtonRef;
	public float	 	ScaleToPercent = 1.2f;
	public GameObject 	BounceTarget;
	public float 		WaitTime = 60.0f;
	public bool			StartOnEnabled = true;
	public bool			ResetOnPress = true;

	private IEnumerator _wait;
	private RedTween.Set	_animateBounce;
	/// <summary>
	/// Taken in Awake, or left at one if there is no target. StopAnimating snaps the target back to
	/// this.
	/// </summary>
	private Vector3		_startScale = Vector3.one;

	private void Awake ()
	{
		if (BounceTarget != null)
		{
			_startScale = BounceTarget.transform.localScale;
		}

		if (ButtonRef != null)
		{
			ButtonRef.onClick.AddListener(OnButtonPressed);
		}
	}

	private void OnEnable ()
	{
		if (StartOnEnabled)
		{
			StartTimer();
		}
	}

	private void OnDisable ()
	{
		StopTimer();
	}

	private void OnDestroy ()
	{
		StopTimer();

		if (ButtonRef != null)
		{
			ButtonRef.onClick.RemoveListener(OnButtonPressed);
		}
	}

	private void OnButtonPressed ()
	{
		StopTimer();
		if (ResetOnPress)
		{
			StartTimer();
		}
	}

	public void StartTimer ()
	{
		// Stopping first keeps only one wait coroutine alive and ends any bounce already running.
		StopTimer();
		_wait = Wait();
		StartCoroutine(_wait);
	}

	private IEnumerator Wait ()
	{
		yield return new WaitForSeconds(WaitTime);
		Bounce();
	}

	public void Bounce ()
	{
		// Skipped when the target is inactive in the hierarchy, and the timer is not restarted
		// afterwards.
		if (BounceTarget != null && BounceTarget.activeInHierarchy)
		{
			StopAnimating();
			// For example, a start scale of 1 with ScaleToPercent 1.2 bounces to 1.2.
			Vector3 _toScale = _startScale * ScaleToPercent;
			_animateBounce = RedTween.CreateSet("AnimateBounce");
			_animateBounce.Track().AddScaleTo(BounceTarget, _toScale, .25f, EaseType.EaseInBack);
			_animateBounce.Track().AddScaleTo(BounceTarget, _startScale, .25f, EaseType.EaseOutBack);
			_animateBounce.Track().AddWait(1);
			_animateBounce.Track().Loop(-1);
			_animateBounce.Play();
		}
	}
	
	private void StopAnimating ()
	{
		if (_animateBounce != null)
		{
			_animateBounce.ForceEnd();
			_animateBounce.Kill();
			_animateBounce = null;
		}
		if (BounceTarget != null)
		{
			// The scale is reset even when no tween existed, so the target never stays mid-bounce.
			BounceTarget.transform.localScale = _startScale;
		}
	}

	public void StopTimer ()
	{
		if (_wait != null)
		{
			StopCoroutine(_wait);
			_wait = null;
		}

		StopAnimating();
	}
}
