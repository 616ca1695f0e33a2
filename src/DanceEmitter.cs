/*
 * Turns a touchable emitter on while it is pressed or dragged and off after release, using the
 * base class's on and off animations to start or stop a particle effect and slide a button. A
 * press shorter than 0.2 seconds keeps the emitter on for two more seconds through a wait tween,
 * and every new press or drag cancels that tween first.
 */
using UnityEngine;
using Red;

public class DanceEmitter : DanceTouchable
{
	public GameObject EmitterButton;
	public ParticleSystem EmitterEffects;

	private Vector3 _buttonBasePos = new Vector3();
	private RedTween.Set _waitTween = null;
	private float _pressTime = 0f;

	protected override void Start ()
	{
		// The button's rest position is read before base.Start and Toggle run, because both
		// animations move the button relative to it.
		_buttonBasePos = EmitterButton.transform.localPosition;

		base.Start();
		Toggle ();
	}

	protected override void OnDestroy()
	{
		if (_waitTween != null)
		{
			_waitTween.Kill();
			_waitTween = null;
		}

		base.OnDestroy ();
	}

	public override void OnTap (Vector3 position)
	{
	}

	public override void OnDown (Vector3 position)
	{
		base.OnDown (position);
		
		// Cancels the delayed turn-off left by an earlier short tap so it cannot switch the
		// emitter off during this press.
		if (_waitTween != null)
		{
			_waitTween.Kill();
			_waitTween = null;
		}

		_pressTime = Time.time;

		if (!_on)
		{
			Toggle();
		}
	}

	public override void OnUp (Vector3 position)
	{
		base.OnUp (position);
		
		// A press from 5.0 to 5.1 seconds lasts 0.1, under 0.2, so it counts as a tap and the
		// emitter turns off near 7.1; longer holds turn it off at once.
		if ((Time.time - _pressTime) < 0.2f)
		{
			float delay = 2f;
			if (_waitTween != null)
			{
				_waitTween.Kill();
				_waitTween = null;
			}

			_waitTween = RedTween.Wait(delay, () =>
			{
				if (_on)
				{
					Toggle();
				}
				
				// Cleared here so later handlers don't Kill a tween that has already finished.
				_waitTween = null;
			});
		}
		else if (_on)
		{
			Toggle();
		}
	}

	public override void OnDragStart (Vector3 position)
	{
		base.OnDragStart (position);
		
		if (_waitTween != null)
		{
			_waitTween.Kill();
			_waitTween = null;
		}

		if (!_on)
		{
			Toggle();
		}
	}

	public override void OnDragEnd (Vector3 position) 
	{
		base.OnDragEnd (position);
		
		if (_on)
		{
			Toggle();
		}
	}

	protected override RedTween.Set OnAnim()
	{
		RedTween.Set set = RedTween.CreateSet("AnimateEmitter");
		
		// Starts at -1 so the pre-increments give tracks 0 and 1.
		int trackId = -1;
		float timeScale = 0.3f;
		
		set.Track(++ trackId)
			.AddWait(0f, () => {
			EmitterEffects.Play();
		});
		
		set.Track(++ trackId)
			.AddLocalMoveTo(EmitterButton, _buttonBasePos + new Vector3(0f, 0f, 0.3f), 0.3f * timeScale, EaseType.EaseInOutBack);
		
		return set;
	}

	protected override RedTween.Set OffAnim()
	{
		RedTween.Set set = RedTween.CreateSet("AnimateEmitter");
		
		int trackId = -1;
		float timeScale = 0.3f;
		
		set.Track(++ trackId)
			.AddWait(0f, () =>
			{
			// StopEmitting halts new particles on this system and its children while live ones
			// finish.
			EmitterEffects.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		});
		
		set.Track(++ trackId)
			.AddLocalMoveTo(EmitterButton, _buttonBasePos, 0.3f * timeScale, EaseType.EaseInOutBack);
		
		return set;
	}
}
