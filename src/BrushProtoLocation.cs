/*
 * Placeholder location under ColoringMap with no content or state; every lifecycle step reports
 * completion immediately.
 */
using UnityEngine;
using UnityEngine.UI;


public class BrushProtoLocation : LocationController
{
	public override string Parent{get {return "ColoringMap";}}

	protected override void Initialize()
	{
		InitComplete();
	}

	protected override void Enter()
	{
		Entered();
	}

	protected override void Exit(bool back)
	{
		Exited();
	}

#region // Unity MonoBehaviour Methods

	void Update()
	{
	}

#endregion // Unity MonoBehaviour Methods
}
