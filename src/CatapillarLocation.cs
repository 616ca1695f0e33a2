/*
 * Wraps the snake game as an arcade location. Setup finishes at once, and in the editor it also
 * starts loading the general and arcade audio bundles. Entering schedules the intro sound one
 * second later and then checks for onboarding.
 */
using System.Collections;
using UnityEngine;

public class CatapillarLocation : LocationController
{
	public SnakeEnvironment SnakeGame;

	protected override void Initialize()
	{
		StartCoroutine(InitializeAsync());
	}

	protected override IEnumerator InitializeAsync()
	{
		if(Application.isEditor)
		{
			// These loads are only started, not awaited, so InitComplete runs before they finish.
			StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/general"));
			StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/arcade"));
		}

		InitComplete();

		yield return null;
	}

	protected override void Enter()
	{
		StartCoroutine(DelayPlaySound(1, SoundId.ColorBugs_Intro));
		Entered();

		SnakeGame.CheckForOnboarding();
	}

	protected override void Exit(bool back)
	{
		Exited();
	}

	public override void Terminate()
	{
		base.Terminate();
	}

	public override string Parent{get {return "ArcadeMap";}}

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
