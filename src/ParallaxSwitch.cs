using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// <seealso cref="UnityEngine.MonoBehaviour" />
[ExecuteInEditMode()]
public class ParallaxSwitch : MonoBehaviour 
{
	/// <summary>
	/// The location
	/// </summary>
	public HatcheryLocation Location;

	/// <summary>
	/// if set to <c>true</c> [active].
	/// </summary>
	public bool Active;

	private bool _active;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
