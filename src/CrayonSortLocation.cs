/*
 * Runs a crayon sorting minigame in which the player drags crayons off one or two conveyor belts
 * into boxes of the same color. Pointer input arrives through the down, update and up listeners
 * that InitializeAsync registers. A matching drop fills a box, CheckBoxes starts FinishBox for
 * each full box, and each finished box completes one objective. After the last objective a Spine
 * truck cutscene plays and a creativity reward is granted. When the truck's return animation
 * completes, EndCutscene advances the round and restarts play. The intro uses the same return
 * animation, but it does not advance the round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CrayonSortLocation : LocationController, InputInterfaces.IDownListener, InputInterfaces.IUpdateListener, InputInterfaces.IUpListener
{
    /// <summary>
    /// Each step's ToString() is the key passed to OnboardingManager for CheckStep and
    /// CompleteStep.
    /// </summary>
    private enum CrayonSortOnboardingStep { DragDrop }

    [Header("Editor:")]
    public bool EditorTestOnboarding = false;
    public bool EditorSkipIntro;
    public bool EditorQuickCutscene;
    /// <summary>
    /// Indexed by the round counter; once the counter passes the last entry, that last entry is
    /// reused for every later round.
    /// </summary>
    public CrayonSortRound[] RoundSettings;

    [Header("Reward Settings:")]
    public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;

    [Header("Game Settings:")]
    public int ObjectiveCount = 5;
    [Range(0f, 1f)]
    public float RoundSpeedIncMultiplier = 0.1f;
    [Range(-1f, 0f)]
    public float RoundSpawnRateIncMultiplier = -0.1f;
    /// <summary>
    /// World x offset per extra active box, applied to BoxesPos in SetupRound so the visible boxes
    /// stay centred.
    /// </summary>
    public float BoxSpacing = -4.63f;
    
    [Header("Game References:")]
    public Camera EnvCamera;
    public CanvasGroup GameCanvas;
    public GameObject GameGrp;
    public CrayonSortCrayon CrayonPrefab;
    public CrayonSortBelt Belt1;
    public CrayonSortBelt Belt2;
    public CrayonSortBox[] Boxes;
    public Transform BoxesPos;

    [Header("Cutscene Settings:")] 
    public float CutsceneTruckTireSquealFXDelay = 1f;
    public float CutsceneTruckTireSquealFXShowTime = 1f;
    public float CutsceneSpineStartDelay = 2f;
    public string CutsceneSpineStartAnim = "stalled";
    public string CutsceneSpineLeaveAnim = "driveOff";
    public string CutsceneSpineReturnAnim = "backup";

    [Header("Cutscene References:")]
    public CanvasGroup CutsceneCanvas;
    public Animator CutsceneAnimator;
    public Spine.Unity.SkeletonGraphic CutsceneSpineAnim;
    public GameObject TruckTireSquealFX;

    [EditorReadOnly]
    public bool IsPlaying = false;
    [EditorReadOnly]
    public bool IsCutscene = false;
    [EditorReadOnly]
    public bool IsIntro = false;
    
    private CrayonSort_Ctrl _dialog;
    /// <summary>
    /// Boxes finished this round; its value before the increment is also the objective index
    /// reported to the dialog.
    /// </summary>
    private int _completedObjCount = 0;
    /// <summary>
    /// Rounds finished; only EndCutscene after a non-intro cutscene increments it.
    /// </summary>
    private int _rounds = 0;

    private Color[] _crayonSortColors;

    /// <summary>
    /// The crayon currently held; OnDown refuses a new grab while it is set, so only one crayon is
    /// held at a time.
    /// </summary>
    private CrayonSortCrayon _targetCrayon;
    private SpawnPool _crayonsSpawnPool;

    // onboarding items
    private bool _allowDrag = true;
    private CrayonSortCrayon _onboardingDragTarget;

    // Rewards
    private bool _givenReward;

    #region Map
    public int CurrentRound
    {
        get
        {
            return _rounds;
        }
    }
    #endregion

    #region Controller
    protected override void Initialize()
    {
        // Setup runs as a coroutine so it can wait a frame before touching the input manager.
        StartCoroutine (InitializeAsync ());
    }

    public override void Terminate ()
    {
        // Removes the same three listeners InitializeAsync added, so no callbacks reach a
        // terminated location.
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveUpdateListener(OnUpdate);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnUp);
        Unload ();

        base.Terminate ();
    }

    protected override IEnumerator InitializeAsync ()
    {
        yield return null;
        
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddUpdateListener(OnUpdate);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);

        // Load needs the data hub colors, and it must run before any belt asks for a crayon.
        Load ();

        if (Application.isEditor)
        {
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));
        }

        // Reports that initialization succeeded.
        InitComplete (true);
    }

    protected override void Enter ()
    {
        // The dialog loads asynchronously; OnDialogLoaded stores it and then starts the intro.
        StartCoroutine(Managers.DialogManager.ShowAsync<CrayonSort_Ctrl>("CrayonSortDialog", "Standard", null, null, OnDialogLoaded));
        
        Entered (true);
    }

    protected override void Exit (bool back)
    {
        // Stopping first halts the belts and blocks input before the dialog is removed.
        StopGame();

        Managers.DialogManager.Remove("CrayonSortDialog", null);

        Exited (true);
    }
    #endregion

    #region Setup
    public override string Parent
    {
        get 
        {
            return "LabMap";
        }
    }
    #endregion

    #region Unity Callbacks
    #region Input
    public void OnDown(Vector3 position)
    {
        // No grab during a cutscene or while onboarding holds drag back, nor while another crayon
        // is already held.
        if (!IsPlaying || IsCutscene || _targetCrayon != null || !_allowDrag)
        {
            return;
        }

        var crayon = CheckRay<CrayonSortCrayon>(position);
        if (crayon && crayon.State == CrayonSortCrayon.CrayonSortCrayonState.OnBelt)
        {
            // Once taken off the belt, the crayon is tracked in _targetCrayon; OnUpdate and OnUp
            // act on it only while its state is Dragging.
            crayon.OnRemoveFromBelt();
            _targetCrayon = crayon;
            Managers.SoundManager.PlaySound(SoundId.General_ObjectPickUp);
                            
            // Any successful grab dismisses a playing onboarding prompt.
            if (Managers.OnboardingManager.IsPlaying)
            {
                Managers.OnboardingManager.Stop();
            }
        }
    }

    public void OnUpdate(Vector3 position)
    {
        if (!IsPlaying || IsCutscene)
        {
            return;
        }

        if (_targetCrayon && _targetCrayon.State == CrayonSortCrayon.CrayonSortCrayonState.Dragging)
        {
            // bypass z
            position.z = 7f;
            _targetCrayon.transform.position = EnvCamera.ScreenToWorldPoint (position);
            _targetCrayon.transform.rotation = Quaternion.identity;
        }
    }

    public void OnUp(Vector3 position)
    {
        if (!IsPlaying || IsCutscene)
        {
            return;
        }

        // Set when the crayon was not accepted by a box and must go back through OnDropped.
        bool wentBack = false;
        if (_targetCrayon && _targetCrayon.State == CrayonSortCrayon.CrayonSortCrayonState.Dragging)
        {
            var box = CheckRay<CrayonSortBox>(position);
            if (box)
            {
                // A box accepts only while it is not full and only a crayon of its own color; any
                // other box plays its incorrect feedback.
                if (!box.IsFull && _targetCrayon.CurrentColor == box.CurrentColor)
                {
                    // OnAddCrayon can still refuse the crayon; in that case the crayon is dropped
                    // back like a miss.
                    if (box.OnAddCrayon(_targetCrayon))
                    {
                        CheckBoxes();

                        // In the editor, this debug option starts the end cutscene after any
                        // accepted drop.
                        if (IsPlaying && Application.isEditor && EditorQuickCutscene)
                        {
                            PlayCutscene();
                        }
                    }
                    else
                    {
                        wentBack = true;
                    }
                }
                else
                {
                    box.OnIncorrect();
                    wentBack = true;
                }
            }
            else
            {
                wentBack = true;
            }
        }

        // Any release after the onboarding target was chosen completes the step and resumes the
        // belts, even if the drop missed.
        if (_onboardingDragTarget != null)
        {
            Managers.OnboardingManager.CompleteStep(CrayonSortOnboardingStep.DragDrop.ToString(), true);
            UnpauseGame();
            _onboardingDragTarget = null;
        }

        if (wentBack)
        {
            _targetCrayon.OnDropped();
        }

        // Cleared on every release, so the next OnDown can pick a new crayon.
        _targetCrayon = null;
    }

    /// <summary>
    /// Casts up to 150 units from the camera through the screen point and returns the T component
    /// of the first collider hit, or default when nothing is hit or the hit object lacks a T.
    /// </summary>
    private T CheckRay<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 150f))
        {
            T script = hit.transform.gameObject.GetComponent<T>();

            // These debug rays appear only in the scene view and have no effect on the result.
            Debug.DrawRay(ray.origin, hit.point, Color.green, 1);
            return script;
        }
        else
        {
            Debug.DrawLine (ray.origin, ray.direction * 150f, Color.red, 1);
            return default(T);
        }
    }
        
    /// <summary>
    /// Losing focus in the middle of a drag would leave the crayon held, so it is released the same
    /// way as a pointer-up.
    /// </summary>
    private void OnApplicationFocus(bool focus) 
    { 
        if (!focus)
        {
            Drop ();
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause) 
        {
            Drop ();
        }
    }

    /// <summary>
    /// Builds a release at the current first touch, or the mouse if there is none, and passes it to
    /// OnUp, so a held crayon is judged against whatever lies under that point.
    /// </summary>
    private void Drop()
    {
        Vector3 touchPos = Vector3.zero;
        if (Input.touchCount > 0)
        {
            touchPos = Input.touches [0].position;
        } 
        else
        {
            touchPos = Input.mousePosition;
        }
        OnUp (touchPos);
    }
    #endregion

    void Load()
    {
        // Colors are built only once. Each CrayonSortColors entry is parsed as an integer index
        // into Colors, whose hex string gets a "#" prefix. A non-integer entry makes int.Parse
        // throw.
        if (_crayonSortColors == null || _crayonSortColors.Length <= 0)
        {
            ColorsData colorsData = Managers.DataHub.GetData<ColorsData>();
            _crayonSortColors = new Color[colorsData.CrayonSortColors.Count];

            Color color;
            int mainColorIndex;
            for (var i = 0; i < colorsData.CrayonSortColors.Count; i++)
            {
                mainColorIndex = int.Parse(colorsData.CrayonSortColors[i]);

                ColorUtility.TryParseHtmlString(string.Format("#{0}", colorsData.Colors[mainColorIndex].Color), out color);
                _crayonSortColors[i] = color;
            }
        }

        // On a reload, crayons from the old pool are destroyed before it is replaced.
        if (_crayonsSpawnPool != null)
        {
            DestroyAllCrayons();
        }

        _crayonsSpawnPool = new SpawnPool();
    }

    void Unload()
    {
    }

    private void OnDialogLoaded(CrayonSort_Ctrl dialog)
    {
        // Only the first dialog is kept; a later callback still replays the intro, but _dialog is
        // left unchanged.
        if (_dialog == null)
        {
            _dialog = dialog;   
        }

        PlayIntro();
    }
    #endregion

    #region Game Methods
    void StartGame()
    {
        IsPlaying = true;
        // Objective progress starts over each round, on both the counter and the dialog.
        _completedObjCount = 0;
        _dialog.ResetObjectives();

        // The round shows or hides boxes 1 and 2, so the boxes are set up after it.
        SetupRound();
        SetupBoxes();

        // The drag onboarding is offered only in the first round, and only if the step is still
        // pending or the editor test flag is set.
        if (_rounds == 0)
        {
            if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(CrayonSortOnboardingStep.DragDrop.ToString()))
            {
                _allowDrag = false;
                StartCoroutine(ShowOnboardingStep(CrayonSortOnboardingStep.DragDrop, 5f));
            }
        }
    }

    void StopGame()
    {
        Belt1.StopBelt();
        Belt2.StopBelt();

        IsPlaying = false;
    }

    void PauseGame()
    {
        Belt1.PauseBelt();
        Belt2.PauseBelt();
    }

    void UnpauseGame()
    {
        Belt1.UnpauseBelt();
        Belt2.UnpauseBelt();
    }

    void SetupRound()
    {
        // Clamps the round to the last settings entry; with 3 entries and _rounds 5, index 2 is
        // used.
        int round = (_rounds >= RoundSettings.Length) ? RoundSettings.Length - 1 : _rounds;
        var settings = RoundSettings[round];

        Belt1.Setup(this);
        Belt1.StartBelt();

        // The _rounds == round check stops the speed-up once rounds are clamped, so repeating the
        // last entry does not keep accelerating the belts.
        if (settings.IncreaseSpeed && _rounds == round)
        {
            Belt1.SpeedMultiplier += RoundSpeedIncMultiplier;
            Belt1.SpawnRateMultiplier += RoundSpawnRateIncMultiplier;

            Belt2.SpeedMultiplier += RoundSpeedIncMultiplier;
            Belt2.SpawnRateMultiplier += RoundSpawnRateIncMultiplier;
        }

        if (settings.SecondBelt)
        {
            Belt2.gameObject.SetActive (true);
            Belt2.Setup(this);
            Belt2.StartBelt();
        }
        else
        {
            Belt2.gameObject.SetActive (false);
        }

        // Flips direction relative to the current state, so two such rounds in a row restore the
        // original direction.
        if (settings.SwitchDirections)
        {
            Belt1.Reversed = !Belt1.Reversed;
            Belt2.Reversed = !Belt2.Reversed;
        }

        Belt1.CrayonColorFromBoxChance = settings.CrayonColorFromBoxChance;
        Belt2.CrayonColorFromBoxChance = settings.CrayonColorFromBoxChance;

        // Starts at index 1 because box 0 is always left as it is; only indices 1 and 2 are
        // switched by the settings.
        for (var i = 1; i < Boxes.Length; i++)
        {
            if (Boxes[i])
            {
                if (i == 1)
                {
                    Boxes [i].gameObject.SetActive (settings.SecondBox);
                }
                if (i == 2)
                {
                    Boxes [i].gameObject.SetActive (settings.ThirdBox);
                }
            }
        }

        int boxCount = 1;
        if (settings.SecondBox)
        {
            boxCount++;
        }
        if (settings.ThirdBox)
        {
            boxCount++;
        }
        var pos = BoxesPos.transform.position;
        // Example: two boxes give x = -4.63 * 1 = -4.63; a single box gives x = 0.
        pos.x = BoxSpacing * (boxCount - 1);
        BoxesPos.transform.position = pos;
    }

    void CompleteObjective(int index)
    {
        _dialog.CompleteObjective(index);

        // With ObjectiveCount 5, finishing the fifth box (index 4) starts the cutscene.
        if (index >= ObjectiveCount - 1)
        {
            PlayCutscene();
        }
    }

    public Color GetRandomColor(out int colorIndex)
    {
        // Picks uniformly from the loaded colors and reports the chosen index through colorIndex.
        colorIndex = Random.Range(0, _crayonSortColors.Length);
        return _crayonSortColors[colorIndex];
    }

    public Color GetUnusedBoxColor(out int colorIndex)
    {
        Color color = GetRandomColor(out colorIndex);
        // Rerolls while any active box already holds that color index; the check applies only
        // while the game is playing.
        while (IsPlaying && IsColorUsedByBox(colorIndex))
        {
            color = GetRandomColor(out colorIndex);
        }

        return color;
    }

    bool IsColorUsedByBox(int colorIndex)
    {
        var boxes = GetActiveBoxes ();
        foreach (var b in boxes)
        {
            if (b.CurrentColorIndex == colorIndex)
            {
                return true;
            }
        }

        return false;
    }

    public CrayonSortCrayon SpawnCrayon()
    {
        // Crayons come from the pool so that despawned ones can be reused; null is returned if
        // spawning or the component lookup fails.
        GameObject spawnObj = _crayonsSpawnPool.Spawn(CrayonPrefab.gameObject);
        if (spawnObj)
        {
            CrayonSortCrayon crayon = spawnObj.GetComponent<CrayonSortCrayon>();
            if (crayon)
            {
                crayon.Setup (this);

                int colorIndex = 0;
                // The index is not used here; the crayon only gets the color value.
                var color = GetRandomColor(out colorIndex);
                crayon.SetColor (color);

                return crayon;
            }
        }

        return null;
    }

    public void DespawnCrayon(CrayonSortCrayon crayon)
    {
        _crayonsSpawnPool.Despawn(crayon.gameObject);
    }

    void DestroyAllCrayons()
    {
        _crayonsSpawnPool.DestroyAll();
    }

    #region Boxes
    void SetupBoxes()
    {
        float aTime = 0f;
        Color color;
        int colorIndex = 0;
        var boxes = GetActiveBoxes ();
        // Each box gets a color unused by the other active boxes, and its show animation is
        // staggered 0.2 s after the previous box, so the third box starts at 0.4 s.
        foreach (var b in boxes)
        {
            color = GetUnusedBoxColor(out colorIndex);
            b.CurrentColorIndex = colorIndex;
            b.SetColor (color);
            b.Setup(this);
            b.Animate(true, aTime);
            aTime += 0.2f;
        }
    }

    void CheckBoxes()
    {
        CrayonSortBox[] boxes = GetActiveBoxes();
        for (int i = 0; i < boxes.Length; i++)
        {
            // IsCompleting skips boxes whose FinishBox is already running, so one full box is
            // never finished twice.
            if (boxes [i] && boxes[i].IsFull && !boxes[i].IsCompleting)
            {
                StartCoroutine(FinishBox(boxes [i]));
            }
        }
    }

    IEnumerator FinishBox(CrayonSortBox box)
    {
        // Checked again inside the coroutine; IsCompleting is set at once to claim the box before
        // the first yield.
        if (box.gameObject.activeSelf && box.IsFull && !box.IsAnimating && !box.IsCompleting)
        {
            box.IsCompleting = true;
            Managers.SoundManager.PlaySound(SoundId.CrayonSort_BoxComplete);
            yield return new WaitForSeconds(box.AnimateCrayonTime);
            box.Animate(false);

            // Reports the objective at the count before the increment, so the first box completes
            // objective 0.
            CompleteObjective(_completedObjCount);
            _completedObjCount++;

            int round = (_rounds >= RoundSettings.Length) ? RoundSettings.Length - 1 : _rounds;
            var settings = RoundSettings[round];
            // Computed after the increment, so with ObjectiveCount 5 it becomes true once four
            // boxes are done. On rounds with a second belt, those boxes then stay empty instead of
            // getting a new color.
            bool isLastObj = (_completedObjCount >= ObjectiveCount - 1) && settings.SecondBelt;

            yield return new WaitForSeconds(box.AnimateTime);
            // Waiting for the end of the frame lets the box finish its hide animation frame before
            // Reset.
            yield return new WaitForEndOfFrame();

            box.Reset();

            if (!isLastObj)
            {
                // The box gets a new color that no other active box uses, then refills and shows
                // again.
                int colorIndex = 0;
                Color color = GetUnusedBoxColor(out colorIndex);
                box.CurrentColorIndex = colorIndex;
                box.SetColor(color);
                box.AutoFill();
                box.Animate(true);
            }
        }
    }

    void ClearBoxes()
    {
        // Resets every assigned box, inactive ones included.
        for (int i = 0; i < Boxes.Length; i++)
        {
            if (Boxes[i])
            {
                Boxes [i].Reset();
            }
        }
    }

    /// <summary>
    /// Keeps the Boxes order and uses activeSelf, so box 0 comes first whenever it is active.
    /// </summary>
    public CrayonSortBox[] GetActiveBoxes()
    {
        List<CrayonSortBox> boxes = new List<CrayonSortBox>();
        for (int i = 0; i < Boxes.Length; i++)
        {
            if (Boxes [i] && Boxes [i].gameObject.activeSelf)
            {
                boxes.Add(Boxes [i]);
            }
        }

        return boxes.ToArray();
    }
    #endregion

    #region Cutscene
    void PlayIntro()
    {
        if (!IsIntro)
        {
            // In the editor, EditorSkipIntro bypasses the truck and starts the game directly.
            bool showIntro = (Application.isEditor && EditorSkipIntro) ? false : true;
            if (showIntro)
            {
                StartCoroutine(OnPlayIntro());
            }
            else
            {
                StartGame();
            }
        }
    }

    IEnumerator OnPlayIntro()
    {
        IsIntro = true;
        // The Animator is disabled while the intro runs and is enabled again when
        // ToggleCutscene(false) is called.
        CutsceneAnimator.enabled = false;
        CutsceneSpineAnim.AnimationState.ClearTracks();
        // Removing the handler before adding it keeps it subscribed only once across repeated
        // intros and cutscenes.
        CutsceneSpineAnim.AnimationState.Complete -= OnCutsceneSpineAnimComplete;
        CutsceneSpineAnim.AnimationState.Complete += OnCutsceneSpineAnimComplete;
        // Only the return animation is queued; its completion triggers EndCutscene, which starts
        // the first round.
        QueueCutsceneTruckAnimation(CutsceneSpineReturnAnim);

        yield return new WaitForEndOfFrame();

        Managers.SoundManager.PlaySound(SoundId.CrayonSort_Cutscene_Enter);
        ToggleCutscene(true);
    }

    void PlayCutscene()
    {
        // Guards against starting a second cutscene, for example from the editor quick option and
        // the last objective together.
        if (!IsCutscene)
        {
            StartCoroutine(OnPlayCutscene());
        }
    }

    void ToggleCutscene(bool show)
    {
        if (show)
        {
            UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, false);
            UIUtils.ToggleCanvasGrp(GameCanvas, false);
            UIUtils.ToggleCanvasGrp(CutsceneCanvas, true);
            CutsceneAnimator.gameObject.SetActive (true);
            GameGrp.SetActive(false);
            Managers.DialogManager.Hide("NavigationDialog", null);
        }
        else
        {
            UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, true);
            UIUtils.ToggleCanvasGrp(GameCanvas, true);
            UIUtils.ToggleCanvasGrp(CutsceneCanvas, false);
            CutsceneAnimator.gameObject.SetActive (false);
            CutsceneAnimator.enabled = true;
            GameGrp.SetActive(true);
            StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog", "Standard", null, null, null));
        }
    }

    IEnumerator OnPlayCutscene()
    {
        // Reset so the truck freezes after driving off until this cutscene's reward fill reports
        // back.
        _givenReward = false;
        IsCutscene = true;
        StopGame();

        CutsceneAnimator.gameObject.SetActive (false);
        TruckTireSquealFX.SetActive(false);

        // despawn the crayon being dragged
        if (_targetCrayon != null)
        {
            DespawnCrayon(_targetCrayon);
            _targetCrayon = null;
        }

        // Waits one box animation time, read from box 0, so the finished box can close before the
        // view switches.
        yield return new WaitForSeconds(Boxes[0].AnimateTime);
        CutsceneSpineAnim.AnimationState.ClearTracks();
        CutsceneSpineAnim.AnimationState.Complete -= OnCutsceneSpineAnimComplete;
        CutsceneSpineAnim.AnimationState.Complete += OnCutsceneSpineAnimComplete;
        QueueCutsceneTruckAnimation(CutsceneSpineStartAnim);
        // The truck plays its stalled animation, then drives off after CutsceneSpineStartDelay.
        QueueCutsceneTruckAnimation(CutsceneSpineLeaveAnim, CutsceneSpineStartDelay);

        yield return new WaitForEndOfFrame();

        DestroyAllCrayons();
        ToggleCutscene(true);

        Managers.SoundManager.PlaySound(SoundId.CrayonSort_Cutscene_Exit);
        ClearBoxes();

        TruckTireSquealFX.SetActive(false);

        // The reward starts after the stall delay plus the tire squeal delay, together with the
        // squeal effect.
        yield return new WaitForSeconds(CutsceneSpineStartDelay + CutsceneTruckTireSquealFXDelay);
        GiveReward();

        Managers.SoundManager.PlaySound(SoundId.CrayonSort_End);
        TruckTireSquealFX.SetActive(true);

        yield return new WaitForSeconds(CutsceneTruckTireSquealFXShowTime);
        TruckTireSquealFX.SetActive(false);
    }
        
    /// <summary>
    /// Appends a non-looping animation on track 0 after any queued ones, starting after the given
    /// delay.
    /// </summary>
    void QueueCutsceneTruckAnimation(string anim, float delay = 0f)
    {
        CutsceneSpineAnim.AnimationState.AddAnimation(0, anim, false, delay);
    }

    void OnCutsceneSpineAnimComplete(Spine.TrackEntry track)
    {
        // The leave animation and the return animation are told apart by name, so the configured
        // names must match the Spine animation names.
        if (track.Animation.Name.Equals(CutsceneSpineLeaveAnim))
        {
            // pause on anim if not done with reward fill
            if (!_givenReward)
            {
                // Freezing the time scale holds the truck offscreen; OnGiveRewardComplete sets it
                // back to 1 and queues the return.
                CutsceneSpineAnim.AnimationState.TimeScale = 0f;
            }
        }
        else if (track.Animation.Name.Equals(CutsceneSpineReturnAnim))
        {
            EndCutscene();
        }
    }

    public void EndCutscene()
    {
        if (IsIntro)
        {
            Managers.SoundManager.PlaySound(SoundId.CrayonSort_Intro);
        }

        // The intro never sets IsCutscene, so only end-of-round cutscenes advance _rounds.
        if (IsCutscene && !IsIntro)
        {
            _rounds++;
        }

        IsCutscene = false;
        IsIntro = false;

        // Both flags are cleared before the game restarts, so input is accepted again.
        ToggleCutscene(false);
        StartGame();
    }
    #endregion

    #region Rewards
    void GiveReward()
    {
        _givenReward = false;
        // OnGiveRewardComplete is the callback that lets the cutscene continue.
        Managers.RewardManager.AddCreativityDust(RewardSize, OnGiveRewardComplete);
    }

    void OnGiveRewardComplete(CreativityFillReturnType type)
    {
        // The reward type is not used; any completion lets the truck return.
        _givenReward = true;

        if (IsCutscene)
        {
            CutsceneSpineAnim.AnimationState.TimeScale = 1f;
            QueueCutsceneTruckAnimation(CutsceneSpineReturnAnim);
            Managers.SoundManager.PlaySound(SoundId.CrayonSort_Cutscene_Enter);
        }
    }
    #endregion

    #region Onboarding
    IEnumerator ShowOnboardingStep(CrayonSortOnboardingStep step, float delay = 0f)
    {
        // Waits first, then checks the onboarding step again, since it may have been completed or
        // stopped during the delay.
        yield return new WaitForSeconds(delay);

        switch (step)
        {
            case CrayonSortOnboardingStep.DragDrop:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(CrayonSortOnboardingStep.DragDrop.ToString())) 
                {
                    CrayonSortBox targetBox = null;
                    // Looks for the first crayon on a belt whose color matches the first active
                    // box, as long as that box is not full.
                    if (_crayonsSpawnPool != null)
                    {
                        var boxes = GetActiveBoxes();
                        if (boxes.Length > 0 && boxes [0] != null && !boxes[0].IsFull)
                        {
                            targetBox = boxes [0];

                            var crayonsActive = _crayonsSpawnPool.GetAllActive(CrayonPrefab.gameObject);
                            if (crayonsActive != null && crayonsActive.Length >= 1)
                            {
                                CrayonSortCrayon crayon;
                                for (var i = 0; i < crayonsActive.Length; i++)
                                {
                                    crayon = crayonsActive [i].GetComponent<CrayonSortCrayon>();
                                    if (crayon && crayon.State == CrayonSortCrayon.CrayonSortCrayonState.OnBelt && 
                                        crayon.CurrentColor == targetBox.CurrentColor)
                                    {
                                        _onboardingDragTarget = crayon;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Drag is re-enabled even when no matching crayon was found; in that case no
                    // prompt is shown and the belts keep running.
                    _allowDrag = true;
                    if (_onboardingDragTarget != null && targetBox != null)
                    {
                        // The belts pause while the prompt shows; OnUp unpauses them after the
                        // next release.
                        PauseGame();

                        Managers.SoundManager.PlaySound(SoundId.CrayonSort_DragCrayons);
                        // Shows a drag gesture from the target crayon's position to the target
                        // box's position.
                        Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt
                            (OnboardingGesture.DRAG, new[] {
                                _onboardingDragTarget.transform.position,
                                targetBox.transform.position 
                            }, 0.75f, 0.5f, null));
                    }
                }
                
                break;
        }
    }
    #endregion
    #endregion
}
