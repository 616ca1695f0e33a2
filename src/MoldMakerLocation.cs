/*
 * Runs a step-by-step mold-casting minigame. The player mixes colors into a tank, drops in a
 * modifier, shakes the tank, watches it drain to a lower floor, fills a chosen mold, taps it until
 * it breaks, and then sees the finished cast. CurrentStep decides which per-step handler gets each
 * tap, press, release, drag and late update from the input manager. NextStep stops the old step
 * and starts the next one in enum value order. Steps advance from the Done button, from completion
 * checks inside handlers, or from tween and coroutine callbacks. The choices made along the way
 * collect in MoldCastData, which is saved as a trophy before the location switches to the gallery.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SickDev.CommandSystem;
using GameTools;
using Red;

/// <summary>
/// The input manager calls back into this instance while it is registered. Drag callbacks arrive
/// through the listener interface, and tap, down and up arrive through method references.
/// </summary>
public class MoldMakerLocation : LocationController, InputInterfaces.ITapListener, InputInterfaces.IDragListener, InputInterfaces.IDownListener, InputInterfaces.IUpListener
{
    /// <summary>
    /// Editor test switches. Each one is read together with Application.isEditor, so none of them
    /// has any effect in a player build.
    /// </summary>
    [Header("Editor:")]
    public bool EditorTestOnboarding;
    /// <summary>
    /// Step to begin from when testing in the editor. StartGame clamps any later step back to MOLD,
    /// so choosing BREAK or REVEAL here still begins at MOLD.
    /// </summary>
    public MoldMakerGameStep EditorStartStep;
    public bool EditorSkipShake;
    public bool EditorSkipPipes;
    public bool EditorWipeAllSavedMolds;

    [Header("References:")]
    public Camera EnvCamera;
    public MoldMakerTank Tank;

    [Header("MIX:")]
    public GameObject MixGrp;
    public Animator MixAnimator;
    public MoldMakerHose RedHose;

    [Header("MODIFY:")]
    public float ModifierDragZ = 20.0f;

    public GameObject ModifyGrp;
    public Animator ModifyAnimator;
    public MoldMakerModifier ModifierPrefab;
    public SimpleEffect ModifierPoofFXPrefab;
    public MoldMakerBelt ModifiersBelt;

    [Header("SHAKE:")]
    public float ShakeDeltaAmount = 100;
    public float ShakeHandPromptDelayTime = 2.0f;
    public float ShakeZ = 20;
    /// <summary>
    /// Degrees of tilt per pixel of horizontal drag in one update. With 0.4, a 50-pixel rightward
    /// delta rolls the tank container to -20 degrees.
    /// </summary>
    public float ShakeDeltaRotation = 0.4f;
    /// <summary>
    /// Minimum seconds between shake sounds, so a fast drag does not retrigger the clip on every
    /// update.
    /// </summary>
    public float ShakeMaxSFXTime = 0.5f;

    [Header("DRAIN:")]
    public Camera CameraRef;
    /// <summary>
    /// Camera heights for the floors. MoveToNextFloor stops at the middle height while the pipes
    /// drain, then settles at the second-floor height.
    /// </summary>
    public float CameraFirstFloorYPos;
    public float CameraMiddleFloorYPos = -18.5f;
    public float CameraSecondFloorYPos = -30.0f;
    public float CameraAnimateTime = 3.0f;
    public EaseType CameraAnimateEase = EaseType.EaseInOutQuad;

    public GameObject FirstFloorGrp;
    public GameObject SecondFloorGrp;
    public MoldMakerPipes Pipes;

    /// <summary>
    /// Seconds the camera waits at the middle floor before descending. The wait is left out in the
    /// editor when EditorSkipPipes is set.
    /// </summary>
    public float PipesShowTime = 3.0f;

    [Header("MOLD:")]
    public GameObject MoldGrp;
    public Animator MoldAnimator;

    public MoldMakerMold MoldPrefab;
    public MoldMakerMoldCastFX MoldCastFXPrefab;
    public float MoldAnimateTime = 1.5f;
    public EaseType MoldAnimateEase = EaseType.EaseInOutQuad;

    public MoldMakerBelt MoldsBelt;
    public Collider MoldsNosselCollider;
    public SpriteRenderer MoldsNosselButtonUP;
    public SpriteRenderer MoldsNosselButtonDN;

    public MoldMakerNosselFX MoldsNosselFX;

    [Header("BREAK:")]
    public GameObject BreakGrp;
    /// <summary>
    /// Number of valid taps on TargetMold needed to break it. Each tap sets the crack amount to
    /// taps divided by this value.
    /// </summary>
    public int BreakMoldAmount = 5;
    public float BreakHandPromptDelayTime = 2.0f;

    public SimpleEffect MoldBreakFXPrefab;
    public MoldMakerMoldBreakBG BreakBG;
    public GameObject MoldRingFXPrefab;
    public float BreakMoldShakeTime = 0.5f;
    /// <summary>
    /// Shake speed. ShakeMold uses a tick length of 0.1 divided by this value, so 3 gives ticks of
    /// about 0.033 seconds.
    /// </summary>
    public float BreakMoldShakeFrequency = 3;
    public float BreakMoldShakeIntensity = 0.2f;
    public bool BreakMoldShakeX = true;
    public bool BreakMoldShakeY = true;

    [Header("REVEAL:")]
    public float MoldCastRevealBreakTime = 1.9f;
    public MoldMakerMoldCast MoldCastPrefab;
    public GameObject MoldCastRevealFXPrefab;
    public float MoldCastScale = 0.75f;
    public float MoldCastAnimateYAmount = 1.0f;
    public float MoldCastAnimateTime = 1.0f;

    [EditorReadOnly]
    public MoldMakerGameStep CurrentStep;

    [EditorReadOnly]
    public MoldMakerMold TargetMold;

    [EditorReadOnly]
    public MoldMakerCastData MoldCastData;


    private MoldMaker_Ctrl _dialog;
    /// <summary>
    /// Integer form of CurrentStep. It starts at -1 so that the first NextStep lands on enum value
    /// 0.
    /// </summary>
    private int _currentStepIndex;
    /// <summary>
    /// Number of MoldMakerGameStep values. NextStep stops advancing once the index reaches this
    /// count.
    /// </summary>
    private int _totalSteps;

    #region MIX:
    /// <summary>
    /// Set on the first hose tap. It completes the TapMix onboarding once and stops the delayed tap
    /// prompt from showing.
    /// </summary>
    private bool _tappedMixHose;
    #endregion

    #region MODIFY:
    private List<MoldMakerModifier> _modifiers = new List<MoldMakerModifier>();
    /// <summary>
    /// Handle of the running prompt-sound coroutine, kept so it can be stopped before a new one
    /// starts or when MIX ends.
    /// </summary>
    private IEnumerator _promptStep1;
    /// <summary>
    /// Which variant of the Step1 prompt sound plays next. It cycles from 0 to 3.
    /// </summary>
    private int _step1SoundIndex;
    private MoldModifierItem[] _modifierItems;
    /// <summary>
    /// Modifier currently carried by a drag. It is null when the drag is scrolling the belt
    /// instead.
    /// </summary>
    private MoldMakerModifier _targetModifier;

    private SpawnPool _modifierPoofFXSpawnPool;
    #endregion

    #region SHAKE:
    private float _tankShakeDelta;
    private float _shakePercent;
    private float _lastShakeSFXTime;
    /// <summary>
    /// Guards OnShakeComplete so that a second release above the threshold cannot start it twice.
    /// </summary>
    private bool _shakeCompleting;
    #endregion

    #region MOLD:
    private MoldItem[] _moldItems;
    private List<MoldMakerMold> _molds = new List<MoldMakerMold>();
    private MoldMakerMoldCastFX _moldCastFX;
    /// <summary>
    /// Set when filling begins so that another press on the nozzle cannot start a second fill.
    /// </summary>
    private bool _isFillingMold;
    private bool _tappedToFillMold;

    /// <summary>
    /// Count of valid break taps in the current BREAK step.
    /// </summary>
    private int _moldBreakAmount;
    /// <summary>
    /// Current shake tween. ShakeMold kills it before building a new one, so shakes never stack.
    /// </summary>
    private Red.RedTween.Set _animateMold;

    private SpawnPool _moldBreakFXSpawnPool;
    private bool _tappedToBreak;
    #endregion

    #region REVEAL:
    private MoldMakerMoldCast _moldCast;
    private GameObject _moldCastRevealFX;
    private Red.RedTween.Set _animateMoldCast;
    private bool _exitingToGallery;
    #endregion

    /// <summary>
    /// Long-lived tween sets (the floor move, the mold centering, the floating) are added here so
    /// that Unload can kill them all.
    /// </summary>
    private List<RedTween.Set> _animations = new List<RedTween.Set>();

    /// <summary>
    /// Set when the drag-and-drop prompt is shown. A later drop on the tank then completes that
    /// onboarding step and clears this field.
    /// </summary>
    private Transform _onboardingDragTarget;

    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    public override void Terminate()
    {
        // Removes the four input registrations made in InitializeAsync before releasing spawned
        // objects and tweens.
        ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(OnTap);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnUp);

        Unload();

        base.Terminate();
    }

    protected override IEnumerator InitializeAsync()
    {
        // Waits one frame before registering input and loading data.
        yield return null;

        ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(OnTap);
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);
        ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);

        // Editor option that deletes every saved cast and writes the save file before the game
        // loads.
        if (Application.isEditor && EditorWipeAllSavedMolds)
        {
            Managers.SaveManager.SaveFile.RemoveRecord(MoldMakerCastData.MOLD_CASTS_SAVE_ID);
            yield return Managers.SaveManager.SavePlayerData(false);
        }

        Load();

        if (Application.isEditor)
        {
            // Only in the editor. The lab audio bundle loads in its own coroutine, and
            // initialization does not wait for it.
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));
        }

        InitComplete(true);
    }

    protected override void Enter()
    {
        // The game itself starts only once the dialog has loaded, through OnDialogLoaded. The
        // location reports itself entered right away.
        StartCoroutine(Managers.DialogManager.ShowAsync<MoldMaker_Ctrl>("MoldMakerDialog"
            , "Standard", null, null, OnDialogLoaded));

        Entered(true);
    }

    protected override void Exit(bool back)
    {
        StopGame();

        Managers.DialogManager.Remove("MoldMakerDialog");

        Exited(true);
    }

    public override string Parent
    {
        get
        {
            return "LabMap";
        }
    }

    public void OnTap(Vector3 position)
    {
        // Sends a tap to the handler for the current step. SHAKE and DRAIN have no tap handler, so
        // taps during those steps are ignored.
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MIX:

                OnTapMixStep(position);

                break;

            case MoldMakerGameStep.MODIFY:

                OnTapModifyStep(position);

                break;

            case MoldMakerGameStep.MOLD:

                OnTapMoldStep(position);

                break;

            case MoldMakerGameStep.BREAK:

                OnTapBreakStep(position);

                break;

            case MoldMakerGameStep.REVEAL:

                OnTapRevealStep(position);

                break;


        }
    }

    public void OnDown(Vector3 position)
    {
        // Press and release matter only in MOLD, where they show the nozzle button as pressed or
        // up.
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MOLD:

                OnDownMoldStep(position);

                break;
        }
    }

    public void OnUp(Vector3 position)
    {
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MOLD:

                OnUpMoldStep(position);

                break;
        }
    }

    public void OnDragStart(Vector3 position)
    {
        // Drags go to MODIFY (carry a modifier or scroll the belt), SHAKE (move the tank) and MOLD
        // (scroll the belt). Other steps ignore drags.
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MODIFY:

                OnDragStartModifyStep(position);
                break;

            case MoldMakerGameStep.SHAKE:

                OnDragStartShakeStep(position);
                break;

            case MoldMakerGameStep.MOLD:

                OnDragStartMoldStep(position);

                break;
        }
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MODIFY:

                OnDragUpdateModifyStep(position, delta);
                break;

            case MoldMakerGameStep.SHAKE:

                OnDragUpdateShakeStep(position, delta);
                break;

            case MoldMakerGameStep.MOLD:

                OnDragUpdateMoldStep(position, delta);

                break;
        }
    }

    public void OnDragEnd(Vector3 position)
    {
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MODIFY:

                OnDragEndModifyStep(position);
                break;

            case MoldMakerGameStep.SHAKE:

                OnDragEndShakeStep(position);
                break;

            case MoldMakerGameStep.MOLD:

                OnDragEndMoldStep(position);

                break;
        }
    }

    /// <summary>
    /// Casts a ray of up to 150 units from EnvCamera through the screen point. It returns component
    /// T from the exact object hit, or the default value when nothing is hit. Debug lines stay
    /// visible for one second in the scene view.
    /// </summary>
    private T CheckRay<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 150))
        {
            T component = hit.transform.gameObject.GetComponent<T>();

            Debug.DrawRay(ray.origin, hit.point, Color.green, 1);

            return component;
        }

        Debug.DrawLine(ray.origin, ray.direction * 150, Color.red, 1);

        return default(T);
    }

    /// <summary>
    /// Same lookup against 2D colliders using Physics2D. The component is read from the collider
    /// that was hit.
    /// </summary>
    private T CheckRay2D<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 150);

        if (hit.collider != null)
        {
            T component = hit.collider.GetComponent<T>();

            Debug.DrawRay(ray.origin, hit.point, Color.green, 1);

            return component;
        }

        Debug.DrawLine(ray.origin, ray.direction * 150, Color.red, 1);

        return default(T);
    }

    /// <summary>
    /// Losing focus ends any drag in progress, so a carried modifier or the tank is not left held
    /// while the app is away.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            Drop();
        }
    }

    /// <summary>
    /// Pausing the app ends a drag in the same way.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Drop();
        }
    }

    /// <summary>
    /// Takes the first touch if there is one, otherwise the mouse position, and passes it to
    /// OnDragEnd. The step handlers then drop or release whatever they hold.
    /// </summary>
    private void Drop()
    {
        Vector3 pos = Vector3.zero;

        if (Input.touchCount > 0)
        {
            pos = Input.touches[0].position;
        }
        else
        {
            pos = Input.mousePosition;
        }

        OnDragEnd(pos);
    }

    #region Main Flow:
    private void Load()
    {
        // The step index is cast straight to the enum, so the order of steps follows the enum
        // values.
        _totalSteps = System.Enum.GetValues(typeof(MoldMakerGameStep)).Length;

        // Fresh cast data each time the location loads.
        MoldCastData = new MoldMakerCastData();
    }

    /// <summary>
    /// Destroys the modifier and mold instances and unloads their inventory types. It then kills
    /// every tracked tween and any shake in progress.
    /// </summary>
    private void Unload()
    {
        UnloadModifers();
        UnloadMolds();

        if (_animations != null && _animations.Count > 0)
        {
            for (int i = 0; i < _animations.Count; i++)
            {
                if (_animations[i] != null)
                {
                    _animations[i].Kill();
                }
            }

            _animations.Clear();
        }

        StopAnimatingMold();
    }

    private void OnDialogLoaded(MoldMaker_Ctrl dialog)
    {
        // Keeps the first dialog it receives, but starts the game every time this callback fires.
        if (_dialog == null)
        {
            _dialog = dialog;
        }

        StartGame();
    }

    private void StartGame()
    {
        // The tank is set up before any step starts, since every step reads it.
        Tank.Setup(this);

        _currentStepIndex = -1;

        // Editor shortcut that sets the index one below EditorStartStep so that NextStep lands on
        // that step. A start value of 2 or more pre-fills four blues and records the color. A
        // value above DRAIN puts the camera on the second floor without animating or advancing. A
        // value above MOLD is clamped so NextStep still starts MOLD, because the later steps use
        // the TargetMold that MOLD sets.
        if (Application.isEditor && EditorStartStep != MoldMakerGameStep.MIX)
        {
            _currentStepIndex = (int)EditorStartStep - 1;

            if (_currentStepIndex >= 1)
            {
                //Add Colors:
                Tank.AddColor(MoldMakerColorKind.BLUE);
                Tank.AddColor(MoldMakerColorKind.BLUE);
                Tank.AddColor(MoldMakerColorKind.BLUE);
                Tank.AddColor(MoldMakerColorKind.BLUE);

                MoldCastData.CastColor = Tank.CurrentColor;
            }

            if (_currentStepIndex >= (int)MoldMakerGameStep.DRAIN)
            {
                MoveToNextFloor(false, false);
            }

            if (_currentStepIndex >= (int)MoldMakerGameStep.MOLD)
            {
                _currentStepIndex = (int)MoldMakerGameStep.MOLD - 1;
            }
        }

        NextStep();
    }

    private void StopGame()
    {

    }

    /// <summary>
    /// Increments the index. While the index is within the step count, it stops the current step
    /// (which also stops any onboarding prompt), switches CurrentStep and starts the new step. Past
    /// the last step nothing happens.
    /// </summary>
    private void NextStep()
    {
        _currentStepIndex++;

        if (_currentStepIndex < _totalSteps)
        {
            StopCurrentStep();

            CurrentStep = (MoldMakerGameStep)_currentStepIndex;

            Debug.Log("Current Step : " + CurrentStep);

            StartCurrentStep();
        }
        else
        {
            //Finished
        }
    }

    private void StartCurrentStep()
    {
        // Each Start method sets up the dialog buttons, scene groups and colliders for its own
        // step.
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MIX:

                StartMixStep();

                break;

            case MoldMakerGameStep.MODIFY:

                StartModifyStep();

                break;

            case MoldMakerGameStep.SHAKE:

                StartShakeStep();

                break;

            case MoldMakerGameStep.DRAIN:

                StartDrainStep();

                break;

            case MoldMakerGameStep.MOLD:

                StartMoldStep();

                break;

            case MoldMakerGameStep.BREAK:

                StartBreakStep();

                break;

            case MoldMakerGameStep.REVEAL:

                StartRevealStep();

                break;
        }
    }

    void LateUpdate()
    {
        // The belts need a late update during the steps that show them.
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MOLD:

                LateUpdateMoldStep();

                break;

            case MoldMakerGameStep.MODIFY:

                LateUpdateModifyStep();

                break;
        }
    }

    private void StopCurrentStep()
    {
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MIX:

                StopMixStep();

                break;

            case MoldMakerGameStep.MODIFY:

                StopModifyStep();

                break;

            case MoldMakerGameStep.SHAKE:

                StopShakeStep();

                break;

            case MoldMakerGameStep.DRAIN:

                StopDrainStep();

                break;

            case MoldMakerGameStep.MOLD:

                StopMoldStep();

                break;

            case MoldMakerGameStep.BREAK:

                StopBreakStep();

                break;

            case MoldMakerGameStep.REVEAL:

                StopRevealStep();

                break;
        }

        // Any onboarding prompt on screen is stopped whenever the step changes.
        Managers.OnboardingManager.Stop();
    }

    /// <summary>
    /// Restart resets the tank in MIX and the modifier in MODIFY. Every other step ignores it.
    /// </summary>
    public void Restart()
    {
        switch (CurrentStep)
        {
            case MoldMakerGameStep.MIX:

                RestartMixStep();

                break;

            case MoldMakerGameStep.MODIFY:

                RestartModifyStep();

                break;
        }
    }

    /// <summary>
    /// Advances to the next step, whatever the current step is.
    /// </summary>
    public void Done()
    {
        NextStep();
    }
    #endregion

    #region Helper Methods:
    /// <summary>
    /// Shows the navigation dialog asynchronously or hides it. It stays hidden while draining,
    /// filling and revealing.
    /// </summary>
    private void ToggleNav(bool show)
    {
        if (show)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog"
                , "Standard", null, null, null));
        }
        else
        {
            Managers.DialogManager.Hide("NavigationDialog");
        }
    }

    /// <summary>
    /// Plays a sound after a delay. It is used to line sounds up with the belt entry animations.
    /// </summary>
    private IEnumerator DelaySFX(SoundId sfx, float delay)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }
    #endregion

    #region MIX:
    private void StartMixStep()
    {
        _dialog.RestartButton.gameObject.SetActive(true);
        _dialog.ToggleDoneButton(true);

        MixGrp.SetActive(true);

        // Resets the tank. For this step the tank body collider is off and the spray collider is
        // on; StopMixStep swaps them back.
        Tank.Reset();

        Tank.ColliderRef.enabled = false;
        Tank.SprayCollider.enabled = true;

        Managers.SoundManager.PlaySound(SoundId.MoldMaker_Intro);

        _step1SoundIndex = 0;

        StartPlayMixStepPromptSound();

        // The tap prompt fires just after the 10-second prompt coroutine plays its first sound.
        // When it fires, it stops that Step1 sound and plays the nozzle prompt instead. It does
        // nothing if a hose was already tapped.
        if ((Application.isEditor && EditorTestOnboarding) ||
            Managers.OnboardingManager.CheckStep(MoldMakerOnboardingStep.TapMix.ToString()))
        {
            StartCoroutine(ShowOnboardingStep(MoldMakerOnboardingStep.TapMix, 10.001f));
        }
    }

    private void RestartMixStep()
    {
        Tank.Reset();
    }

    /// <summary>
    /// Called when the MIX hide animation finishes. The group is deactivated only if the game has
    /// already left MIX.
    /// </summary>
    public void OnMixAnimationDone()
    {
        if (CurrentStep != MoldMakerGameStep.MIX)
        {
            MixGrp.SetActive(false);
        }
    }

    private void StopMixStep()
    {
        MixAnimator.SetTrigger("Hide");

        // The tank color at the moment MIX ends becomes the cast color.
        MoldCastData.CastColor = Tank.CurrentColor;

        Tank.ColliderRef.enabled = true;
        Tank.SprayCollider.enabled = false;

        Managers.SoundManager.PlaySound(SoundId.MoldMaker_MixExit);

        StopPlayMixStepPromptSound();
    }

    private void OnTapMixStep(Vector3 position)
    {
        // A tap on a hose adds its color to the tank and plays the mix sound. Taps anywhere else
        // do nothing.
        MoldMakerHose hose = CheckRay<MoldMakerHose>(position);

        if (hose)
        {
            hose.OnTap();

            Tank.AddColor(hose.ColorKind);

            Managers.SoundManager.PlaySound(SoundId.MoldMaker_MixColor);

            if (!_tappedMixHose)
            {
                _tappedMixHose = true;
                Managers.OnboardingManager.CompleteStep(MoldMakerOnboardingStep.TapMix.ToString());
            }
        }
    }

    private void StartPlayMixStepPromptSound()
    {
        // Stopping first keeps only one prompt loop running.
        StopPlayMixStepPromptSound();

        _promptStep1 = PlayMixStepPromptSound();
        StartCoroutine(_promptStep1);
    }

    private void StopPlayMixStepPromptSound()
    {
        if (_promptStep1 != null)
        {
            StopCoroutine(_promptStep1);
            _promptStep1 = null;
        }
    }

    /// <summary>
    /// Every 10 seconds, while still in MIX, plays the next Step1 variant and restarts itself. The
    /// index wraps after 3, so variants play 0, 1, 2, 3, 0.
    /// </summary>
    private IEnumerator PlayMixStepPromptSound()
    {
        yield return new WaitForSeconds(10.0f);

        if (CurrentStep == MoldMakerGameStep.MIX)
        {
            Managers.SoundManager.PlaySound(SoundId.MoldMaker_Step1, _step1SoundIndex);

            _step1SoundIndex++;
            _step1SoundIndex = _step1SoundIndex >= 4 ? 0 : _step1SoundIndex;

            StartPlayMixStepPromptSound();
        }
    }
    #endregion

    #region MODIFY:
    private void StartModifyStep()
    {
        _dialog.RestartButton.gameObject.SetActive(true);
        _dialog.ToggleDoneButton(true);
        // The Done button is shown but cannot be clicked until LoadModifers has finished building
        // the belt.
        _dialog.DoneButton.interactable = false;

        ModifyGrp.SetActive(true);

        Tank.ColliderRef.enabled = false;

        // Pool that owns the drop poof effects. UnloadModifers destroys everything spawned from
        // it.
        _modifierPoofFXSpawnPool = new SpawnPool();

        StartCoroutine(LoadModifers());
    }

    private void RestartModifyStep()
    {
        // Undoes a modifier drop. The poof plays only if a modifier had been dropped; the modifier
        // is then cleared from the tank and from the cast data.
        if (!MoldCastData.ModifierId.Equals(string.Empty))
        {
            SpawnModifierPoofFX();
        }

        Tank.ClearModifier(false);
        Tank.SpawnTankRippleFX(Tank.CurrentColor);

        MoldCastData.ModifierId = string.Empty;
    }

    private void StopModifyStep()
    {
        ModifyAnimator.SetTrigger("Hide");

        // Re-enables Done, since StartModifyStep made it non-interactable.
        _dialog.DoneButton.interactable = true;

        Managers.SoundManager.PlaySound(SoundId.MoldMaker_Modifiers_Exit);
    }

    public void OnModifyAnimationDone()
    {
        if (CurrentStep != MoldMakerGameStep.MODIFY)
        {
            ModifyGrp.SetActive(false);
        }
    }

    private IEnumerator LoadModifers()
    {
        // Does nothing when modifiers already exist. Otherwise it clears leftovers, loads the
        // modifier inventory and instantiates each unlocked item's prefab. Each one is added to
        // the belt and tinted with the tank color. The belt then animates in, with its sound and
        // the optional drag prompt timed to the belt's entry delay and duration.
        if (_modifiers == null || _modifiers.Count == 0)
        {
            UnloadModifers();

            yield return StartCoroutine(Managers.Inventory.LoadType(InvType.MoldModifier));

            _modifierItems = Managers.Inventory.GetUnlockedItemList<MoldModifierItem>(InvType.MoldModifier);

            _modifiers = new List<MoldMakerModifier>();

            for (int i = 0; i < _modifierItems.Length; i++)
            {
                GameObject spawn = Instantiate(_modifierItems[i].ItemPrefab.gameObject);

                if (spawn)
                {
                    MoldMakerModifier modifer = spawn.GetComponent<MoldMakerModifier>();

                    if (modifer)
                    {
                        ModifiersBelt.AddItem(modifer.gameObject);

                        // The id and the item are stored so that a drop can write the id into
                        // MoldCastData and the reveal can find the item's FX prefab.
                        modifer.Id = _modifierItems[i].Id;
                        modifer.ModifierItem = _modifierItems[i];
                        modifer.SetColor(Tank.CurrentColor);
                        modifer.Setup();

                        _modifiers.Add(modifer);

                        // Waits until the end of the frame after each added modifier, spreading
                        // the instantiation over several frames.
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            ModifiersBelt.AnimateIn();

            StartCoroutine(DelaySFX(SoundId.MoldMaker_Modifiers_Enter, ModifiersBelt.BeltAnimateInDelayTime));

            if ((Application.isEditor && EditorTestOnboarding) ||
                Managers.OnboardingManager.CheckStep(MoldMakerOnboardingStep.DragDropModifier.ToString()))
            {
                StartCoroutine(ShowOnboardingStep(MoldMakerOnboardingStep.DragDropModifier, ModifiersBelt.BeltAnimateInDelayTime + ModifiersBelt.BeltAnimateInTime));
            }

            _dialog.DoneButton.interactable = true;
        }
    }

    /// <summary>
    /// Takes each modifier off the belt before destroying it. It then unloads the inventory type
    /// and destroys any pooled poofs.
    /// </summary>
    private void UnloadModifers()
    {
        if (_modifiers != null)
        {
            for (int i = 0; i < _modifiers.Count; i++)
            {
                if (_modifiers[i])
                {
                    ModifiersBelt.RemoveItem(_modifiers[i].gameObject);
                    Destroy(_modifiers[i].gameObject);
                }
            }

            _modifiers.Clear();

            _modifierItems = null;

            Managers.Inventory.UnloadType(InvType.MoldModifier);
        }

        if (_modifierPoofFXSpawnPool != null)
        {
            _modifierPoofFXSpawnPool.DestroyAll();
        }
    }

    private void OnTapModifyStep(Vector3 position)
    {
        ModifiersBelt.OnTap(position);
    }

    private void OnDragStartModifyStep(Vector3 position)
    {
        // A drag that starts on a modifier picks it up and stops any onboarding prompt; any other
        // drag scrolls the belt. The tank collider is on only while a modifier is carried, which
        // lets the drop raycast hit the tank.
        MoldMakerModifier modifier = CheckRay<MoldMakerModifier>(position);

        if (modifier)
        {
            _targetModifier = modifier;
            _targetModifier.OnDrag();

            Tank.ColliderRef.enabled = true;

            Managers.SoundManager.PlaySound(SoundId.General_ObjectPickUp);

            if (Managers.OnboardingManager.IsPlaying)
            {
                Managers.OnboardingManager.Stop();
            }
        }
        else
        {
            ModifiersBelt.OnDragStart(position);

            Tank.ColliderRef.enabled = false;
        }
    }

    private void OnDragUpdateModifyStep(Vector3 position, Vector3 delta)
    {
        if (_targetModifier)
        {
            // Places the carried modifier under the pointer at ModifierDragZ in front of the
            // camera and tilts it against horizontal motion. A delta.x of 20 gives -10 degrees.
            position.z = ModifierDragZ;

            _targetModifier.transform.position = EnvCamera.ScreenToWorldPoint(position);

            _targetModifier.transform.rotation = Quaternion.Euler(0, 0, delta.x * -0.5f);

            Tank.ColliderRef.enabled = true;
        }
        else
        {
            ModifiersBelt.OnDragUpdate(position, delta);

            Tank.ColliderRef.enabled = false;
        }
    }

    private void OnDragEndModifyStep(Vector3 position)
    {
        // Dropped on the tank, the modifier is applied, a poof plays and its id is recorded.
        // Dropped anywhere else, the modifier's own drop handling runs. The carried target and the
        // tank collider are reset in every case.
        if (_targetModifier)
        {
            MoldMakerTank tank = CheckRay<MoldMakerTank>(position);

            if (tank)
            {
                tank.OnDropModifier(_targetModifier);

                SpawnModifierPoofFX();

                MoldCastData.ModifierId = _targetModifier.Id;

                // Counts as completing the onboarding step only if the drag prompt had been shown.
                if (_onboardingDragTarget != null)
                {
                    Managers.OnboardingManager.CompleteStep(MoldMakerOnboardingStep.DragDropModifier.ToString());
                    _onboardingDragTarget = null;
                }
            }
            else
            {
                _targetModifier.OnDropped();
            }
        }
        else
        {
            ModifiersBelt.OnDragEnd(position);
        }

        _targetModifier = null;

        Tank.ColliderRef.enabled = false;
    }

    private void LateUpdateModifyStep()
    {
        ModifiersBelt.OnLateUpdate();
    }

    private void SpawnModifierPoofFX()
    {
        GameObject spawn = _modifierPoofFXSpawnPool.Spawn(ModifierPoofFXPrefab.gameObject);

        if (spawn)
        {
            SimpleEffect fx = spawn.GetComponent<SimpleEffect>();

            if (fx)
            {
                fx.Setup(_modifierPoofFXSpawnPool);

                Managers.SoundManager.PlaySound(SoundId.MoldMaker_Modifiers_DropBurst);
            }
        }
    }
    #endregion

    #region Shake:
    private void StartShakeStep()
    {
        // The lid closes first, even when the editor skip jumps straight to the next step.
        Tank.CloseLid();

        if (Application.isEditor && EditorSkipShake)
        {
            NextStep();
            return;
        }

        // Shake progress starts from zero each time this step begins.
        _shakePercent = _tankShakeDelta = 0;
        _shakeCompleting = false;

        _dialog.RestartButton.gameObject.SetActive(false);
        _dialog.ToggleDoneButton(false);

        // The shake prompt is shown after one second without the onboarding check that the other
        // prompts use.
        StartCoroutine(ShowOnboardingStep(MoldMakerOnboardingStep.Shake, 1));
    }

    private void StopShakeStep()
    {
    }

    /// <summary>
    /// Called once the lid has closed. One second later it hides the progress bar and sets it to
    /// zero.
    /// </summary>
    public void OnShakeCloseLidDone()
    {
        if (CurrentStep == MoldMakerGameStep.SHAKE)
        {
            StartCoroutine(OnCloseLid());
        }
    }

    private IEnumerator OnCloseLid()
    {
        yield return new WaitForSeconds(1.0f);
        _dialog.ToggleBar(false);
        _dialog.SetShakeProgress(0);
    }

    private void OnDragStartShakeStep(Vector3 position)
    {
        // A shake drag must start on the tank. Starting one shows the progress bar and stops any
        // prompt.
        MoldMakerTank tank = CheckRay<MoldMakerTank>(position);

        if (tank)
        {
            tank.IsDragging = true;

            Managers.SoundManager.PlaySound(SoundId.General_ObjectPickUp);

            _dialog.ToggleBar(true);

            if (Managers.OnboardingManager.IsPlaying)
            {
                Managers.OnboardingManager.Stop();
            }
        }
    }

    private void OnDragUpdateShakeStep(Vector3 position, Vector3 delta)
    {
        // Moves the tank container under the pointer at ShakeZ and tilts it. A delta longer than
        // 10 pixels counts as shaking, with the sound played at most once per ShakeMaxSFXTime. Any
        // nonzero delta adds 1% of its length; with ShakeDeltaAmount 100, fifty updates of 200
        // pixels bring the bar to 1. A zero delta stops the shake effect.
        if (Tank.IsDragging)
        {
            position.z = ShakeZ;

            Tank.Container.transform.position = EnvCamera.ScreenToWorldPoint(position);

            Tank.Container.transform.rotation = Quaternion.Euler(0, 0, delta.x * -ShakeDeltaRotation);

            if (!Mathf.Approximately(delta.magnitude, 0))
            {
                if (delta.magnitude > 10.0f)
                {
                    Tank.OnStartShake();

                    if (Time.time - _lastShakeSFXTime > ShakeMaxSFXTime)
                    {
                        Managers.SoundManager.PlaySound(SoundId.MoldMaker_Shake);
                        _lastShakeSFXTime = Time.time;
                    }
                }

                _tankShakeDelta = _tankShakeDelta + delta.magnitude * 0.01f;
                _shakePercent = Mathf.Clamp(_tankShakeDelta / ShakeDeltaAmount, 0.0f, 1.0f);

                _dialog.ToggleBar(true);
                _dialog.SetShakeProgress(_shakePercent, false);
            }
            else
            {
                Tank.OnStopShake();
            }
        }
    }

    private void OnDragEndShakeStep(Vector3 position)
    {
        // Completion is checked only on release: a dialog progress of at least 0.99 starts
        // OnShakeComplete once. Any release in this step marks the shake onboarding as done.
        if (Tank.IsDragging)
        {
            Tank.IsDragging = false;
            Tank.ResetContainerPosition(true);
        }

        Tank.OnStopShake();

        _targetModifier = null;

        Managers.OnboardingManager.CompleteStep(MoldMakerOnboardingStep.Shake.ToString());

        if (_dialog.CurrentProgress >= 0.99f && !_shakeCompleting)
        {
            _shakeCompleting = true;
            StartCoroutine(OnShakeComplete());
        }
    }

    private IEnumerator OnShakeComplete()
    {
        _dialog.ToggleBar(false);

        Tank.ColliderRef.enabled = false;
        Tank.IsDragging = false;
        Tank.ResetContainerPosition(true);

        // Waits for the tank container to return before advancing, so DRAIN begins with the tank
        // back in place.
        yield return new WaitForSeconds(Tank.AnimateContainerTime);

        NextStep();
    }
    #endregion

    #region Drain:
    private void StartDrainStep()
    {
        _dialog.RestartButton.gameObject.SetActive(false);
        _dialog.ToggleDoneButton(false);

        ToggleNav(false);

        // Draining continues through OnTankDrainDone, which moves to the next floor.
        Tank.Drain();

        Managers.SoundManager.PlaySound(SoundId.MoldMaker_Drain_Pipes);
    }

    private void StopDrainStep()
    {
    }

    public void OnTankDrainDone()
    {
        MoveToNextFloor();
    }

    /// <summary>
    /// With animate set, one tween track moves the camera to the middle floor, drains the pipes
    /// when that move ends, waits PipesShowTime, then moves to the second floor and calls
    /// OnAnimateCameraDone. Without animation the camera jumps there and the callback runs at once.
    /// With nextStep set, the next step starts immediately, so MOLD begins while the camera
    /// travels; the nozzle collider stays off until the camera arrives.
    /// </summary>
    private void MoveToNextFloor(bool animate = true, bool nextStep = true)
    {
        SecondFloorGrp.SetActive(true);

        Pipes.gameObject.SetActive(true);
        Pipes.SetColor(Tank.CurrentColor);

        MoldsNosselCollider.enabled = false;

        Vector3 pos = CameraRef.transform.position;

        if (animate)
        {
            RedTween.Set tweenSet = RedTween.CreateSet("AnimateFloors");

            pos.y = CameraMiddleFloorYPos;
            tweenSet.Track(0).AddLocalMoveTo(CameraRef.gameObject, pos, CameraAnimateTime, CameraAnimateEase
                , OnDrainPipes);

            bool skip = false;
            if (Application.isEditor && EditorSkipPipes)
            {
                skip = true;
            }

            if (!skip)
            {
                tweenSet.Track(0).AddWait(PipesShowTime);
            }

            pos.y = CameraSecondFloorYPos;
            tweenSet.Track(0).AddLocalMoveTo(CameraRef.gameObject, pos, CameraAnimateTime, CameraAnimateEase
                , OnAnimateCameraDone);

            tweenSet.Play();

            _animations.Add(tweenSet);
        }
        else
        {
            pos.y = CameraSecondFloorYPos;
            CameraRef.transform.localPosition = pos;
            OnAnimateCameraDone();
        }

        if (nextStep)
        {
            NextStep();
        }
    }

    private void OnDrainPipes()
    {
        Pipes.Drain();
    }

    private void OnAnimateCameraDone()
    {
        // On arrival at the second floor the nozzle is enabled and the pipes and first floor are
        // hidden. Navigation comes back and the mold belt enters. Its sounds follow the belt's
        // entry delay, and the fill prompt follows 10 seconds later.
        MoldsNosselCollider.enabled = true;

        Pipes.gameObject.SetActive(false);

        FirstFloorGrp.SetActive(false);

        _dialog.RestartButton.gameObject.SetActive(false);
        _dialog.ToggleDoneButton(false);

        ToggleNav(true);

        MoldsBelt.AnimateIn();

        StartCoroutine(DelaySFX(SoundId.MoldMaker_Molds_Enter, MoldsBelt.BeltAnimateInDelayTime));
        StartCoroutine(DelaySFX(SoundId.MoldMaker_Step4_PickMold, MoldsBelt.BeltAnimateInDelayTime + 0.5f));

        if ((Application.isEditor && EditorTestOnboarding) ||
            Managers.OnboardingManager.CheckStep(MoldMakerOnboardingStep.TapFillMold.ToString()))
        {
            StartCoroutine(ShowOnboardingStep(MoldMakerOnboardingStep.TapFillMold, 10.0f));
        }
    }
    #endregion

    #region Mold:
    private void StartMoldStep()
    {
        _dialog.RestartButton.gameObject.SetActive(false);
        _dialog.ToggleDoneButton(false);

        MoldGrp.SetActive(true);

        StartCoroutine(LoadMolds());
    }

    /// <summary>
    /// Hides the mold group, despawns the fill effect and stops any shake.
    /// </summary>
    private void StopMoldStep()
    {
        MoldGrp.SetActive(false);

        if (_moldCastFX)
        {
            _moldCastFX.Despawn();
        }

        StopAnimatingMold();
    }

    private IEnumerator LoadMolds()
    {
        // Follows the same pattern as LoadModifers, except that items are sorted by Id first and
        // no frames are skipped. Each mold gets its list index, so belt order, _molds order and
        // MoldsBelt.CurrentIndex line up.
        if (_molds == null || _molds.Count == 0)
        {
            UnloadMolds();

            yield return StartCoroutine(Managers.Inventory.LoadType(InvType.Mold));

            _moldItems = Managers.Inventory.GetUnlockedItemList<MoldItem>(InvType.Mold);

            Array.Sort(_moldItems, SortMoldItems);

            _molds = new List<MoldMakerMold>();

            for (int i = 0; i < _moldItems.Length; i++)
            {
                MoldMakerMold mold = Instantiate(MoldPrefab);

                if (mold)
                {
                    MoldsBelt.AddItem(mold.gameObject);

                    mold.Icon.sprite = _moldItems[i].Icon;

                    mold.Id = _moldItems[i].Id;
                    mold.Setup(i);

                    _molds.Add(mold);
                }
            }

            ToggleMoldsButton(false);
            ToggleMoldColliders(true);
        }
    }

    /// <summary>
    /// Ascending order by Id.
    /// </summary>
    private int SortMoldItems(MoldItem first, MoldItem second)
    {
        return (first.Id.CompareTo(second.Id));
    }

    private void UnloadMolds()
    {
        if (_molds != null)
        {
            for (int i = 0; i < _molds.Count; i++)
            {
                if (_molds[i])
                {
                    MoldsBelt.RemoveItem(_molds[i].gameObject);
                    Destroy(_molds[i].gameObject);
                }
            }

            _molds.Clear();

            _moldItems = null;

            Managers.Inventory.UnloadType(InvType.Mold);
        }
    }

    private void OnDownMoldStep(Vector3 position)
    {
        // Pressing on the nozzle shows the pressed button. Unless a fill is already running, it
        // also fills the mold at the belt's current index. The first such press completes the fill
        // onboarding.
        Collider collider = CheckRay<Collider>(position);

        if (collider == MoldsNosselCollider)
        {
            ToggleMoldsButton(true);

            if (!_isFillingMold)
            {
                StartCoroutine(FillMold(MoldsBelt.CurrentIndex));

                if (!_tappedToFillMold)
                {
                    _tappedToFillMold = true;
                    Managers.OnboardingManager.CompleteStep(MoldMakerOnboardingStep.TapFillMold.ToString());
                }
            }
        }
    }

    private void OnUpMoldStep(Vector3 position)
    {
        // Any release shows the nozzle button as up again.
        ToggleMoldsButton(false);
    }

    private void OnTapMoldStep(Vector3 position)
    {
        MoldsBelt.OnTap(position);
    }

    private void OnDragStartMoldStep(Vector3 position)
    {
        MoldsBelt.OnDragStart(position);
    }

    private void OnDragUpdateMoldStep(Vector3 position, Vector3 delta)
    {
        MoldsBelt.OnDragUpdate(position, delta);
    }

    private void OnDragEndMoldStep(Vector3 position)
    {
        MoldsBelt.OnDragEnd(position);
    }

    private void LateUpdateMoldStep()
    {
        MoldsBelt.OnLateUpdate();
    }

    private void ToggleMoldColliders(bool enable)
    {
        for (int i = 0; i < _molds.Count; i++)
        {
            if (_molds[i])
            {
                _molds[i].ColliderRef.enabled = enable;
            }
        }
    }

    private void ToggleMoldsButton(bool isDown)
    {
        MoldsNosselButtonUP.gameObject.SetActive(!isDown);
        MoldsNosselButtonDN.gameObject.SetActive(isDown);
    }

    /// <summary>
    /// Locks the scene: navigation, mold colliders and belt input are all turned off. It records
    /// the mold as TargetMold and in the cast data, then waits for the belt to stop. The nozzle
    /// effect starts at once, the fill effect appears on the mold after 1 second, the button is
    /// released after 3 more, and after 2 more the mold moves to the center.
    /// </summary>
    private IEnumerator FillMold(int index)
    {
        _isFillingMold = true;

        ToggleNav(false);

        ToggleMoldColliders(false);

        MoldsBelt.Disable();

        MoldMakerMold mold = _molds[index];

        if (mold)
        {
            // Marks the mold as used in the unlocks manager and hides its badge.
            Managers.UnlocksManager.UseUnlockable(InvType.Mold, mold.Id);
            mold.Badge.Hide(true);

            TargetMold = mold;

            MoldCastData.MoldId = mold.Id;

            while (MoldsBelt.IsAnimating)
            {
                yield return null;
            }

            Managers.SoundManager.PlaySound(SoundId.MoldMaker_Molds_Fill);

            MoldsNosselFX.SetColor(Tank.CurrentColor);
            MoldsNosselFX.gameObject.SetActive(true);

            yield return new WaitForSeconds(1.0f);

            _moldCastFX = Instantiate(MoldCastFXPrefab);

            if (_moldCastFX != null)
            {
                _moldCastFX.transform.SetParent(TargetMold.transform, false);
                _moldCastFX.transform.localPosition = Vector3.zero;

                _moldCastFX.SetColor(Tank.CurrentColor);
                _moldCastFX.Setup();
            }

            yield return new WaitForSeconds(3.0f);

            ToggleMoldsButton(false);

            yield return new WaitForSeconds(2.0f);

            AnimateMoldForBreak();
        }
    }

    /// <summary>
    /// Moves the fill effect onto the belt, keeping its world pose, and takes the mold off the
    /// belt. One track tweens the mold to the viewport center while a second rotates it to -10
    /// degrees, both over MoldAnimateTime. The break background comes in at the same time.
    /// </summary>
    private void AnimateMoldForBreak()
    {
        if (TargetMold != null)
        {
            MoldAnimator.SetTrigger("Hide");

            Managers.SoundManager.PlaySound(SoundId.MoldMaker_Molds_Exit);

            //Detch from belt:
            if (_moldCastFX != null)
            {
                _moldCastFX.transform.SetParent(MoldsBelt.transform, true);
            }

            TargetMold.transform.parent = null;
            TargetMold.ToggleShadow(false);

            //Animate to center:
            const float x = 0.5f;
            const float y = 0.5f;
            Vector3 viewPos = new Vector3(x, y, TargetMold.transform.position.z);
            Vector3 worldPos = EnvCamera.ViewportToWorldPoint(viewPos);

            RedTween.Set tweenSet = RedTween.CreateSet("CenterMold");

            tweenSet.Track(0).AddMoveTo(TargetMold.gameObject, worldPos, MoldAnimateTime, MoldAnimateEase
                , OnAnimateMoldDone);

            tweenSet.Track(1).AddRotateTo(TargetMold.gameObject, new Vector3(0, 0, -10), MoldAnimateTime, MoldAnimateEase);

            tweenSet.Play();

            _animations.Add(tweenSet);

            AnimateInBreakBG();
        }
    }

    private void OnAnimateMoldDone()
    {
        // The mold collider is switched back on for break taps. The mold then floats, gains a ring
        // effect as a child, and the next step begins.
        TargetMold.ColliderRef.enabled = true;

        MoldGrp.SetActive(false);

        FloatAnimateMold(TargetMold.gameObject);

        GameObject ringFX = Instantiate(MoldRingFXPrefab);
        ringFX.transform.SetParent(TargetMold.transform, false);

        NextStep();
    }
    #endregion

    #region BREAK:
    private void StartBreakStep()
    {
        BreakGrp.SetActive(true);

        _dialog.RestartButton.gameObject.SetActive(false);
        _dialog.ToggleDoneButton(false);

        // Resets the tap count and replaces the break effect pool. The tap prompt follows after
        // half a second if no tap has happened yet.
        _moldBreakAmount = 0;

        DestroyBreakFX();

        _moldBreakFXSpawnPool = new SpawnPool();

        StartCoroutine(ShowOnboardingStep(MoldMakerOnboardingStep.TapBreak, 0.5f));
    }

    private void StopBreakStep()
    {
        StopAnimatingMold();
        DestroyBreakFX();
    }

    private void AnimateInBreakBG()
    {
        BreakGrp.SetActive(true);

        // The background is tinted with the cast color, and the mold is sorted 5 above it so it
        // draws on top.
        BreakBG.SetColor(MoldCastData.CastColor);
        BreakBG.gameObject.SetActive(true);

        TargetMold.SetSpriteOrder(BreakBG.BGSpriteOrder + 5);
    }

    private void OnTapBreakStep(Vector3 position)
    {
        // Only taps on TargetMold count, and only up to BreakMoldAmount of them. Tap n plays break
        // sound variant n-1 and sets the crack amount to n divided by BreakMoldAmount; with 5 that
        // gives 0.2, 0.4, and so on up to 1.0. The last tap also plays variant 3 and advances. The
        // first tap replaces the tap-to-break voice with keep-tapping.
        if (_moldBreakAmount < BreakMoldAmount)
        {
            MoldMakerMold mold = CheckRay<MoldMakerMold>(position);

            if (mold && mold == TargetMold)
            {
                if (_moldBreakAmount == 0)
                {
                    Managers.SoundManager.StopSounds(SoundId.MoldMaker_Step5_TapToBreak);
                    Managers.SoundManager.PlaySound(SoundId.MoldMaker_Step5_KeepTapping);
                }

                Managers.SoundManager.PlaySound(SoundId.MoldMaker_Molds_Break, _moldBreakAmount);

                _moldBreakAmount++;

                ShakeMold(TargetMold, BreakMoldShakeTime);

                if (!_tappedToBreak)
                {
                    _tappedToBreak = true;
                    Managers.OnboardingManager.CompleteStep(MoldMakerOnboardingStep.TapBreak.ToString());
                }

                SpawnMoldBreakFX(mold.transform.position);

                float p = (float)_moldBreakAmount / (float)BreakMoldAmount;

                TargetMold.SetCrackAmount(p);

                if (_moldBreakAmount >= BreakMoldAmount)
                {
                    Managers.SoundManager.PlaySound(SoundId.MoldMaker_Molds_Break, 3);

                    NextStep();
                }
            }
        }
    }

    /// <summary>
    /// Builds a shake of ceil(time / tickTime) linear moves around the current local position that
    /// ends back at that position. For example, a time of 0.5 with frequency 3 gives a tickTime of
    /// about 0.033 and 15 ticks: 12 random offsets, then three settling moves. One, two and three
    /// ticks use fixed short patterns instead.
    /// </summary>
    private void ShakeMold(MoldMakerMold mold, float time)
    {
        StopAnimatingMold();

        _animateMold = RedTween.CreateSet("ShakeMold");

        float tickTime = 0.1f / BreakMoldShakeFrequency;
        int ticks = Mathf.CeilToInt(time / tickTime);

        Vector3 start = mold.transform.localPosition;

        // Two random per-axis offsets, one positive and one negative, scaled by intensity. An axis
        // that is switched off stays at 0.
        Vector3 pos = new Vector3(BreakMoldShakeX ? UnityEngine.Random.Range(0.5f, 1.0f) : 0, BreakMoldShakeY ? UnityEngine.Random.Range(0.5f, 1.0f) : 0, 0) * BreakMoldShakeIntensity;
        Vector3 neg = new Vector3(BreakMoldShakeX ? UnityEngine.Random.Range(-0.5f, -1.0f) : 0, BreakMoldShakeY ? UnityEngine.Random.Range(-0.5f, -1.0f) : 0, 0) * BreakMoldShakeIntensity;

        if (ticks == 1)
        {
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + pos * 0.5f, tickTime * 0.5f, EaseType.Linear);
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start, tickTime * 0.5f, EaseType.Linear);
        }
        else if (ticks == 2)
        {
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + pos * 0.5f, tickTime, EaseType.Linear);
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start, tickTime, EaseType.Linear);
        }
        else if (ticks == 3)
        {
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + pos, tickTime, EaseType.Linear);
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + neg * 0.5f, tickTime, EaseType.Linear);
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start, tickTime, EaseType.Linear);
        }
        else
        {
            int extendedTicks = ticks - 3;

            for (int i = 0; i < extendedTicks; i++)
            {
                Vector3 p = Vector3.zero;

                int dir = UnityEngine.Random.value > 0.5f ? 1 : -1;

                if (i % 2 == 0)
                {
                    p = new Vector3(BreakMoldShakeX ? UnityEngine.Random.Range(0.5f * dir, 1.0f) : 0, BreakMoldShakeY ? UnityEngine.Random.Range(0.5f * dir, 1.0f) : 0, 0) * BreakMoldShakeIntensity;
                }
                else
                {
                    p = new Vector3(BreakMoldShakeX ? UnityEngine.Random.Range(-0.5f * dir, -1.0f) : 0, BreakMoldShakeY ? UnityEngine.Random.Range(-0.5f * dir, -1.0f) : 0, 0) * BreakMoldShakeIntensity;
                }

                _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + p, tickTime, EaseType.Linear);
            }

            // The settling moves use half of pos and half of neg, ordered by the parity of
            // extendedTicks, and then return to start.
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + ((extendedTicks % 2 == 0 ? pos : neg) * 0.5f), tickTime, EaseType.Linear);
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start + ((extendedTicks % 2 == 0 ? neg : pos) * 0.5f), tickTime, EaseType.Linear);
            _animateMold.Track(0).AddLocalMoveTo(mold.gameObject, start, tickTime, EaseType.Linear);
        }

        _animateMold.Play();
    }

    private void StopAnimatingMold()
    {
        // Kills and forgets the shake tween. It does nothing when no shake is running.
        if (_animateMold != null)
        {
            _animateMold.Kill();
            _animateMold = null;
        }
    }

    /// <summary>
    /// Spawns a pooled break effect at the given position and hands the effect its pool.
    /// </summary>
    private void SpawnMoldBreakFX(Vector3 position)
    {
        GameObject spawn = _moldBreakFXSpawnPool.Spawn(MoldBreakFXPrefab.gameObject);

        if (spawn)
        {
            SimpleEffect fx = spawn.GetComponent<SimpleEffect>();

            if (fx)
            {
                fx.transform.position = position;
                fx.Setup(_moldBreakFXSpawnPool);
            }
        }
    }

    private void DestroyBreakFX()
    {
        if (_moldBreakFXSpawnPool != null)
        {
            _moldBreakFXSpawnPool.DestroyAll();
        }
    }
    #endregion

    #region REVEAL:
    private void StartRevealStep()
    {
        // Hides navigation and both dialog buttons, then runs the reveal sequence.
        ToggleNav(false);

        _dialog.RestartButton.gameObject.SetActive(false);
        _dialog.ToggleDoneButton(false);

        StartCoroutine(BreakOpenTargetMold());
    }

    private void StopRevealStep()
    {
        // Destroys the cast and the reveal light and stops any shake.
        if (_moldCast != null)
        {
            Destroy(_moldCast.gameObject);
        }

        if (_moldCastRevealFX != null)
        {
            Destroy(_moldCastRevealFX);
        }

        StopAnimatingMold();
    }

    private void OnTapRevealStep(Vector3 position)
    {
        // GetComponentInParent also finds a cast whose collider sits on a child. Only the current
        // cast leads to the gallery.
        Collider collider = CheckRay<Collider>(position);

        if (collider != null)
        {
            MoldMakerMoldCast cast = collider.GetComponentInParent<MoldMakerMoldCast>();

            if (cast != null && cast == _moldCast)
            {
                ExitToGallery();
            }
        }
    }

    /// <summary>
    /// The reveal light is parented to the mold with a zeroed local pose, so it follows the shake.
    /// </summary>
    private void SpawnMoldBreakLightFX(Transform mold)
    {
        _moldCastRevealFX = Instantiate(MoldCastRevealFXPrefab);

        if (_moldCastRevealFX)
        {
            _moldCastRevealFX.transform.SetParent(mold, false);
            _moldCastRevealFX.transform.localPosition = Vector3.zero;
            _moldCastRevealFX.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// The cast is built hidden while TargetMold still exists, because it copies the mold's pose.
    /// The mold then shakes for MoldCastRevealBreakTime with the light and sound. After that, three
    /// break bursts spawn, the mold is destroyed, and the cast appears floating. Its collider is
    /// tripled and kept off for 2 seconds, the cast is saved, and 5 seconds later the game exits to
    /// the gallery unless a tap already did.
    /// </summary>
    private IEnumerator BreakOpenTargetMold()
    {
        TargetMold.ColliderRef.enabled = false;

        CreateMoldCast();

        _moldCast.gameObject.SetActive(false);

        ShakeMold(TargetMold, MoldCastRevealBreakTime);

        SpawnMoldBreakLightFX(TargetMold.transform);

        Managers.SoundManager.PlaySound(SoundId.MoldMaker_Molds_Break_Reveal);

        yield return new WaitForSeconds(MoldCastRevealBreakTime);

        StopAnimatingMold();

        SpawnMoldBreakFX(TargetMold.transform.position);
        SpawnMoldBreakFX(TargetMold.transform.position);
        SpawnMoldBreakFX(TargetMold.transform.position);

        // The light is detached in place before the mold is destroyed, since as the mold's child
        // it would be destroyed along with it.
        _moldCastRevealFX.transform.SetParent(null, true);

        if (TargetMold != null)
        {
            TargetMold.gameObject.SetActive(false);
            Destroy(TargetMold.gameObject);
            TargetMold = null;
        }

        _moldCast.gameObject.SetActive(true);

        FloatAnimateMold(_moldCast.gameObject);

        Vector3 size = _moldCast.ColliderRef.size;
        _moldCast.ColliderRef.size = size * 3;
        _moldCast.ColliderRef.enabled = false;

        //Save here:
        SaveMoldCast();

        yield return new WaitForSeconds(2.0f);
        _moldCast.ColliderRef.enabled = true;

        yield return new WaitForSeconds(5.0f);

        if (_exitingToGallery == false)
        {
            ExitToGallery();
        }
    }

    /// <summary>
    /// Replaces any previous float tween. The loop moves down half of MoldCastAnimateYAmount over a
    /// quarter of the time, up the full amount over half, and down half over the last quarter,
    /// ending where it began. With 1 and 1 that is -0.5 in 0.25 seconds, +1 in 0.5 seconds and -0.5
    /// in 0.25 seconds.
    /// </summary>
    private void FloatAnimateMold(GameObject mold)
    {
        if (_animateMoldCast != null)
        {
            _animateMoldCast.Kill();
            _animateMoldCast = null;
        }

        Vector3 pos = mold.transform.localPosition;

        _animateMoldCast = RedTween.CreateSet("AnimateMoldCast");

        pos.y -= MoldCastAnimateYAmount * 0.5f;
        _animateMoldCast.Track(0).AddLocalMoveTo(mold, pos, MoldCastAnimateTime * 0.25f, EaseType.EaseOutQuad);

        pos.y += MoldCastAnimateYAmount;
        _animateMoldCast.Track(0).AddLocalMoveTo(mold, pos, MoldCastAnimateTime * 0.5f, EaseType.EaseInOutQuad);

        pos.y -= MoldCastAnimateYAmount * 0.5f;
        _animateMoldCast.Track(0).AddLocalMoveTo(mold, pos, MoldCastAnimateTime * 0.25f, EaseType.EaseInQuad);

        // Loop(-1) repeats the track without end; Unload kills it through _animations.
        _animateMoldCast.Track(0).Loop(-1);

        _animateMoldCast.Play();

        _animations.Add(_animateMoldCast);
    }

    private void CreateMoldCast()
    {
        // Does nothing if a cast already exists. It looks up the chosen MoldItem by id and
        // attaches the chosen modifier's FX, shaped by the mold's blurred shape. It applies the
        // mold's sprites and the cast color, sorts the cast above the break background, scales it,
        // and copies TargetMold's position and rotation.
        if (MoldCastData != null && _moldCast == null)
        {
            _moldCast = Instantiate(MoldCastPrefab);

            if (_moldCast)
            {
                MoldItem mold = null;

                if (_moldItems != null && _moldItems.Length > 0)
                {
                    for (int i = 0; i < _moldItems.Length; i++)
                    {
                        if (_moldItems[i].Id.Equals(MoldCastData.MoldId))
                        {
                            mold = _moldItems[i];
                            break;
                        }
                    }
                }

                // The modifier FX is added only when the mold was found and a modifier item with
                // the recorded id exists.
                if (mold != null && _modifierItems != null && _modifierItems.Length > 0)
                {
                    for (int i = 0; i < _modifierItems.Length; i++)
                    {
                        if (_modifierItems[i].Id.Equals(MoldCastData.ModifierId))
                        {
                            GameObject spawn = Instantiate(_modifierItems[i].FXPrefab);

                            if (spawn)
                            {
                                MoldMakerModifierFX fx = spawn.GetComponent<MoldMakerModifierFX>();

                                if (fx)
                                {
                                    fx.transform.SetParent(_moldCast.FXPos, false);

                                    fx.SetShape(mold.ShapeBlur);
                                    fx.Setup();

                                    _moldCast.FX = fx;
                                }
                            }

                            break;
                        }
                    }
                }

                _moldCast.Shape.sprite = mold.Shape;
                _moldCast.Mask.sprite = mold.Shape;
                _moldCast.Shading.sprite = mold.Shading;

                _moldCast.SetColor(MoldCastData.CastColor);
                _moldCast.SetSpriteOrder(BreakBG.BGSpriteOrder + 5);

                _moldCast.transform.localScale = Vector3.one * MoldCastScale;
                _moldCast.transform.position = TargetMold.transform.position;
                _moldCast.transform.rotation = TargetMold.transform.rotation;

                _moldCast.Align(MoldMakerMoldCastAlign.Center);
            }
        }
    }

    /// <summary>
    /// The new trophy index is the current count plus one, and that also becomes the new count:
    /// with 3 stored, the cast gets Index 4 and TrophyCount becomes 4. The date is stored as UTC
    /// ticks, and only the trophies record is written.
    /// </summary>
    private void SaveMoldCast()
    {
        if (MoldCastData != null)
        {
            int index = SaveUtil.Trophies.TrophyCount;

            MoldCastData.Index = index + 1;

            MoldCastData.Date = DateTime.Now.ToUniversalTime().Ticks;

            SaveUtil.Trophies.AddTrophy(MoldCastData);

            index = index + 1;
            SaveUtil.Trophies.TrophyCount = index;

            StartCoroutine(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Trophies, false));
        }
    }

    private void ExitToGallery()
    {
        // Signals that the round finished and passes the cast index to the gallery as
        // CreatedCastIndex. The flag stops the timed exit in BreakOpenTargetMold from running a
        // second time.
        Signal.Send<bool>(SignalType.MiniGameRoundFinished, true);

        _exitingToGallery = true;
        Managers.LocationManager.SetDestinationData("CreatedCastIndex", MoldCastData.Index);
        Managers.LocationManager.GoTo("MoldGallery");
    }
    #endregion

    #region Onboarding:
    /// <summary>
    /// These names are turned into strings with ToString and used as step keys for the onboarding
    /// manager.
    /// </summary>
    private enum MoldMakerOnboardingStep
    {
        TapMix,
        DragDropModifier,
        Shake,
        TapFillMold,
        TapBreak,
    }

    /// <summary>
    /// After the delay, each case checks that the game is still in the matching step. The tap
    /// prompts also check that the action has not already been done, so late prompts are dropped.
    /// Each prompt plays a voice line and a gesture at world positions seen through EnvCamera.
    /// </summary>
    private IEnumerator ShowOnboardingStep(MoldMakerOnboardingStep step, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        switch (step)
        {
            case MoldMakerOnboardingStep.TapMix:

                if (CurrentStep == MoldMakerGameStep.MIX && !_tappedMixHose)
                {
                    Managers.SoundManager.StopSounds(SoundId.MoldMaker_Step1);
                    Managers.SoundManager.PlaySound(SoundId.MoldMaker_TapNozzles);

                    Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP,
                        new Vector3[] { RedHose.ChamberFill.transform.position }, 0.5f, 0.25f));
                }

                break;

            case MoldMakerOnboardingStep.DragDropModifier:

                if (CurrentStep == MoldMakerGameStep.MODIFY)
                {
                    // Targets the modifier at the belt's current index. The drag path runs from
                    // the belt's x and z at the icon's height to the tank's modifier point.
                    MoldMakerModifier item = _modifiers[ModifiersBelt.CurrentIndex];

                    if (item)
                    {
                        Managers.SoundManager.PlaySound(SoundId.MoldMaker_Step2_AddEffect);

                        _onboardingDragTarget = item.transform;

                        Vector3 start = ModifiersBelt.transform.position;
                        start.y = item.IconBase.transform.position.y;

                        Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG,
                            new Vector3[] { start, Tank.ModifiersPos.position }, 0.75f, 0.5f));
                    }
                }

                break;

            case MoldMakerOnboardingStep.Shake:

                if (CurrentStep == MoldMakerGameStep.SHAKE)
                {
                    Managers.SoundManager.PlaySound(SoundId.MoldMaker_Step3_Shake);

                    Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.SHAKE,
                        new Vector3[] { Tank.transform.position }, 0.75f, 0.5f));
                }

                break;

            case MoldMakerOnboardingStep.TapFillMold:

                if (CurrentStep == MoldMakerGameStep.MOLD && !_tappedToFillMold)
                {
                    Managers.SoundManager.PlaySound(SoundId.MoldMaker_Step4_TapToFill);

                    Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP,
                        new Vector3[] { MoldsNosselButtonUP.transform.position }, 1.0f, 0.5f));
                }

                break;

            case MoldMakerOnboardingStep.TapBreak:

                if (CurrentStep == MoldMakerGameStep.BREAK && !_tappedToBreak)
                {
                    Managers.SoundManager.PlaySound(SoundId.MoldMaker_Step5_TapToBreak);

                    Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP,
                        new Vector3[] { TargetMold.transform.position }, 0.5f, 0.25f));
                }

                break;
        }
    }
    #endregion
}
