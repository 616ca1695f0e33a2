/*
 * A serializable pair of a joint transform and an effect weight.
 */
using UnityEngine;

[System.Serializable]
public class NonAffectedJoints
{
	public Transform joint;
	public float effect;
}
