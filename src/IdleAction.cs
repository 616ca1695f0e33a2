/*
 * Idle behavior: Begin sets the destination to the character's own position and plays
 * IdleAnimState, and updates do nothing more.
 */
using UnityEngine;

public class IdleAction : CharacterAction
{
	public string IdleAnimState = AnimNames.GENERIC_Idle;

	public override void Begin(Character character)
	{
		base.Begin(character);

		// stop moving
		_character.SetDestination(_character.transform.position);

		_character.AnimationController.GoToState(IdleAnimState);
	}

	public override void End()
	{
		base.End();
	}

	public override void UpdateAction()
	{
		base.UpdateAction();
	}
}
