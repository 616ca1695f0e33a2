/*
 * Uniformly scales a target by the main camera's aspect over a reference aspect, each time the
 * component is enabled.
 */
using UnityEngine;

public class AspectScale : MonoBehaviour
{
	public Transform ScaleTarget;
	public float DefaultAspect = 1.33f; // work out the size by default aspect

	void OnEnable ()
	{
		Scale();
	}

	public void Scale() 
	{
		if (ScaleTarget != null && Camera.main != null)
		{
			float aspect = Camera.main.aspect;
			float percent = aspect / DefaultAspect;
			ScaleTarget.localScale = Vector3.one * percent;
		}
	}
}
