/*
 * Slides a cloud along its local x axis at a signed speed using unscaled time, and destroys it
 * once it has travelled its signed target distance. It stays idle until Initialize runs.
 */
using UnityEngine;

public class ColoringCloud : MonoBehaviour
{
	private float _targetDist;

	private float _currentDist;

	private float _speed;

	private bool _active;

	public ColoringCloud()
	{
	}

	public void Initialize(float distance, float speed)
	{
		_speed = speed;
		_targetDist = distance;
		_active = true;
	}

	private void Start()
	{
	}

	private void Update()
	{
		if (!_active)
		{
			return;
		}
		float step = Time.unscaledDeltaTime * _speed;
		base.transform.localPosition += new Vector3(step, 0f, 0f);
		_currentDist += step;
		// A negative target finishes when travel drops to it. For example, -40 at speed -0.6 takes
		// about 67 seconds.
		if (!(_targetDist > 0f))
		{
			if (!(_currentDist <= _targetDist))
			{
				return;
			}
		}
		else if (!(_currentDist >= _targetDist))
		{
			return;
		}
		Debug.Log("This Cloud is done for!");
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
