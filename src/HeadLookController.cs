using UnityEngine;

/// <summary>
/// Turns a pet's head bone toward a target after the animation has posed it. effect blends from
/// the animated pose (0) to looking straight at the target (1); without a target or a head bone
/// the pose is left alone.
/// </summary>
public class HeadLookController : MonoBehaviour
{
	public Transform headBone;
	public Transform targetTransform;
	public float effect = 1f;

	void LateUpdate()
	{
		if (headBone == null || targetTransform == null || effect <= 0f)
		{
			return;
		}

		Vector3 toTarget = targetTransform.position - headBone.position;
		if (toTarget.sqrMagnitude < 0.000001f)
		{
			return;
		}

		Quaternion look = Quaternion.LookRotation(toTarget, transform.up);
		headBone.rotation = Quaternion.Slerp(headBone.rotation, look, Mathf.Clamp01(effect));
	}
}
