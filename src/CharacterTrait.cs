/*
 * A named trait value. Init picks it from StartValueRange, and SetValue and UpdateValue clamp it
 * to 0..1.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterTrait
{
	public string Name;

	public TraitType Type;

	public Vector2 StartValueRange;

	public float RefillTime;

	float _value = 0;

	// initial method to call
	public void Init()
	{
		_value = UnityEngine.Random.Range(StartValueRange.x, StartValueRange.y);
	}

	public float GetValue()
	{
		return _value;
	}

	public void SetValue(float value)
	{
		_value = Mathf.Clamp01(value);
	}

	public void UpdateValue()
	{
		if (RefillTime <= 0)
		{
			return;
		}

		// With RefillTime 4, the value rises 0.25 per second.
		float changePerSec = 1 / RefillTime;
		SetValue(_value + changePerSec * Time.deltaTime);
	}
}
