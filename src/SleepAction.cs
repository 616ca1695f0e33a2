/*
 * Stops the character, plays a sleep animation, and lowers the SLEEPY trait by RestRate per second
 * until End plays the wake-up animation.
 */
using UnityEngine;

public class SleepAction : CharacterAction 
{
	public float RestRate;
	public Vector2 WaitRange;
	public string SleepAnimState = AnimNames.PET_Sleep;
	public string WakeUpAnimState = AnimNames.PET_WakeUp;

	public override void Begin(Character character)
	{
		base.Begin(character);
		_character.SetDestination(_character.transform.position);
		_character.AnimationController.GoToState(SleepAnimState);
	}

	public override void End()
	{
		base.End();
		_character.AnimationController.GoToState(WakeUpAnimState);
	}

	public override void UpdateAction()
	{
		base.UpdateAction();
		float restTrait = _character.Brain.GetTraitValue(TraitType.SLEEPY);
		// Scaled by frame time, so a RestRate of 5 over a 0.02s frame lowers the trait by 0.1;
		// nothing here stops it going below zero.
		restTrait -= RestRate * Time.deltaTime;
		_character.Brain.SetTraitValue(TraitType.SLEEPY, restTrait);
	}
}
