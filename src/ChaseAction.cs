/*
 * Makes the character chase another character. Targets are other active, unengaged characters in
 * the current habitat within MaxTargetDist. The chosen target is followed by resetting the
 * destination on every update, and the agent runs faster for the action's duration. Within
 * CatchDist, the action sends a reaction signal aimed at the target, plays the happy animation,
 * zeroes PLAYFUL, stops, and asks the brain to choose again four seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChaseAction : CharacterAction
{
	Character _target;

	// when will we decide the target is caught
	public float CatchDist = 2;

	public float MaxTargetDist = 20;

	public float SpeedBuff = 2f;

	public override void Begin(Character character)
	{
		base.Begin(character);

		// End removes this override, so every Begin needs a matching End.
		_character.SetSpeedOverride(GetSpeedBuff());
	}

	public override void End()
	{
		base.End();

		_character.ClearSpeedOverride();
	}

	public override void UpdateAction()
	{
		base.UpdateAction();

		if (!_enabled)
		{
			return;
		}

		if (_target == null)
		{
			return;
		}

		bool isCaught = (Vector3.Distance(_character.transform.position, _target.transform.position) < CatchDist);
		if (isCaught)
		{
			// react (look at)
			ReactInfo reactInfo = new ReactInfo();
			reactInfo.Source = _character.transform;
			reactInfo.FaceSource = true;
			reactInfo.Target = _target;
			// The signal's source is this character, so the target is inside the range: with
			// CatchDist 2, the range is 3 and the distance is under 2.
			reactInfo.Range = CatchDist * 1.5f;
			Signal.Send<ReactInfo>(SignalType.TriggerReaction, reactInfo);

			// play happy animation
			string stateName = AnimNames.PET_Happy;
			_character.AnimationController.GoToState(stateName);

			// feel less playful after catching
			_character.Brain.SetTraitValue(TraitType.PLAYFUL, 0);

			// stop moving
			ClearTarget();

			// With _target cleared, later updates return early, so the catch logic runs once per
			// target.
			_character.Brain.WaitAndDoCallback(4f, () =>
			{
				_character.Brain.ChooseAction();
			});
		}
		else
		{
			// set character destination
			_character.SetDestination(_target.transform.position);
		}
	}

	public override void GetPotentialTargets(List<ActionTarget> targets)
	{
		// find all Pet objects in same location

		if (Managers.LocationManager == null)
		{
			return;
		}

		// only return targets within the same location
		HabitatLocation hab = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
		if (hab == null)
		{
			return;
		}

		List<Character> characters = hab.Env.Characters;
		foreach (Character c in characters)
		{
			if (c == _character)
			{
				continue;	// skip self
			}

			if (!c.gameObject.activeInHierarchy)
			{
				continue;	// skip inactive
			}

			if (c.EngagedWithObject != null)
			{
				continue;
			}

			// filter by dist
			float dist = Vector3.Distance(c.transform.position, _character.transform.position);
			if (dist > MaxTargetDist)
			{
				continue;
			}

			targets.Add(new CharacterTarget(c));
		}
	}

	public override void SetTarget(ActionTarget target)
	{
		// Targets that are not characters are ignored and leave _target unchanged.
		CharacterTarget characterTarget = target as CharacterTarget;
		if (characterTarget != null)
		{
			ChaseTarget(characterTarget.Target);
		}
	}

	void ClearTarget()
	{
		_target = null;

		_character.SetDestination(_character.transform.position);
	}

	void ChaseTarget(Character target)
	{
		_target = target;
	}

	float GetSpeedBuff()
	{
		// With SpeedBuff 2, the multiplier falls between 1.6 and 2, so a base speed of 3.5 becomes
		// 5.6 to 7.
		float speedBuff = SpeedBuff * Random.Range(0.8f, 1f);
		return _character.GetBaseSpeed() * speedBuff;
	}
}
