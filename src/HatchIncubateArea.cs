using UnityEngine;
using System.Collections;
using Red;

/// <seealso cref="HatchArea" />
public class HatchIncubateArea : HatchArea {

	/// <summary>
	/// The sky animation controller
	/// </summary>
	public SpineUtil Sky;

	/// <summary>
	/// The egg incubation camera
	/// </summary>
	public Camera EnvCamera;

	// Interaction
	private bool _tapReady;
	private float _tapClock;
	private bool _pressed;
	private float _tapWait = 2.5f;

	#region Unity Frame

	/// <summary>
	/// Updates this instance.
	/// </summary>
	void Update()
	{
		if(!_tapReady) return;
		
		_tapClock += Time.deltaTime;
		// While taps are enabled and the egg has not hatched, it wiggles after every 2.5 s without
		// a tap. HandleTap resets the clock.
		if(!_location.Egg.Hatched && _tapClock >= _tapWait)
		{
			_location.Egg.Wiggle();
			_tapClock = 0.0f;
		}
	}

	/// <summary>
	/// Activates this instance.
	/// </summary>
	public override void Activate()
	{
		base.Activate();
		
		Sky.PlayAnimation("idle", false, null, 1.0f);
		_pressed = false;
	}
	
	/// <summary>
	/// Deactivates this instance.
	/// </summary>
	public override void Deactivate()
	{
		base.Deactivate();
	}

	#endregion

	#region HatchArea Interface

	/// <summary>
	/// Starts the game.
	/// </summary>
	public override void EnterArea()
	{
		base.EnterArea();

		// Transition UI
		Sky.PlayAnimation("season change", false, null, 1.0f);
		_location.Egg.TogglePedestal(false);

		// Tapping is enabled only after a 4 s wait, during the season change. The tag lets
		// OnDestroy cancel the wait.
		RedTween.Wait(4.0f, ActivateHatch, "ActivateHatch");
	}
	
	/// <summary>
	/// Stops the game.
	/// </summary>
	/// <param name="quitting">if set to <c>true</c> [quitting].</param>
	public override void ExitArea(bool quitting = false)
	{
		base.ExitArea(quitting);
	}

	#endregion

	/// <summary>
	/// Activates the hatch.
	/// </summary>
	public void ActivateHatch()
	{
		_tapReady = true;
		_tapClock = 0.0f;

		// This uses the same tag so that OnDestroy also cancels the first crack.
		RedTween.Wait(1.0f, _location.Egg.FirstCrack, "ActivateHatch");
		_location.Egg.Wiggle();
		StartCoroutine(ShowOnboardingStep(HatcheryOnboardingStep.Tap, 1.0f));
	}

	/// <summary>
	/// Handles the tap.
	/// </summary>
	/// <param name="position">The position.</param>
	public override void HandleTap(Vector3 position)
	{
		// Taps before ActivateHatch are ignored.
		if(!_tapReady) return;

		_tapClock = 0.0f;
		_location.Egg.TapToCrack(position);

		// Only the first tap plays the encouragement sound and removes the hint.
		if(!_pressed)
		{
			_pressed = true;
			Managers.SoundManager.PlaySound(SoundId.PetHatch_KeepTapping);
			Managers.OnboardingManager.Stop();
		}
	}

	#region Message

	private void OnDestroy()
	{
		RedTween.KillTweensWithTag("ActivateHatch");
	}

	#endregion

	#region Onboarding

	/// <summary>
	/// Shows the onboarding step.
	/// </summary>
	/// <param name="step">The step.</param>
	/// <param name="delay">The delay.</param>
	/// <returns></returns>
	private IEnumerator ShowOnboardingStep(HatcheryOnboardingStep step, float delay = 0.0f)
	{
		yield return new WaitForSeconds(delay);
		switch(step)
		{
		case HatcheryOnboardingStep.Tap:
			// The hint is skipped if the player tapped during the 1 s delay.
			if(!_pressed)
			{
				Managers.SoundManager.PlaySound(SoundId.PetHatch_TapEgg);

				// The tap hint sits at the horizontal centre, slightly above the vertical middle
				// of the incubation view.
				Vector3 point = EnvCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.55f, 0.0f));
				Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { point }, 0.5f, 0.25f));
			}
			break;
		}
	}

	#endregion
}
