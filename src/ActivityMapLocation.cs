/*
 * Drives a side-scrolling map whose background colors follow the environment camera. The camera x,
 * measured from LeftStation, is split into sectors half a StationGap wide: even sectors 0 to 8 sit
 * on one of five stations and odd sectors lie between them. Update passes each camera move to
 * OnUpdate, which snaps or blends GradientRoom colors depending on the direction of travel. Enter
 * restores the camera x saved by SaveReturnData and replays the sector steps so the colors match
 * it before live tracking starts. A coroutine cycles a coloring animation until Exit stops it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class ActivityMapLocation : LocationController
{
	public string DestinationChoice;

	public EnvironmentMap Env;
	public GradientRoom Colors;

	public Transform LeftStation;
	public float StationGap;

	public SpineUtil ColoringSpine;
	public SpineUtil ColoringGoSpine;
	public SpineUtil PetsSpine;
	public Character IconPet;
	public SpineUtil LabSpine;
	public SpineUtil ArcadeSpine;
	public SpineUtil LearningSpine;
	public AspectRatioFitter AspectFitter;
	public override string Parent{get {return "TitleSplash";}}

	protected override void Initialize()
	{		
		ProcessSaveData();
		Env.Initialize();
		Colors.Initialize();

		InitComplete();

		_currentSector = 0;

		//Yet another aspect ratio hack to prevent seams showing
		if(AspectFitter != null)
		{
			float aspect = Camera.main.aspect;
			// Uses the camera aspect or the constant, whichever is smaller, so only wider screens
			// are clamped.
			AspectFitter.aspectRatio = Mathf.Min(aspect, 1.7777778f);
		}

		Managers.LocationManager.UnloadUnusedAssets();
	}

	protected override void Enter()
	{
		_coloringAnimationCoroutine = StartCoroutine(AnimateColoring());	

		//Grab Cam position
		float lastCamPos = Env.EnvCam.transform.position.x;
		// Keeps the current camera x if no "CameraPos" value was saved for this destination.
		LocationStateInfo.GetFloat(DEST, "CameraPos", ref lastCamPos);

		// The replay starts at the left station and moves right half a gap per step. Each step
		// raises sectorFloat by exactly 1, so OnUpdate sees every sector in order and applies each
		// right-hand color change on the way.
		_lastCamPos = LeftStation.position.x;

		//Calculate the sector we are starting on
		float campPos = lastCamPos - LeftStation.position.x;
		// Example: with StationGap 4 and the camera 6 right of LeftStation, 6 / 2 + 1 = 4, which
		// is sector 4, the middle station.
		float sectorFloat = campPos / (StationGap * 0.5f) + StationGap * 0.25f;
		_currentSector = 0;
		int sector = Mathf.Clamp(Mathf.FloorToInt(sectorFloat), 0, 8);
		// If the sector is above 8, OnUpdate returns early without changing _currentSector, so
		// the target is capped at 8 and the loop stops once it is reached or passed.
		while(_currentSector < sector)
		{
			_lastCamPos += StationGap * 0.5f;
			OnUpdate();
		}
			
		// Update does nothing until this flag is set, so live tracking begins only after the
		// replay.
		_setup = true;
		Env.Enter(()=>
			{
				Entered();
			});
	}

	protected override void Exit(bool back)
	{
		StopCoroutine(_coloringAnimationCoroutine);
		Env.Exit(()=>
			{
				Env.Terminate();
				Exited();
			});
	}

	public override void Terminate()
	{
		Red.RedTween.KillTweensWithTag("push");
		base.Terminate();
	}

	public override void SaveReturnData(SaveFile saveTo, string returnFrom)
	{
		// Nothing is written when returnFrom is Parent or "Gallery"; any other value stores the
		// camera x that Enter reads back.
		if(returnFrom.Equals(Parent))
			return;

		if(returnFrom.Equals("Gallery"))
			return;

		saveTo.SetFloat(DEST, "CameraPos", Env.EnvCam.transform.position.x);
	}

	#region // Process Save Data

	protected void ProcessSaveData()
	{
		//purely for demonstration purposes.
		string dest = "Nowhere";
		_saveState.GetString("test", "name", ref dest);
		Debug.LogWarning("Returned to Main Map from: " + dest);
	}

	#endregion // Process Save Data

	void Update()
	{
		if(_state == null || !_state.Is(LocationState.Active))
			return;

		if(!_setup)
			return;

		float lastCamPos = Env.EnvCam.transform.position.x;
		// Skips OnUpdate when the camera has not moved since the last position that was processed.
		if(Mathf.Approximately(lastCamPos, _lastCamPos))
			return;

		_lastCamPos = lastCamPos;
		OnUpdate();
	}

	public void OnUpdate() 
	{
		// Works from _lastCamPos, so callers must set that field before calling.
		float campPos = _lastCamPos - LeftStation.position.x;
		float sectorFloat = campPos / (StationGap * 0.5f) + StationGap * 0.25f;
		int sector = Mathf.FloorToInt(sectorFloat);
		float remainder = sectorFloat - sector;

		// Positions left of the first station or past sector 8 change nothing, not even
		// _currentSector.
		if(sector < 0 || sector > 8)
			return;

		if(sector % 2 == 0) // On a station
		{
			if(_currentSector != sector)
			{
				int station = sector / 2; //0|1|2|3|4

				// Arriving on a station snaps to the full left or right palette, depending on
				// whether the sector number fell or rose.
				if(_currentSector > sector)
					Colors.SetToLeftColors();
				else
					Colors.SetToRightColors();
			}
		}
		else // Between stations
		{
			int leftStation = sector / 2;
			int rightStation = leftStation + 1;

			// On entering a between-station sector, a new target palette is picked for the station
			// being approached: the left one when moving left, the right one when moving right.
			if(_currentSector != sector)
			{
				if(_currentSector > sector)
					Colors.PickNewLeftColors(leftStation);
				else
					Colors.PickNewRightColors(rightStation);
			}

			// Runs on every move within the sector. remainder is the fraction of the way through
			// it; for example, sectorFloat 5.25 gives 0.25.
			Colors.ChangeColor(remainder);
		}	

		_currentSector = sector;
	}

	IEnumerator AnimateColoring()
	{
		string[] anims = new string[]{"1", "2", "3"};
		int index = 0;

		// Loops until Exit stops it. Until the Spine animation state exists, it waits one frame
		// and checks again.
		while(true)
		{
			if(ColoringSpine.Animation.AnimationState == null)
				yield return new WaitForEndOfFrame();
			else
			{
				ColoringSpine.PlayAnimation(anims[index]);
				// Cycles "1", "2", "3", then back to "1", one every four seconds.
				index = (index + 1) % anims.Length;

				yield return new WaitForSeconds(4);
			}
		}
	}

	public void OnSelectColoring()
	{
		ColoringGoSpine.gameObject.SetActive(true);
		ColoringGoSpine.PlayAnimation("GO");
	}

	public void OnSelectColorLab()
	{
		LabSpine.PlayAnimation("go");
	}

	public void OnSelectPets()
	{
		IconPet.AnimationController.GoToState(AnimNames.PET_React);
	}

	public void OnSelectArcade()
	{
		ArcadeSpine.PlayAnimation("go");
	}

	public void OnSelectLearning()
	{
	}

	public void SelectDebug()
	{
		Managers.Game.DebugMenuTap();
	}

	public void GoToGallery()
	{
		// Stores the current location name as "ReturnLocation" destination data before leaving for
		// the gallery.
		Managers.LocationManager.SetDestinationData("ReturnLocation", Managers.LocationManager.CurrentLocationName);
		Managers.LocationManager.GoTo("Gallery");
	}

#region // Private Variables

	private float _lastCamPos;
	private int _currentSector;
	private bool _transitioning;
	private Coroutine _coloringAnimationCoroutine;
	private bool _setup = false;

#endregion //Private
}
