/*
 * Environment map whose lifecycle overrides only forward to the EnvironmentMap base, adding no
 * behavior.
 */
using System;
using UnityEngine;

public class Arcade_Environment : EnvironmentMap
{
	public Arcade_Environment()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void Terminate()
	{
		base.Terminate();
	}

	public override void Enter(Action endAction)
	{
		base.Enter(endAction);
	}

	private void Update()
	{
	}
}
