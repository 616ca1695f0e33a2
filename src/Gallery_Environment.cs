/*
 * Gallery environment whose Initialize, Terminate and Enter only forward to the base map.
 */
using UnityEngine;
using System;

public class Gallery_Environment : EnvironmentMap
{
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
