using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Wraps up smoothdamping of a particular value
/// </summary>
/// <typeparam name="TValue">Value type to process</typeparam>
public abstract class DampenedValue<TValue> {
	#region Properties
	/// <summary>
	/// How quickly to damp towards the target value
	/// </summary>
	public float SmoothTime {
		get;
		set;
	}

	/// <summary>
	/// Target value to dampen towards
	/// </summary>
	public TValue TargetValue {
		get;
		set;
	}

	/// <summary>
	/// Current dampened value
	/// </summary>
	public TValue CurrentValue {
		get;
		set;
	}

	/// <summary>
	/// Maximum speed of dampening
	/// </summary>
	public float MaxSpeed {
		get;
		set;
	}

	/// <summary>
	/// Current velocity of the damping, can be adjusted to allow for sudden shifts in target
	/// </summary>
	public TValue Velocity {
		get { return _velocity; }
		set { _velocity = value; }
	}

	/// <summary>
	/// Current velocity of the damping, read only
	/// </summary>
	public TValue CurrentVelocity {
		get { return _velocity; }
	}
	#endregion

	/// <summary>
	/// Shared velocity store that subclasses pass by ref to the Unity damping calls, which update
	/// it every step.
	/// </summary>
	protected TValue _velocity;

	/// <summary>
	/// Apply dampening over the deltaTime of the frame, to be implemented per-type
	/// </summary>
	public abstract void SmoothDamp (float deltaTime);

	/// <summary>
	/// Construct with a default stop & update.
	/// </summary>
	public DampenedValue () {}

	/// <summary>
	/// Construct with initial value, time to smooth by, and max speed of dampening
	/// </summary>
	public DampenedValue (TValue initialValue, float smoothTime, float maxSpeed) {
		// Target and current start equal, so nothing moves until a new target is set.
		TargetValue = initialValue;
		CurrentValue = initialValue;
		SmoothTime = smoothTime;
		MaxSpeed = maxSpeed;
	}
	
	/// <summary>
	/// Update using deltaTime of the frame.
	/// </summary>
	public TValue Update () {
		return Update (Time.deltaTime);
	}

	/// <summary>
	/// Update current value with a time delta.
	/// </summary>
	public TValue Update (float deltaTime) {
		// Update returns the new current value so callers can apply it in a single expression.
		SmoothDamp (deltaTime);
		return CurrentValue;
	}

	/// <summary>
	/// Set the target, then update.
	/// </summary>
	public TValue Update (TValue targetValue) {
		return Update (targetValue, Time.deltaTime);
	}

	/// <summary>
	/// Set the target, then update with a delta.
	/// </summary>
	public TValue Update (TValue targetValue, float deltaTime) {
		// The target is set before damping so this frame already moves toward it.
		TargetValue = targetValue;
		SmoothDamp (deltaTime);
		return CurrentValue;
	}
}

#region Math Type-Specific Implementations
/// <summary>
/// Specific dampening implementation for Floats.
/// </summary>
public class DampenedFloat : DampenedValue<float> {
	/// <summary>
	/// Construct with a default stop & update.
	/// </summary>
	public DampenedFloat () { }
	
	/// <summary>
	/// Construct with initial value, time to smooth by, and max speed of dampening
	/// </summary>
	public DampenedFloat (float initialValue, float smoothTime = 0.2f, float maxSpeed = 0f) : base (initialValue, smoothTime, maxSpeed) {}
	
	/// <summary>
	/// Dampen self over deltaTime
	/// </summary>
	public override void SmoothDamp (float deltaTime) {
		// A MaxSpeed of zero means no speed cap, mapped to float.MaxValue.
		CurrentValue = Mathf.SmoothDamp (CurrentValue, TargetValue, ref _velocity, SmoothTime, MaxSpeed == 0 ? float.MaxValue : MaxSpeed, deltaTime);
	}

}

/// <summary>
/// Specific dampening implementation for Angles.
/// </summary>
public class DampenedAngle : DampenedValue<float> {
	/// <summary>
	/// Construct with a default stop & update.
	/// </summary>
	public DampenedAngle () { }

	/// <summary>
	/// Construct with initial value, time to smooth by, and max speed of dampening
	/// </summary>
	public DampenedAngle (float initialValue, float smoothTime = 0.2f, float maxSpeed = 0f) : base (initialValue, smoothTime, maxSpeed) {}
	
	/// <summary>
	/// Dampen self over deltaTime
	/// </summary>
	public override void SmoothDamp (float deltaTime) {
		// SmoothDampAngle takes the shortest way around, so moving from 350 to 10 degrees travels
		// 20 degrees, not 340.
		CurrentValue = Mathf.SmoothDampAngle (CurrentValue, TargetValue, ref _velocity, SmoothTime, MaxSpeed == 0 ? float.MaxValue : MaxSpeed, deltaTime);
	}
}

/// <summary>
/// Specific dampening implementation for Vector2s.
/// </summary>
public class DampenedVector2 : DampenedValue<Vector2> {
	/// <summary>
	/// Construct with a default stop & update.
	/// </summary>
	public DampenedVector2 () { }
	
	/// <summary>
	/// Construct with initial value, time to smooth by, and max speed of dampening
	/// </summary>
	public DampenedVector2 (Vector2 initialValue, float smoothTime = 0.2f, float maxSpeed = 0f) : base (initialValue, smoothTime, maxSpeed) {}
	
	/// <summary>
	/// Dampen self over deltaTime
	/// </summary>
	public override void SmoothDamp (float deltaTime) {
		CurrentValue = Vector2.SmoothDamp (CurrentValue, TargetValue, ref _velocity, SmoothTime, MaxSpeed == 0 ? float.MaxValue : MaxSpeed, deltaTime);
	}
}

/// <summary>
/// Specific dampening implementation for Vector3s.
/// </summary>
public class DampenedVector3 : DampenedValue<Vector3> {
	/// <summary>
	/// Construct with a default stop & update.
	/// </summary>
	public DampenedVector3 () { }
	
	/// <summary>
	/// Construct with initial value, time to smooth by, and max speed of dampening
	/// </summary>
	public DampenedVector3 (Vector3 initialValue, float smoothTime = 0.2f, float maxSpeed = 0f) : base (initialValue, smoothTime, maxSpeed) {}
	
	/// <summary>
	/// Dampen self over deltaTime
	/// </summary>
	public override void SmoothDamp (float deltaTime) {
		CurrentValue = Vector3.SmoothDamp (CurrentValue, TargetValue, ref _velocity, SmoothTime, MaxSpeed == 0 ? float.MaxValue : MaxSpeed, deltaTime);
	}
}
#endregion
