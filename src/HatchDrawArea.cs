/*
 * Runs the egg-coloring stage of the hatchery. Entering starts a two-second zoom of the
 * orthographic camera. Only when that zoom ends does Initialize size the drawing surface to the
 * egg layer, put the brush camera's render texture on the egg meshes and open the coloring
 * dialogs. Exiting saves the egg camera's view as a PNG in persistent storage, gives that path to
 * the location, zooms back out and removes the coloring dialogs. Onboarding is a chain: a drag
 * hint after ten seconds, then a toolbox tap hint sixty seconds after a tap, unless the tools were
 * opened first.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using Red;

/// <seealso cref="HatchArea" />
public class HatchDrawArea : HatchArea
{
	/// <summary>
	/// The camera
	/// </summary>
	public Camera Cam;

	/// <summary>
	/// The surface manager
	/// </summary>
	public SurfaceManager SurfaceMgr;

	/// <summary>
	/// The egg draw layer object
	/// </summary>
	public GameObject EggDrawLayerObject;

	/// <summary>
	/// The egg template
	/// </summary>
	public GameObject EggTemplate;

	/// <summary>
	/// The egg capture camera
	/// </summary>
	public Camera EggCaptureCamera;

	/// <summary>
	/// The egg capture size
	/// </summary>
	public int EggCaptureSize = 1024;

	/// <summary>
	/// Cleared in EnterArea and set in ExitArea; Initialize checks it, so a zoom-in end action that
	/// runs after exit does no setup.
	/// </summary>
	private bool _exited = false;

	/// <summary>
	/// Built in EnterArea under persistentDataPath and written by the capture in ExitArea.
	/// </summary>
	private string TempTexturePath;

	// Transition tweens
	private RedTween.Set _zoom;

	/// <summary>
	/// Kept so StopCoroutine can cancel the exact running prompt; set to null once stopped.
	/// </summary>
	private IEnumerator _promptToDraw;
	private IEnumerator _promptToOpenTools;
	/// <summary>
	/// While true, stopping the draw prompt no longer schedules the toolbox prompt.
	/// </summary>
	private bool _coloringToolsOpened;
	/// <summary>
	/// Set when the toolbox prompt is scheduled, so it is scheduled at most once until a reset.
	/// </summary>
	private bool _checkingForOpenTools;

	#region HatchArea Interface

	/// <summary>
	/// Enters the area.
	/// </summary>
	public override void EnterArea()
	{
		base.EnterArea();

		// Removed again in ExitArea; with +=, entering twice without exiting would run each
		// handler twice.
		_location.OnColorToolsOpened += OnColoringDrawerOpened;
		_location.OnTapped += OnTapped;
		_coloringToolsOpened = false;
		_checkingForOpenTools = false;
		StartOnboardingDelayPrompt(10.0f, HatcheryOnboardingStep.Draw);

		// Kills a zoom still running from an earlier enter or exit, so two tweens never write
		// orthographicSize at once.
		if (_zoom != null) _zoom.Kill();
		_zoom = RedTween.CreateSet("HatchDrawZoom");
		_zoom.Track(0, true)
			.AddStepFunction(ZoomIn, 2.0f, EaseType.EaseInOutCubic);
		// Coloring is set up only here, after the camera reaches its zoomed-in size of 400.
		_zoom.SetEndAction(() =>
		{
			// Transition UI
			StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("HatcheryConfirmDialog", "Standard"));
			
			Initialize();
			// Cleared so a later Kill skips the finished set.
			_zoom = null;
		});
		_zoom.Play();


		_exited = false;
		TempTexturePath = Path.Combine(Application.persistentDataPath, "UserPets/TempEggTexture.png");
		// Removes a capture left from an earlier visit; a new one is written only on a
		// non-quitting exit.
		if(File.Exists(TempTexturePath))
		{
			File.Delete(TempTexturePath);
		}
	}

	/// <summary>
	/// Exits the area.
	/// </summary>
	/// <param name="quitting">if set to <c>true</c> [quitting].</param>
	public override void ExitArea(bool quitting = false)
	{
		base.ExitArea(quitting); 

		_location.OnColorToolsOpened -= OnColoringDrawerOpened;
		_location.OnTapped -= OnTapped;
		StopOnboardingPrompt(HatcheryOnboardingStep.Draw);
		// Comes after the Draw stop because that call can itself schedule the toolbox prompt when
		// the tools were never opened; this cancels it.
		StopOnboardingPrompt(HatcheryOnboardingStep.OpenToolbox);
		// Stays true until EnterArea resets it, so later stops cannot start new prompts.
		_coloringToolsOpened = true;

		// Capture the eggs's current rendertexture into a texture2d and save out
		if(!quitting)
		{
			// Captures a square of EggCaptureSize by EggCaptureSize (1024 by 1024 by default).
			// This is skipped when quitting, so the path is then not handed on.
			ImageCapturer.CapturePNG(EggCaptureCamera, EggCaptureSize, EggCaptureSize, TempTexturePath);
			_location.SetUserTexturePath(TempTexturePath);
		}

		_exited = true;

		// Zooms out over 1.5 s from 400 back to 600, with no end action.
		if (_zoom != null) _zoom.Kill();
		_zoom = RedTween.CreateSet("HatchDrawZoom");
		_zoom.Track(0, true)
			.AddStepFunction(ZoomOut, 1.5f, EaseType.EaseOutCubic);
		_zoom.Play();

		// Close Coloring UI
		Managers.DialogManager.Remove("ColoringControls");
		Managers.DialogManager.Remove("ColoringHud");
		Managers.DialogManager.Remove("ColoringToolsDialog");
	}

	#endregion

	#region Messages

	/// <summary>
	/// Called when [destroy].
	/// </summary>
	private void OnDestroy()
	{
		SurfaceMgr.CleanUp();

		// Kills any zoom still running so its step function does not keep writing to the camera.
		RedTween.KillTweensWithTag("HatchDrawZoom");
	}

	#endregion

	#region Interface

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	void Initialize()
	{
		if(_exited) return;

		if(EggDrawLayerObject != null)
		{
			// The egg layer's scale becomes the surface's base size, and the surface's parent
			// moves to the egg layer. All of this happens before SurfaceMgr.Initialize runs.
			SurfaceMgr.SurfaceBaseWidth = EggDrawLayerObject.transform.localScale.x;
			SurfaceMgr.SurfaceBaseHeight = EggDrawLayerObject.transform.localScale.y;
			SurfaceMgr.transform.parent.position = EggDrawLayerObject.transform.position;
		}

		// Setup Coloring
		SurfaceMgr.Initialize();
		SurfaceMgr.AllowPinch(false);

		if(EggDrawLayerObject != null)
		{
			MeshRenderer renderer = EggDrawLayerObject.GetComponent<MeshRenderer>();
			// Both egg meshes below show whatever the brush camera renders into its target
			// texture.
			RenderTexture rt = SurfaceMgr.Coloring.BrushCamera.targetTexture;
			renderer.material.SetTexture("_MainTex", rt);
		}

		if(EggTemplate != null)
		{
			MeshRenderer renderer = EggTemplate.GetComponent<MeshRenderer>();
			renderer.material.SetTexture("_MainTex", SurfaceMgr.Coloring.BrushCamera.targetTexture);
			// The template is tinted with the egg's base color on top of the shared texture.
			renderer.material.SetColor("_Color", _location.Egg.BaseColor);
		}

		// Transition UI
		StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("ColoringControls", "Standard"));
		// ColoringHudSetup is passed as the callback for the HUD controller.
		StartCoroutine(Managers.DialogManager.ShowAsync<ColoringHud_Ctrl>("ColoringHud", "Standard", ColoringHudSetup));
	}

	/// <summary>
	/// Coloring hud setup
	/// </summary>
	/// <param name="ctrl">The CTRL.</param>
	public void ColoringHudSetup(ColoringHud_Ctrl ctrl)
	{
		List<string> toolExclusions = new List<string>();
		toolExclusions.Add("9");
		toolExclusions.Add("6");
		// Tool ids are strings; these two are excluded from the HUD in this area.
		ctrl.SetToolExclusions(toolExclusions, true);
	}

	#endregion

	#region Transition Functions

	private void ZoomIn(float value)
	{
		// Maps the eased value 0..1 onto a size of 600..400; for example, 0.5 gives 600 - 100 =
		// 500.
		float val = 600.0f - (200.0f * value);
		if(Cam != null)
		{
			Cam.orthographicSize = val;
		}
	}

	private void ZoomOut(float value)
	{
		// Reverses ZoomIn, mapping 0..1 onto 400..600; for example, 0.25 gives 450.
		float val = 400.0f + (200.0f * value);
		if(Cam != null)
		{
			Cam.orthographicSize = val;
		}
	}

	#endregion

	#region Onboarding

	/// <summary>
	/// Starts the onboarding delay prompt.
	/// </summary>
	/// <param name="time">The time.</param>
	/// <param name="step">The step.</param>
	private void StartOnboardingDelayPrompt(float time, HatcheryOnboardingStep step)
	{
		// A forced stop first cancels any running prompt for the same step without starting the
		// toolbox chain, so restarting replaces the prompt instead of stacking a second one.
		StopOnboardingPrompt(step, true);
		switch(step)
		{
		case HatcheryOnboardingStep.Draw:
			_promptToDraw = ShowOnboardingStep(step, time);
			StartCoroutine(_promptToDraw);
			break;

		case HatcheryOnboardingStep.OpenToolbox:
			_promptToOpenTools = ShowOnboardingStep(step, time);
			StartCoroutine(_promptToOpenTools);
			break;
		}
	}

	/// <summary>
	/// Stops the onboarding prompt.
	/// </summary>
	/// <param name="step">The step.</param>
	/// <param name="forceStop">if set to <c>true</c> [force stop].</param>
	private void StopOnboardingPrompt(HatcheryOnboardingStep step, bool forceStop = false)
	{
		switch(step)
		{
		case HatcheryOnboardingStep.Draw:
			if(_promptToDraw != null)
			{
				StopCoroutine(_promptToDraw);
				_promptToDraw = null;
			}
			// A non-forced Draw stop (a tap, or ExitArea) schedules the toolbox hint 60 s later.
			// This happens only if the tools are still closed and no check is pending.
			if(!forceStop && !_coloringToolsOpened && !_checkingForOpenTools)
			{
				_checkingForOpenTools = true;
				StartOnboardingDelayPrompt(60.0f, HatcheryOnboardingStep.OpenToolbox);
			}
			break;

		case HatcheryOnboardingStep.OpenToolbox:
			if(_promptToOpenTools != null)
			{
				StopCoroutine(_promptToOpenTools);
				_promptToOpenTools = null;
			}
			break;
		}

		// Runs for every stop, even when no coroutine was stored, and clears any prompt already on
		// screen.
		Managers.OnboardingManager.Stop();
	}

	/// <summary>
	/// Called when [coloring drawer opened].
	/// </summary>
	private void OnColoringDrawerOpened()
	{
		_coloringToolsOpened = true;
		_checkingForOpenTools = false;
		// Opening the tools ends both the pending toolbox hint and the check for it.
		StopOnboardingPrompt(HatcheryOnboardingStep.OpenToolbox);
	}

	/// <summary>
	/// Called when [tapped].
	/// </summary>
	private void OnTapped()
	{
		StopOnboardingPrompt(HatcheryOnboardingStep.Draw);
	}

	/// <summary>
	/// Shows the onboarding step.
	/// </summary>
	/// <param name="step">The step.</param>
	/// <param name="delay">The delay.</param>
	/// <returns></returns>
	private IEnumerator ShowOnboardingStep(HatcheryOnboardingStep step, float delay = 0.0f)
	{
		yield return new WaitForSeconds(delay);
		switch(step)
		{
		case HatcheryOnboardingStep.Draw:
			{
				Managers.SoundManager.PlaySound(SoundId.Coloring_UseFinger);

				Vector3 point = Cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0.0f));
				// Drags diagonally through the screen center, from 250 left and 100 down to 250
				// right and 100 up, in world units.
				Vector3 from = point + new Vector3(-250.0f, -100.0f, 0.0f);
				Vector3 to = point + new Vector3(250.0f, 100.0f, 0.0f);

				Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { from, to }, 0.75f, 1.0f));
			}
			break;

		case HatcheryOnboardingStep.OpenToolbox:
			{
				Managers.SoundManager.PlaySound(SoundId.Coloring_TapToolBox);

				// Points at the bottom center, 8% up the viewport.
				Vector3 point = Cam.ViewportToWorldPoint(new Vector3(0.5f, 0.08f, 0.0f));
				Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { point }, 0.75f, 1.5f));
			}
			break;
		}

		yield break;
	}

	#endregion
}
