/*
 * Wraps an EnvironmentMap as a location whose parent is the activity map. Initialization starts
 * loading the coloring audio bundle, entry and exit defer to the map's callbacks, and exit
 * terminates the map before reporting completion.
 */
using System;
using UnityEngine;

public class ColoringMapLocation : LocationController {

	public EnvironmentMap Env;

	public override string Parent { get { return LocationName.ActivityMap; } }

	protected override void Initialize()
	{
		Env.Initialize();
		StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/coloring"));
		InitComplete(true);
	}
	
	protected override void Enter()
	{
		Env.Enter( () =>
		{
			Entered(true);
			Debug.LogWarning("Coloring Location Entered");
		});
	}

	protected override void Exit(bool back)
	{
		if (back)
			Managers.SoundManager.UnloadAudioBundle("audio/coloring");
		
		Env.Exit( () =>
		{
			Env.Terminate();
			Exited(true);
		});
	}

	public override void SaveReturnData(SaveFile saveTo, string returnFrom)
	{
		// The camera x position is saved only when not returning from the parent location.
		if (returnFrom.Equals(Parent)) return;
		saveTo.SetFloat(DEST, "CameraPos", Env.EnvCam.transform.position.x, true);	
	}

	void Update()
	{
		
	}
}
