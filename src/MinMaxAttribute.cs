using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class MinMaxAttribute : PropertyAttribute 
{
	public float MinLimit = 0;
	public float MaxLimit = 1f;
	public bool ShowEditRange = true;
	public bool ShowDebugValues;
	public bool RoundToInt;

	public MinMaxAttribute(int min, int max, bool showRange = false, bool roundToInt = false)
	{
		MinLimit = min;
		MaxLimit = max;
		ShowEditRange = showRange;
		RoundToInt = roundToInt;
	}
}
