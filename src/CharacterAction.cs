/*
 * Base for ScriptableObject character actions. Begin binds the character and records the start
 * time, and End records the end time. Subclasses override the update, targeting and
 * interruptibility hooks.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CharacterAction : ScriptableObject
{
	protected Character _character;

	protected float _beginTime;
	protected float _endTime;

	/// <summary>
	/// Only stored here; subclasses such as ChaseAction check it in UpdateAction.
	/// </summary>
	protected bool _enabled = true;

	public virtual void Init(Character character)
	{
		_character = character;
	}

	public virtual void Begin(Character character)
	{
		_character = character;
		_beginTime = Time.time;
	}

	public virtual void End()
	{
		_endTime = Time.time;
	}

	public virtual void UpdateAction()
	{

	}

	public virtual bool Interruptible()
	{
		return true;
	}

	public virtual void SetEnabled(bool enabled)
	{
		_enabled = enabled;
	}

	public virtual void GetPotentialTargets(List<ActionTarget> targets)
	{

	}

	public virtual void SetTarget(ActionTarget target)
	{

	}

	public virtual float GetTimeSinceLastBegin()
	{
		float timeSinceBegin = Time.time - _beginTime;

		// HACK:
		// set timeSinceBegin to max amount the first time it's
		// called, since otherwise _beginTime defaults to 0,
		// which gives incorrect results
		if (_beginTime == 0)
		{
			timeSinceBegin = 3600;
		}

		return timeSinceBegin;
	}

	/// <summary>
	/// No first-call case here: before any End, _endTime is 0, so this returns Time.time.
	/// </summary>
	public virtual float GetTimeSinceLastEnd()
	{
		return Time.time - _endTime;
	}
}
