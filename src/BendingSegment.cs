/*
 * Serializable tuning values for a transform chain from firstTransform to lastTransform, plus
 * internal fields for computed angles, directions and original rotations.
 */
using UnityEngine;

[System.Serializable]
public class BendingSegment
{
	public Transform firstTransform;
	public Transform lastTransform;

	public float bendingMultiplier = 0.6f;

	public float maxAngleDifference = 30f;
	public float maxBendingAngle = 80f;
	public float responsiveness = 5f;
	public float thresholdAngleDifference;

	internal float angleH, angleV;
	internal Vector3 dirUp;
	internal Vector3 referenceLookDir;
	internal Vector3 referenceUpDir;

	internal int chainLength;
	internal Quaternion[] origRotations;
}
