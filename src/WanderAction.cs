/*
 * Makes a character wander by running a coroutine on it. The coroutine waits a random time and
 * then sends the character to a random point within Radius, pulled inside the navigable bounds
 * when they can be found. Each time the agent arrives, another coroutine starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WanderAction : CharacterAction
{
	public Vector2 WaitRange = new Vector2(1f, 3f);
	public float Radius = 10f;
	/// <summary>
	/// Once bounds are found they are cached for the action's life; until then, every new target
	/// tries the lookup again.
	/// </summary>
	private bool _haveBounds = false;
	private Bounds _bounds;
	private Coroutine _wanderCoroutine;
	/// <summary>
	/// Set by End, so a coroutine that wakes afterwards skips setting a destination.
	/// </summary>
	private bool _ended;

	public override void Begin(Character character)
	{
		base.Begin(character);
		FindBounds();
		_ended = false;
		StartWander();
	}

	public override void End()
	{
		base.End();
		if (_wanderCoroutine != null)
		{
			_character.StopCoroutine(_wanderCoroutine);
			_wanderCoroutine = null;
		}
		_ended = true;
	}

	public override void UpdateAction()
	{
		base.UpdateAction();
		if (!_enabled)
			return;
		// Runs every frame while the agent is close to its goal, but StartWander ignores calls
		// while a coroutine is pending, so coroutines never stack.
		if (_character.NavMeshAgent.remainingDistance < _character.NavMeshAgent.stoppingDistance)
			StartWander();
	}

	private Vector3 CalcTarget()
	{
		// The sphere also varies y, and only ClosestPoint brings the target back inside the
		// bounds; with no bounds it is used unclamped.
		Vector3 target = (Radius * UnityEngine.Random.insideUnitSphere) + _character.transform.position;
		if (!_haveBounds)
			FindBounds();
		if (_haveBounds)
			target = _bounds.ClosestPoint(target);
		return target;
	}

	private void FindBounds()
	{
		if (_haveBounds)
			return;
		if (Managers.LocationManager != null)
		{
			// Bounds from a habitat location come first; otherwise any EnvironmentMap in the scene
			// is used. If LocationManager is null, no bounds are found.
			HabitatLocation habLocation = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();
			if (habLocation != null)
			{
				_haveBounds = true;
				_bounds = habLocation.Env.NavigableBounds.bounds;
			}
			else
			{
				EnvironmentMap env = FindObjectOfType<EnvironmentMap>();
				if (env != null)
				{
					_haveBounds = true;
					_bounds = env.NavigableBounds.bounds;
				}
			}
		}
	}

	private void StartWander()
	{
		if (_wanderCoroutine == null)
		{
			// Stops the agent where it stands for the length of the wait.
			_character.SetDestination(_character.transform.position);
			_wanderCoroutine = _character.StartCoroutine(DoWander());
		}
	}

	private IEnumerator DoWander()
	{
		float wait = UnityEngine.Random.Range(WaitRange.x, WaitRange.y);
		yield return new WaitForSeconds(wait);
		if (_ended)
		{
			_wanderCoroutine = null;
			yield break;
		}
		Vector3 target = CalcTarget();
		_character.SetDestination(target);
		// Clearing the handle lets the next arrival start another wander.
		_wanderCoroutine = null;
	}
}
