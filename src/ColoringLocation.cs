/*
 * Runs the coloring screen as a location. Initialization loads seven inventory types in parallel,
 * then subscribes to input, tools-opened and undo/redo signals, which Terminate unsubscribes.
 * Enter and Exit each join several asynchronous callbacks through a local closure and report
 * Entered or Exited only once all of them have fired. While the screen is active, Update
 * accumulates time that Exit converts into a creativity dust reward. A chained onboarding flow
 * shows a draw hint after 10 seconds; once a press stops that hint, a toolbox hint follows 60
 * seconds later unless the tools were opened.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using GameTools;
using InputInterfaces;

public class ColoringLocation : LocationController, ISurfaceManagerReference, IDownListener {

	public SurfaceManager Surface;

	public GradientEffect BackgroundGrad;
	public List<Gradient> Gradients;
	public Camera EnvCamera;

	private bool _isColoringPage = false;
	private float _coloringTime = 0;
	private ColoringPage _page = null;
	private IEnumerator _promptToDraw = null;
	private IEnumerator _promptToOpenTools = null;
	private bool _coloringToolsOpened = false;
	private bool _checkingForOpenTools = false;
	private bool _undoRedoPressed = false;
	private bool _pressed = false;
	/// <summary>
	/// x is the minimum number of seconds of coloring before any reward is given; y is the time at
	/// which the reward reaches its full amount.
	/// </summary>
	private Vector2 _rewardTimeLimits = new Vector2(15,120f);
	
	public bool IsColoringPage { get { return _isColoringPage; } }
	public SurfaceManager SurfaceManager { get { return Surface; } }
	/// <summary>
	/// Returns BookBrowser only between SetColoringLines and the next Exit, which clears the flag.
	/// </summary>
	public override string Parent
	{
		get
		{
			if (_isColoringPage)
				return LocationName.BookBrowser;
			else
				return LocationName.ColoringMap;
		}
	}

	enum ColoringOnboardingStep
	{
		Draw,
		OpenToolbox
	}
	
	protected override void Initialize()
	{
		StartCoroutine(InitializeAsync());
	}
	
	protected override IEnumerator InitializeAsync()
	{		
		var prevTime = Time.time;
		Debug.Log("==>* ColoringLocation: START  " + Time.time);
		
		// All seven loads run at once, and WaitForAll resumes only after each has finished, so the
		// listeners below are never attached before the inventory is loaded.
		var joinCoroutine = new CoroutineJoin(this);
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Color));
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Tool));
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Brush));
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Pattern));
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Stamp));
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Sticker));
		joinCoroutine.StartSubtask(Managers.Inventory.LoadType(InvType.Effect));
		
		yield return joinCoroutine.WaitForAll();
		ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
		Signal.AddListener(SignalType.ColoringToolsOpened, OnColoringDrawerOpened, true);
		Signal.AddListener(SignalType.Undo, OnUndoRedo, true);
		Signal.AddListener(SignalType.Redo, OnUndoRedo, true);
		
		if (Application.isEditor)
			StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/coloring"));
		
		Debug.Log("==>* ColoringLocation: END  Time: " + Time.time + "  Delta: " + (Time.time - prevTime));
		InitComplete(true);
	}
	
	protected override void Enter()
	{
		SetBackgroundGradient();
		Surface.Initialize();
		
		bool uiDone = false;
		bool deserializeDone = false;
		// Each callback sets only its own flag, so Entered fires once, after both the HUD dialog
		// has shown and the surface has deserialized, in either order. The ColoringControls dialog
		// is not part of this wait.
		Action<bool, bool> finishedAction = (ui, deserialize) =>
		{
			if (ui) uiDone = ui;
			if (deserialize) deserializeDone = deserialize;
			if (uiDone && deserializeDone)
				Entered(true);
		};
		
		StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>(DialogName.ColoringControls, LayoutName.Standard));
		StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>(DialogName.ColoringHud, LayoutName.Standard, null, (DialogController) =>
		{
			finishedAction(true, false);
		}));
		Surface.Deserialize( (success) => { finishedAction(false, true); } );

		_coloringToolsOpened = false;
		_checkingForOpenTools = false;
		_undoRedoPressed = false;
		_pressed = false;
		_coloringTime = 0;
		StartOnboardingDelayPrompt(10, ColoringOnboardingStep.Draw);
	}
	
	protected override void Exit(bool back)
	{
		bool uiDone = false;
		bool serializeDone = false;
		bool rewardsDone = false;
		Action<bool, bool, bool> finishedAction = (ui, serialize, rewards) =>
		{
			if (ui) uiDone = ui;
			if (serialize) serializeDone = serialize;
			if (rewards) rewardsDone = rewards;
			if (uiDone && serializeDone && rewardsDone)
				Exited(true);
		};

		// The active sticker is drawn before Serialize is started below, so the saved surface is
		// taken after the sticker has been applied.
		if (SurfaceManager.Stickers.HasStickers)
		{
			Debug.Log("Draw active sticker.");
			SurfaceManager.Stickers.DeselectSticker();
			SurfaceManager.Stickers.DrawSticker();
		}

		Surface.Serialize( (success) => { finishedAction(false, true, false); } );
		
		// This reads the page before _isColoringPage and _page are cleared, so the destination
		// receives both the page and its book.
		if (IsColoringPage && _page != null)
		{
			Managers.LocationManager.SetDestinationData(DataName.SelectedPage, _page.Id);
			Managers.LocationManager.SetDestinationData(DataName.SelectedBook, Managers.ArtOrganizer.GetBookId(_page.Id));
		}
		_isColoringPage = false;
		_page = null;

		// Worked example: with a medium amount of 100 and 60 seconds colored, Lerp gives 100 *
		// 60/120 = 50. Mathf.Lerp clamps the fraction, so 120 seconds or more gives the full 100.
		// At 15 seconds or less nothing is awarded, and the reward step completes immediately.
		if (_coloringTime > _rewardTimeLimits.x)
        {
            float amount = Managers.RewardManager.GetAmountForSize(CreativityRewardSize.Medium);
            int awardAmount = (int)Mathf.Lerp(0, amount, _coloringTime / _rewardTimeLimits.y);
            Managers.RewardManager.AddCreativityDust(awardAmount, (type) => { finishedAction(false, false, true); });
        }
        else
            finishedAction(false, false, true);

		Managers.DialogManager.Remove(DialogName.ColoringControls);
		// Of the three dialog removals, only the HUD removal is awaited; Exited also needs the
		// serialize callback and the reward callback.
		Managers.DialogManager.Remove(DialogName.ColoringHud, (success) => { finishedAction(true, false, false); });
		Managers.DialogManager.Remove(DialogName.ColoringToolsDialog);
		// This is set before the Draw prompt is stopped, so stopping it does not schedule a new
		// OpenToolbox prompt while leaving.
		_coloringToolsOpened = true;
		StopOnboardingPrompt(ColoringOnboardingStep.Draw);
		StopOnboardingPrompt(ColoringOnboardingStep.OpenToolbox);

		if (_pressed)
		{
			Managers.SoundManager.PlaySound(SoundId.Coloring_Finished);
		}
	}
	
	public override void Terminate()
	{
		Surface.CleanUp();
		ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
		Signal.RemoveListener(SignalType.ColoringToolsOpened, OnColoringDrawerOpened);
		Signal.RemoveListener(SignalType.Undo, OnUndoRedo);
		Signal.RemoveListener(SignalType.Redo, OnUndoRedo);
		base.Terminate();
	}

	/// <summary>
	/// Random.Range with ints excludes the maximum, so the index falls in 0..Count-1; the list
	/// needs at least one gradient.
	/// </summary>
	void SetBackgroundGradient()
	{
		int index = UnityEngine.Random.Range(0, Gradients.Count);
		BackgroundGrad.EffectGradient = Gradients[index];
	}

	/*-------------------------------------------------------*/
	
	public void SetColoringLines(ColoringPage page)
	{
		_page = page;
		_isColoringPage = true;
		Surface.SetColoringLines(page);
	}

	/*-------------------------------------------------------*/
	#region Input Handlers

	void Update()
    {
        // Reset on each Enter, so the reward covers the time accumulated since entering.
        _coloringTime += Time.deltaTime;
    }

    /// <summary>
    /// This fires on every press. Stopping the Draw prompt here is what starts the 60-second
    /// toolbox countdown, and _checkingForOpenTools limits that to once per visit.
    /// </summary>
    public void OnDown(Vector3 position)
    {
        _pressed = true;
        StopOnboardingPrompt(ColoringOnboardingStep.Draw);
    }

    #endregion

    #region Onboarding

    /// <summary>
    /// The forced stop cancels any running coroutine for this step without chaining into the next
    /// step, so restarting a step never leaves two timers running.
    /// </summary>
    void StartOnboardingDelayPrompt(float time, ColoringOnboardingStep step)
    {
        StopOnboardingPrompt(step, true);
        switch (step)
        {
            case ColoringOnboardingStep.Draw:
                _promptToDraw = ShowOnboardingStep(step, time);
                StartCoroutine(_promptToDraw);
                break;
            case ColoringOnboardingStep.OpenToolbox:
                _promptToOpenTools = ShowOnboardingStep(step, time);
                StartCoroutine(_promptToOpenTools);
                break;
        }
    }

    /// <summary>
    /// Without forceStop, stopping Draw chains into the OpenToolbox prompt unless the tools were
    /// already opened or that prompt is already pending. Every call also stops whatever the
    /// onboarding manager is currently playing.
    /// </summary>
    void StopOnboardingPrompt(ColoringOnboardingStep step, bool forceStop = false)
    {
        switch (step)
        {
            case ColoringOnboardingStep.Draw:
                if (_promptToDraw != null)
                {
                    StopCoroutine (_promptToDraw);
                    _promptToDraw = null;
                }
                if (!forceStop && !_coloringToolsOpened && !_checkingForOpenTools)
                {
                    _checkingForOpenTools = true;
                    StartOnboardingDelayPrompt(60, ColoringOnboardingStep.OpenToolbox);
                }
                break;
            case ColoringOnboardingStep.OpenToolbox:
                if (_promptToOpenTools != null)
                {
                    StopCoroutine (_promptToOpenTools);
                    _promptToOpenTools = null;
                }
                break;
        }
        Managers.OnboardingManager.Stop();
    }
    
    /// <summary>
    /// Opening the tools ends the toolbox hint for the rest of the visit, because
    /// _coloringToolsOpened blocks any later chaining from the Draw step.
    /// </summary>
    void OnColoringDrawerOpened()
    {
        _coloringToolsOpened = true;
        _checkingForOpenTools = false;
        StopOnboardingPrompt(ColoringOnboardingStep.OpenToolbox);
    }
    
    /// <summary>
    /// The sound plays only on the first undo or redo after Enter resets the flag.
    /// </summary>
    void OnUndoRedo()
    {
        if (!_undoRedoPressed)
        {
            _undoRedoPressed = true;
            Managers.SoundManager.PlaySound(SoundId.Coloring_UndoRedo);
        }
    }

    IEnumerator ShowOnboardingStep(ColoringOnboardingStep step, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        switch (step)
        {
            case ColoringOnboardingStep.Draw:
                Managers.SoundManager.PlaySound(SoundId.Coloring_UseFinger);
                Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG, 
                    new Vector3[] { new Vector3(-250, -100, 0), new Vector3(250, 100, 0) }, 
                    0.75f, 1));
                break;
            case ColoringOnboardingStep.OpenToolbox:
                Managers.SoundManager.PlaySound(SoundId.Coloring_TapToolBox);
                // Viewport (0.5, 0.08) is horizontally centered near the bottom edge of the
                // environment camera's view.
                var midPoint = EnvCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.08f, 0));
                Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP,
                    new Vector3[] { midPoint },
                    0.75f, 1.5f));
                break;
        }
    }
    #endregion
}
