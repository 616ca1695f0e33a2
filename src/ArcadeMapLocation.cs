/*
 * Sets up the arcade lobby. Initialize starts the environment, raises the camera slightly on some
 * screen types and starts loading the arcade audio bundle. Enter plays the intro sound half a
 * second after the environment finishes entering, and Exit unloads that bundle only when leaving
 * backwards.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class ArcadeMapLocation : LocationController
{
	public EnvironmentMap Env;
	
	public override string Parent{get {return "ActivityMap";}}

	protected override void Initialize()
	{
		Env.Initialize();

		if(Managers.Game.ScreenType == ScreenAspectType.X)
		{
			//X Fix
			Env.EnvCam.transform.position = Env.EnvCam.transform.position + new Vector3(0.0f, 0.12f, 0.0f);
		}
		else if(Managers.Game.ScreenType == ScreenAspectType.Phone)
		{
			// X screens raise the camera 0.12 units and Phone screens 0.1; other screen types keep
			// the default position.
			Env.EnvCam.transform.position = Env.EnvCam.transform.position + new Vector3(0.0f, 0.1f, 0.0f);
		}

		StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/arcade"));

		InitComplete();
	}

	protected override void Enter()
	{
		Env.Enter(()=>
			{
				StartCoroutine(DelayPlaySound(0.5f, SoundId.ArcadeLobby_Intro));
				Entered();
			});
	}

	protected override void Exit(bool back)
	{
		if(back)
			Managers.SoundManager.UnloadAudioBundle("audio/arcade");

		Env.Exit(()=>
			{
				Env.Terminate();
				Exited();
			});
	}


	public override void SaveReturnData(SaveFile saveTo, string returnFrom)
	{
		// Returning to the parent writes nothing; any other return saves the camera x under
		// "CameraPos".
		if(returnFrom.Equals(Parent))
			return;

		saveTo.SetFloat(DEST, "CameraPos", Env.EnvCam.transform.position.x);
	}

	IEnumerator DelayPlaySound(float delay, SoundId sfx)
	{
		yield return new WaitForSeconds(delay);
		Managers.SoundManager.PlaySound(sfx);
	}

#region // Unity MonoBehaviour Methods

	void Start()
	{
	}

	void Update()
	{
	}

#endregion // Unity MonoBehaviour Methods
}
