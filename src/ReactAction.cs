/*
 * Plays a react animation on a character while keeping it in place and optionally turning it. Once
 * the wait has passed, it clears the brain's react info, sets the REACTIVE trait to zero and asks
 * the brain to choose a new action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReactAction : CharacterAction
{
	public string ReactAnim = AnimNames.PET_React;
	public float Wait = 1f;

	private ReactInfo _info;

	private float _startTime;
	private float _duration;

    public override void Begin(Character character)
    {
        base.Begin(character);

		// Random animations take precedence over the single override, and an empty pick keeps the
		// default; a wait override counts only above zero, so the -1 default keeps Wait.
		string anim = ReactAnim;
		float wait = Wait;

		_info = _character.Brain.GetReactInfo();
		if (_info != null)
		{
			if (_info.RandomReactAnims != null && _info.RandomReactAnims.Count != 0)
			{
				int animIndex = UnityEngine.Random.Range(0, _info.RandomReactAnims.Count);
				string randAnim = _info.RandomReactAnims[animIndex];
				if (!string.IsNullOrEmpty(randAnim))
				{
					anim = randAnim;
				}
			}
			else if (!string.IsNullOrEmpty(_info.ReactAnimOverride))
			{
				anim = _info.ReactAnimOverride;
			}

			if(_info.WaitOverride > 0f)
			{
				wait = _info.WaitOverride;
			}
		}

		character.SetDestination(_character.transform.position);
		character.AnimationController.GoToState(anim);

		_startTime = Time.time;
		_duration = wait;
    }

    public override void End()
    {
        base.End();

		_info = null;
    }

    public override void UpdateAction()
    {
        base.UpdateAction();

		if (_info != null)
		{
			if(_info.FaceForward)
			{
				_character.FaceDirection(Vector3.back);
			}
			else if(_info.Source != null && _info.FaceSource)
			{
				Vector3 dir = (_info.Source.position - _character.transform.position).normalized;
				// Skips turning when the source sits on the character's position, where the
				// normalized direction is zero.
				if (dir.magnitude > 1e-05f)
				{
					_character.FaceDirection(dir);
				}
			}
		}

		float dt = Time.time;
		if (dt > _startTime + _duration)
		{
			_character.Brain.ClearReactInfo();

			// Since user is effectively done with the pet, set the reactive back down to 0
			_character.Brain.SetTraitValue(TraitType.REACTIVE, 0f);

			_character.Brain.ChooseAction(false);
		}
	}
}

public class ReactInfo
{
	public Transform Source;
	public bool FaceSource;
	public bool FaceForward;
	public Character Target;

	public float Range;

	public string ReactAnimOverride;

	public List<string> RandomReactAnims;

	public float WaitOverride = -1f;

}
