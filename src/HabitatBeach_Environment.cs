/*
 * Habitat environment that adds log lines around the base Initialize and Terminate and passes
 * Enter through unchanged.
 */
using UnityEngine;
using System;

public class HabitatBeach_Environment : Habitat_Environment
{
    public override void Initialize()
    {
        Debug.Log("Initializing Habitat Beach Environment");
        base.Initialize();
    }

    public override void Terminate()
    {
        Debug.Log("Terminating Habitat Beach Environment");
        base.Terminate();
    }

    public override void Enter(Action endAction)
    {
        base.Enter(endAction);
    }
}
