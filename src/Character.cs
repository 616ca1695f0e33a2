/*
 * Moves a character on a NavMesh. The agent drives the position, while this class drives the
 * rotation. Each frame it turns the character toward its actual displacement and tilts it to the
 * floor normal found by a short downward raycast. Moving and idle animation states switch only
 * when the stopped/moving judgment changes, and a speed parameter is fed to the animator while
 * moving. While navigation is off, Update only warps the agent to the transform. Start caches the
 * base speed and the floor layer mask that speed overrides and surface raycasts rely on.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class Character : MonoBehaviour
{
	public CharacterType Type;
	public CharacterAnimatorController AnimationController;
	public NavMeshAgent NavMeshAgent;
	public CharacterBrain Brain;
	public bool EnableBehaviorOnStart = false;
	public EnvObject DragEnvObject;
	public string SpeedParamName;
	public float SpeedParamScale = 1;

	bool _navigationEnabled = false;

	/// <summary>
	/// Movement state from the previous UpdateMovement call; animation changes fire only when the
	/// new stopped judgment differs from _prevStopped.
	/// </summary>
	Vector3 _prevPos;
	bool _prevStopped;

	float _baseSpeed = 0;

	public EnvObject EngagedWithObject { get; set; }

	public float MoveDistThreshold = 0.01f;
	public float VelocityThreshold = 0.01f;

	public float _rotationSmoothFactor = 0.6f;

	int _floorLayerMask;

	/// <summary>
	/// Empty string when the GameObject has no PetBase component.
	/// </summary>
	public string Id
	{
		get
		{
			PetBase petBase = gameObject.GetComponent<PetBase>();
			if (petBase == null)
			{
				return string.Empty;
			}

			return petBase.PetDef.Id;
		}
	}

	public void Start()
	{
		AnimationController.SetCharacterType(Type);

		NavMeshAgent.updatePosition = true;
		// The agent leaves rotation alone, so FaceDirection and AdjustOrientationToSurface can
		// tilt the character to surface normals.
		NavMeshAgent.updateRotation = false;
		NavMeshAgent.updateUpAxis = false;
		_prevPos = transform.position;
		_prevStopped = true;

		_baseSpeed = NavMeshAgent.speed;

		string[] layerNames = new string[] { "EnvFloor", "EnvPlatform" };
		// Only colliders on these layers count as floor for GetSurfaceNormal.
		_floorLayerMask = LayerMask.GetMask(layerNames);

		if (EnableBehaviorOnStart)
		{
			SetBehaviorEnabled(true);
		}
	}

	public void SetBehaviorEnabled(bool enabled)
	{
		// brain
		Brain.SetEnabled(enabled);

		// navigation
		SetNavigationEnabled(enabled);
	}

	public bool IsBehaviorEnabled()
	{
		return Brain.IsEnabled();
	}

	public void SetNavigationEnabled(bool enabled)
	{
		// enabled navigation component if needed
		// (sometimes navigation is disabled via the drag system, so
		// we need to re-enable it even if it's already disabled.)
		if (enabled && !NavMeshAgent.isActiveAndEnabled)
		{
			NavMeshAgent.enabled = enabled;
		}

		_navigationEnabled = enabled;

		// stop moving
		NavMeshAgent.Warp(transform.position);

		// The warp syncs the agent to a transform that may have moved while navigation was off;
		// isStopped and SetDestination are touched only when the agent is on a NavMesh.
		bool isOnNavMesh = NavMeshAgent.isOnNavMesh;
		if (isOnNavMesh)
		{
			NavMeshAgent.isStopped = !enabled;

			// set destination to avoid automatic movement if enabled
			SetDestination(transform.position);
		}

		// Resetting _prevPos and _prevStopped makes the next UpdateMovement start from a stopped
		// state with no displacement.
		NavMeshAgent.updatePosition = enabled;
		_prevPos = transform.position;
		_prevStopped = true;

		if (enabled)
		{
			// snap rotation to target
			AdjustOrientationToSurface();
		}
	}

	public void SetDestination(Vector3 dest)
	{
		NavMeshAgent.SetDestination(dest);
	}

	void Update()
	{

		if (_navigationEnabled)
		{
			UpdateMovement();
		}
		else
		{
			// update NavMeshAgent to match position;
			// needed for ragdoll works correctly when enabling/disabling navigation
			NavMeshAgent.Warp(transform.position);
		}
	}

	public GameObject DestObject;
	/// <summary>
	/// Destinations are re-sent only when DestObject moves more than 0.01 units, avoiding a path
	/// request every frame.
	/// </summary>
	Vector3 _prevDest;

	public void UpdateMovement()
	{
		if (DestObject != null)
		{
			Vector3 pos = DestObject.transform.position;
			if (Vector3.Distance(_prevDest, pos) > 0.01f)
			{
				SetDestination(DestObject.transform.position);
				_prevDest = pos;
			}
		}

		Vector3 currPos = transform.position;

		Vector3 positionDelta = currPos - _prevPos;
		Vector3 velocity = NavMeshAgent.velocity;

		// 1) update anims
		float velocityMag = velocity.magnitude * SpeedParamScale;

		// Both tests must pass: with default thresholds, a 0.005 move at agent speed 0.2 still
		// counts as moving.
		bool atDest = (positionDelta.magnitude < MoveDistThreshold && velocityMag < VelocityThreshold);

		if (atDest != _prevStopped)
		{
			if (atDest)
			{
				// Idle is forced only if the animator's moving flag is set, so a state chosen by
				// an action while stopped is kept.
				bool currentlyMoving = AnimationController.GetBoolParam(AnimNames.GENERIC_Moving);
				if (currentlyMoving)
				{
					AnimationController.GoToState(AnimNames.GENERIC_Idle);
				}
			}
			else
			{
				AnimationController.GoToState(AnimNames.GENERIC_Moving);
			}
		}

		// 2) update facing
		if (!atDest)
		{
			// Faces the real displacement rather than the agent's desired direction.
			Vector3 targetForward = positionDelta.normalized;
			FaceDirection(targetForward);
		}

		// 3) update anim controller
		if (!atDest)
		{
			// Speed is sent on every moving frame but reset to 0 only once, on the frame the
			// character stops.
			AnimationController.UpdateLiveParam(SpeedParamName, velocityMag);
		}
		else if (atDest && atDest != _prevStopped)
		{
			AnimationController.UpdateLiveParam(SpeedParamName, 0);
		}

		_prevPos = currPos;
		_prevStopped = atDest;
	}

	public void AdjustOrientationToSurface()
	{
		transform.rotation = GetSurfaceOrientedRotation();
	}

	Quaternion GetSurfaceOrientedRotation()
	{
		Vector3 surfaceNormal = GetSurfaceNormal();
		// Keeps the current heading while making the surface normal the up axis.
		Vector3 targetForward = Vector3.ProjectOnPlane(transform.forward, surfaceNormal);

		Quaternion targetRotation = Quaternion.LookRotation(targetForward, surfaceNormal);
		return targetRotation;
	}

	public Vector3 GetSurfaceNormal()
	{
		Vector3 surfaceNormal = Vector3.up;

		RaycastHit hitInfo;
		// Starts a quarter radius above the agent's next position and reaches three quarters of a
		// radius below it; with no hit, Vector3.up is used.
		bool hitSuccess = Physics.Raycast(
			NavMeshAgent.nextPosition + Vector3.up * NavMeshAgent.radius * 0.25f,
			Vector3.down,
			out hitInfo,
			NavMeshAgent.radius,
			_floorLayerMask);

		if (hitSuccess)
		{
			surfaceNormal = hitInfo.normal;
		}

		return surfaceNormal;
	}

	public void FaceDirection(Vector3 targetForward)
	{
		// A vertical or zero input becomes zero here and returns early, keeping the current
		// rotation.
		targetForward = Vector3.ProjectOnPlane(targetForward, Vector3.up).normalized;

		float dirMagThreshold = 0.00001f;
		if (targetForward.magnitude < dirMagThreshold)
		{
			return;
		}

		Vector3 surfaceNormal = GetSurfaceNormal();
		
		Vector3 clippedTargetForward = Vector3.ProjectOnPlane(targetForward, surfaceNormal);
		RotateTowards(clippedTargetForward, surfaceNormal);
	}

	public void RotateTowards(Vector3 targetForward, Vector3 normal)
	{
		Quaternion targetRot = Quaternion.LookRotation(targetForward, normal);
		
		transform.rotation = MathUtils.SmoothedRotation(transform.rotation, targetRot,
			_rotationSmoothFactor, Time.deltaTime);
	}

	public float GetBaseSpeed()
	{
		return _baseSpeed;
	}

	/// <summary>
	/// Lasts until ClearSpeedOverride restores the speed cached in Start.
	/// </summary>
	public void SetSpeedOverride(float speedOverride)
	{
		NavMeshAgent.speed = speedOverride;
	}

	public void ClearSpeedOverride()
	{
		NavMeshAgent.speed = _baseSpeed;
	}
}
