/*
 * Runs the pet dance mode. It loads one pet and routes taps, presses and drags from the input
 * manager to touchable props and to instruments sitting on speakers. It also keeps a beat clock
 * taken from the audio DSP time. Placing and removing instruments fills and frees speakers, and
 * CheckForMusicActivation turns the music state on or off from that. While music is on, Update
 * fires floor and spotlight effects on each beat, and UpdatePetAnim drives the pet's dance phase
 * and special moves from the same clock. Onboarding prompts run as a chain: pick, then drag, then
 * remove. On exit, enough play time is turned into a creativity reward before the location reports
 * it has exited.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Location controller for the Dance Play Mode, which can be activated from a pet's DanceAction.
public class PetDanceLocation : LocationController, InputInterfaces.ITapListener, InputInterfaces.IDragListener, InputInterfaces.IDownListener, InputInterfaces.IUpListener
{
    // Editor Only
    //
    [Header("Editor:")]
    public bool EditorTestOnboarding;

    // Serialized
    //
    [Header("Settings:")]
    public Camera Cam;
    /// <summary>
    /// Parent under which the pet is built; any Character already under it is hidden when a new pet
    /// is made.
    /// </summary>
    public Transform PetContainer;
    /// <summary>
    /// Controller swapped onto the pet's animator once the pet is built, so it can take the Dance,
    /// AnimTime, Special and SpecialIndex parameters set here.
    /// </summary>
    public RuntimeAnimatorController DanceAnimController;
    /// <summary>
    /// Each spotlight gets OnBeat with the active instrument count on every beat.
    /// </summary>
    public List<DanceSpotlight> Spotlights;
    public List<DanceSpeaker> Speakers;
    public DanceEmitter Fog;
    public DanceEmitter Bubbles;
    /// <summary>
    /// Cycled once every four beats while music plays, and switched off when music stops.
    /// </summary>
    public DanceFloor Floor;

    // Hyper-internal
    //
    private string _petId;
    private Character _petCharacter;
    /// <summary>
    /// Layer mask for props that receive down, up, tap and drag-start events.
    /// </summary>
    private int _envObjectMask;
    /// <summary>
    /// Layer mask for speaker colliders, used to drop instruments onto speakers and to pull them
    /// back out.
    /// </summary>
    private int _dragInterceptMask;
    /// <summary>
    /// Set on drag start and cleared on drag end; a drag can hold this and _draggedInstrument at
    /// once, because both masks are tested separately.
    /// </summary>
    private DanceTouchable _draggedTouchable;
    private DanceInstrument _draggedInstrument;
    private PetDance_Ctrl _danceDialog;
    /// <summary>
    /// Scene used by the back button; read from save state, with HabitatBeach as the default when
    /// none is stored.
    /// </summary>
    private string _returnScene;
    /// <summary>
    /// DSP time that counts as zero for the beat clock; set on music start to one beat length after
    /// the current DSP time, and 0 before that.
    /// </summary>
    private double _timeOffset;
    private bool _musicActive;
    /// <summary>
    /// Position inside the current beat, in seconds; a drop from the last frame means a beat
    /// boundary was crossed.
    /// </summary>
    private double _beatTime;
    /// <summary>
    /// Counts 0 to 3 so the floor cycles on every fourth beat.
    /// </summary>
    private int _floorBeatCount;
    private int _specialBeatCount;
    /// <summary>
    /// Position inside the current special-move interval; it wraps the same way as _beatTime.
    /// </summary>
    private double _specialTime;
    /// <summary>
    /// Seconds of music played, grown by one beat length per beat and compared against
    /// _rewardTimeLimits on exit.
    /// </summary>
    private float _playTime;

    // Onboarding & Creativity
    //
    private IEnumerator _promptPickInstrument;
    /// <summary>
    /// Each _played flag is set once its step is finished without force, so a step never prompts
    /// twice in one visit.
    /// </summary>
    private bool _playedPickInstrument;
    private IEnumerator _promptDragInstrument;
    private bool _playedDragInstrument;
    private IEnumerator _promptRemoveInstrument;
    private bool _playedRemoveInstrument;
    /// <summary>
    /// Latches after all speakers have been filled once, so the encourage sound plays at most once
    /// per visit.
    /// </summary>
    private bool _filledAllSpeakers;
    /// <summary>
    /// The steps run in declared order; finishing each step schedules the next step ten seconds
    /// later.
    /// </summary>
    enum PetDanceOnboardingStep
    {
        PickInstrument,
        DragInstrument,
        RemoveInstrument,
    }

    // The overall length of the loop, in seconds.
    // This is the length of all tracks combined.
    // Each track must be the same length.
    //
    double _loopLength = 10.434784580498865d;

    // The individual subdivision of the loop, in seconds.
    // NOTE: This is specific to our music, but should work with any song.
    //
    double _beatLength = 0.32608701814058955d;

    // These are the number of beats for each special animation timing.
    // The index of the array maps to the number of speakers playing.
    //
    int[] _specialIntervals = new int[] { 0, 0, 64, 32, 16, 12 };

    // The set of special indices for our # of animations.
    // The number of ints here maps to the number of "Special" values set up in the animator.
    //
    int[] _specialIndices = new int[] { 1, 2, 3, 4 };

    // This list temporarily shuffles the animation indices.
    // In this way, we avoid repeats and play every animation at least once.
    //
    List<int> _specialShuffled = new List<int>(4);

    // The order that we place the instruments is important to the aesthetic of the layout.
    // So we have this temp list in order to rotate the assignment order.
    //
    List<DanceSpeaker> _autoAssignList = new List<DanceSpeaker>();

    // How long do you have to play for this location, before you get Gems?
    // How many gems do you get, after playing the minimum? Lerped between min/max.
    //
    Vector2 _rewardTimeLimits = new Vector2(15f, 120f);

    // On first Initialize, subscribe to events and do other new-object chores here.
    // This calls InitializeAsync, which calls InitComplete once everything is ready.
    //
    protected override void Initialize()
    {
        // Subscribe to InputManager events...

        Managers.InputManager.AddTapListener(OnTap);
        // The drag listener is registered as the whole object, so OnDragStart, OnDragUpdate and
        // OnDragEnd come from the interface. The other three listeners are registered as method
        // delegates, and Terminate must remove the same four.
        Managers.InputManager.AddDragListener(this);
        Managers.InputManager.AddDownListener(OnDown);
        Managers.InputManager.AddUpListener(OnUp);


        // Masks are computed once here and reused for every raycast in CheckTouch.
        _envObjectMask = LayerMask.GetMask("EnvObject");
        _dragInterceptMask = LayerMask.GetMask("DragIntercept");

        // Seeds the auto-assign rotation in inspector order; AddInstrument and RemoveInstrument
        // reorder this copy, never Speakers itself.
        _autoAssignList.AddRange(Speakers);

        // Pet id and return location come from the destination data for this location; an empty
        // pet id leads InstantiatePet to fall back to a random user pet.
        _saveState.GetString(DEST, "PetId", ref _petId);
        _saveState.GetString(DEST, "ReturnLocation", ref _returnScene);
        if (string.IsNullOrEmpty(_returnScene))
            _returnScene = "HabitatBeach";

        // Initialize returns at once; readiness is reported later by InitComplete inside the
        // coroutine.
        StartCoroutine(InitializeAsync());
    }

    // This is called by Initialize, as a Coroutine.
    //
    protected override IEnumerator InitializeAsync()
    {
        // Moved first so that props sit at their final positions before the pet and assets appear.
        AdjustForScreenAspect();

        // This queues up background asset-loading, and completes immediately.
        CoroutineJoin join = new CoroutineJoin(this);
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));
        join.StartSubtask(Managers.Inventory.LoadType(InvType.Instrument));

        // We have to wait here for pool completion otherwise Instantiate will end up querying the old habitat circuits.
        // See PetBuilder.GetAnimatorConstructor.
        yield return join.WaitForAll();

        // In the Editor ONLY, so Randomize can have any pet, download and unpack pet sounds;
        if (Application.isEditor)
            yield return Managers.SoundManager.LoadAudioBundle("audio/pets");

        // The pet is built only after the inventory types are loaded, because the builder needs
        // pet parts.
        InstantiatePet(_petId);

        // Once everything is ready, raise this event.
        InitComplete(true);
        // InitComplete is raised even when no pet could be built, because InstantiatePet just
        // returns in that case.
        yield return null;
    }

    /// <summary>
    /// Builds the pet for the given id, or a random user pet when the id finds nothing, and gives
    /// up quietly when neither exists.
    /// </summary>
    private void InstantiatePet(string petId)
    {
        PetDefinition definition = Managers.PetBuilder.GetUserPet(petId);
        if (definition == null)
            definition = Managers.PetBuilder.GetRandomUserPet();
        if (definition == null)
            return;

        // Any pet already under the container is deactivated, not destroyed, so only the new one
        // shows.
        Character existingPet = PetContainer.GetComponentInChildren<Character>();
        if (existingPet != null)
            existingPet.gameObject.SetActive(false);

        // _petCharacter is set in the callback, so it stays null until the pet finishes building;
        // UpdatePetAnim checks for that.
        GameObject newPetInstance = Managers.PetBuilder.InstantiatePet(definition, PetContainer, (GameObject petInstance) => {
            if (petInstance != null)
            {
                _petCharacter = petInstance.GetComponent<Character>();

                if (_petCharacter == null)
                    Debug.LogErrorFormat("No Character found for petId = {0}!", petId);
                if (DanceAnimController != null && _petCharacter != null)
                {
                    // Replacing the controller gives the pet the dance state machine that
                    // ActivateMusic and UpdatePetAnim drive by parameter name.
                    var animator = _petCharacter.AnimationController.GetAnimator();
                    if (animator != null)
                        animator.runtimeAnimatorController = DanceAnimController;
                }
            }
        });
    }

    // Unsubscribe from events, and clean up everything else.
    //
    public override void Terminate()
    {
        // The dialog shown in Enter is removed here, then each input subscription made in
        // Initialize is undone before base cleanup.
        Managers.DialogManager.Remove("PetDanceDialog", null);

        Managers.InputManager.RemoveTapListener(OnTap);
        Managers.InputManager.RemoveDragListener(this);
        Managers.InputManager.RemoveDownListener(OnDown);
        Managers.InputManager.RemoveUpListener(OnUp);

        base.Terminate();
    }

    // On Enter, usually simple sets "active = true" on some top-level gameObject.
    //
    protected override void Enter()
    {
        // _danceDialog stays null until the dialog loads; UpdateUIModule skips its module updates
        // while it is null.
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("PetDanceDialog", "Standard", onComplete: (dialog) => {
            if (dialog != null)
                _danceDialog = dialog as PetDance_Ctrl;
        }));

        // Called with false on entry; after that, CycleSquares calls from the beat clock change
        // the floor.
        Floor.AutoCycle(false);

        // The intro sound comes one second after entering, and the first onboarding prompt is due
        // ten seconds later unless an instrument is added first.
        StartCoroutine(DelayPlaySound(1f, SoundId.PetDance_Intro));
        StartOnboardingDelayPrompt(10f, PetDanceOnboardingStep.PickInstrument);

        Entered(true);
    }

    // On Exit, hide your game objects here. Create a coroutine to block leaving your location,
    // until you've called Managers.AssetPoolManager.Clear() and anything else you need to do.:
    //
    protected override void Exit(bool back)
    {
        // Tells the next location which pet to focus, using the id this location was given.
        Managers.LocationManager.SetDestinationData("FocusPet", _petId);

        // At 15 seconds or less there is no reward. Above that, the amount is the medium reward
        // scaled by play time over 120 seconds. For example, 60 s gives t = 0.5, so half the
        // reward truncated to int. Mathf.Lerp clamps t, so 120 s or more gives the full amount.
        if (_playTime > _rewardTimeLimits.x)
        {
            float reward = Managers.RewardManager.GetAmountForSize(CreativityRewardSize.Medium);
            int amount = (int)Mathf.Lerp(0f, reward, (_playTime / _rewardTimeLimits.y));
            Managers.RewardManager.AddCreativityDust(amount, (CreativityFillReturnType type) => {
                // Exit finishes only after the reward call reports back, so leaving waits on it.
                Exited(true);
            });
        }
        else
        {
            Exited(true);
        }
    }

    // This controls the "Back Button" button.
    //
    public override string Parent { get { return _returnScene; } }

    /// <summary>
    /// Waits the given seconds of scaled game time, then plays the sound once.
    /// </summary>
    IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    void Start()
    {
    }

    /// <summary>
    /// Beat effects run only while music is active, but the pet animation is updated every frame.
    /// </summary>
    void Update()
    {
        if (_musicActive)
        {
            double lastTime = _beatTime;

            // Right after activation the adjusted time is negative for one beat length; clamping
            // keeps _beatTime at 0 until then.
            double audioTimeAdjusted = GetAdjustedAudioTime();
            if (audioTimeAdjusted < 0.0d)
                audioTimeAdjusted = 0.0d;

            // Wrap test: a beat of about 0.326 s, going from 0.31 to 0.02 between frames, lowers
            // _beatTime, so one beat is counted. Skipping several beats in one long frame still
            // counts only one.
            _beatTime = audioTimeAdjusted % _beatLength;
            if (lastTime > _beatTime)
            {
                DoBeatEffects();
                _playTime += (float)_beatLength;
            }
        }

        UpdatePetAnim();
    }

    /// <summary>
    /// On any screen type other than tablet, spotlights, speakers, fog and bubbles move to their
    /// wide-screen targets.
    /// </summary>
    private void AdjustForScreenAspect()
    {
        if (Managers.Game.ScreenType != ScreenAspectType.Tablet)
        {
            for (int i = 0; i < Spotlights.Count; i++)
                Spotlights[i].MoveToWideTarget();
            for (int i = 0; i < Speakers.Count; i++)
                Speakers[i].MoveToWideTarget();

            Fog.MoveToWideTarget();
            Bubbles.MoveToWideTarget();
        }
    }

    /// <summary>
    /// OnDown, OnUp and OnTap share one pattern: raycast on the prop layer, then forward to the
    /// nearest DanceTouchable on the hit object or a parent, doing nothing on a miss.
    /// </summary>
    public void OnDown(Vector3 position)
    {
        RaycastHit hit = CheckTouch(position, _envObjectMask);
        if (hit.collider != null)
        {
            DanceTouchable touchObject = null;
            touchObject = hit.collider.GetComponentInParent<DanceTouchable>();
            if (touchObject != null)
            {
                touchObject.OnDown(position);
            }
        }
    }

    public void OnUp(Vector3 position)
    {
        RaycastHit hit = CheckTouch(position, _envObjectMask);
        if (hit.collider != null)
        {
            DanceTouchable touchObject = null;
            touchObject = hit.collider.GetComponentInParent<DanceTouchable>();
            if (touchObject != null)
            {
                touchObject.OnUp(position);
            }
        }
    }

    public void OnTap(Vector3 position)
    {
        RaycastHit hit = CheckTouch(position, _envObjectMask);
        if (hit.collider != null)
        {
            DanceTouchable touchObject = null;
            touchObject = hit.collider.GetComponentInParent<DanceTouchable>();
            if (touchObject != null)
            {
                touchObject.OnTap(position);
            }
        }
    }

    /// <summary>
    /// On a miss within 50 units the returned hit is the default struct with a null collider, which
    /// is what every caller checks.
    /// </summary>
    public RaycastHit CheckTouch(Vector3 position, int mask)
    {
        Ray ray = Cam.ScreenPointToRay(position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 50f, mask))
        {


        }

        return hit;
    }

    /// <summary>
    /// Runs two independent raycasts: one starts dragging a prop, the other pulls the instrument
    /// off a speaker that holds one, and both can start from the same touch.
    /// </summary>
    public void OnDragStart(Vector3 position)
    {
        RaycastHit hit = CheckTouch(position, _envObjectMask);
        if (hit.collider != null)
        {
            DanceTouchable touchObject = null;
            touchObject = hit.collider.GetComponentInParent<DanceTouchable>();
            if (touchObject != null)
            {
                _draggedTouchable = touchObject;
                touchObject.OnDragStart(position);
            }
        }

        hit = CheckTouch(position, _dragInterceptMask);
        if (hit.collider != null)
        {
            DanceSpeaker speaker = hit.collider.GetComponentInParent<DanceSpeaker>();
            // If we hit one of the interceptors, pull out the instrument
            if (speaker != null && speaker.InstrumentInstance != null)
            {
                _draggedInstrument = speaker.InstrumentInstance;
                _draggedInstrument.OnDragStart(position);
                // Dragging an instrument off a speaker counts as finishing the remove step of
                // onboarding.
                StopOnboardingPrompt(PetDanceOnboardingStep.RemoveInstrument);
            }
        }
    }

    /// <summary>
    /// Position updates go to whatever drags started; delta is not used.
    /// </summary>
    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if (_draggedTouchable != null)
        {
            _draggedTouchable.OnDragUpdate(position);
        }
        if (_draggedInstrument != null)
            _draggedInstrument.OnDragUpdate(position);
    }

    /// <summary>
    /// Both drag targets are cleared here so the next drag starts fresh.
    /// </summary>
    public void OnDragEnd(Vector3 position)
    {
        if (_draggedTouchable != null)
        {
            _draggedTouchable.OnDragEnd(position);
            _draggedTouchable = null;
        }
        if (_draggedInstrument != null)
        {
            _draggedInstrument.OnDragEnd(position);
            _draggedInstrument = null;
        }
    }

    /// <summary>
    /// Returns true only when the collider hit on the drag-intercept layer itself carries a
    /// DanceSpeaker, unlike OnDragStart, which also searches parents; the caller can use false to
    /// treat the drop as missed.
    /// </summary>
    public bool HandleDropInstrument(InstrumentItem item, Vector3 position)
    {
        RaycastHit hit = CheckTouch(position, _dragInterceptMask);
        if (hit.collider != null)
        {
            DanceSpeaker speaker = hit.collider.GetComponent<DanceSpeaker>();
            if (speaker != null)
            {
                AddInstrument(speaker, item);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the speaker at the front of the rotation. When every speaker is full, that is the one
    /// filled longest ago, and AddInstrument replaces its instrument.
    /// </summary>
    public void AutoAssignInstrument(InstrumentItem item)
    {
        if (_autoAssignList.Count == 0)
            return;

        DanceSpeaker speaker = _autoAssignList[0];
        AddInstrument(speaker, item);
    }

    /// <summary>
    /// Every speaker holding an instrument with the same item id has it removed, so duplicates are
    /// all cleared.
    /// </summary>
    public void AutoRemoveInstrument(InstrumentItem item)
    {
        foreach (var speaker in Speakers)
        {
            if (speaker.InstrumentInstance != null && speaker.InstrumentInstance.InstrumentItem.Id == item.Id)
                RemoveInstrument(speaker.InstrumentInstance);
        }
    }

    /// <summary>
    /// Any missing speaker, target, item or prefab makes this do nothing. Otherwise the speaker's
    /// current instrument is removed first, so a speaker holds at most one.
    /// </summary>
    public void AddInstrument(DanceSpeaker speaker, InstrumentItem instrumentItem)
    {
        if (speaker == null || speaker.InstrumentTarget == null || instrumentItem == null || instrumentItem.InstrumentPrefab == null)
            return;

        // Destroy Existing first
        if (speaker.InstrumentInstance != null)
            RemoveInstrument(speaker.InstrumentInstance);

        GameObject instrumentObject = UnityEngine.Object.Instantiate(instrumentItem.InstrumentPrefab, speaker.InstrumentTarget);
        DanceInstrument instrument = instrumentObject.GetComponent<DanceInstrument>();
        if (instrument != null)
        {
            instrument.InstrumentItem = instrumentItem;
            instrument.OnPlaced();

            speaker.StartSpeaker(instrument);

            // Move this speaker to the end
            _autoAssignList.Remove(speaker);
            // Rotation example with speakers A, B, C: filling A gives B, C, A, so auto-assign next
            // picks B.
            _autoAssignList.Add(speaker);

            UpdateUIModule(instrument.InstrumentItem, true);
        }

        // Every speaker is counted after each add; the encourage sound plays the first time all
        // are filled.
        int count = 0;
        for (int i = 0; i < Speakers.Count; i++)
        {
            if (Speakers[i] != null && Speakers[i].InstrumentInstance != null)
                count++;
        }
        if (!_filledAllSpeakers && count == Speakers.Count)
        {
            _filledAllSpeakers = true;
            Managers.SoundManager.PlaySound(SoundId.PetDance_Encourage);
        }
    }

    /// <summary>
    /// Stops and re-queues every speaker holding this instance. With temporary set, the object and
    /// its UI module are kept, so the instrument can be picked up and placed again.
    /// </summary>
    public void RemoveInstrument(DanceInstrument instrumentInstance, bool temporary = false)
    {
        foreach (var speaker in Speakers)
        {
            if (speaker.InstrumentInstance == instrumentInstance)
            {
                speaker.StopSpeaker();

                _autoAssignList.Remove(speaker);
                // A freed speaker goes to the front, so the next auto-assign refills it; from B,
                // C, A, removing A's instrument gives A, B, C.
                _autoAssignList.Insert(0, speaker);
            }
        }

        if (!temporary)
        {
            UpdateUIModule(instrumentInstance.InstrumentItem, false);
            Object.Destroy(instrumentInstance.gameObject);
        }
    }

    private void UpdateUIModule(InstrumentItem instrumentItem, bool added)
    {
        InstrumentModule instrumentModule = null;
        if (_danceDialog != null)
        {
            // The scroll module is found by item id, which updates the matching UI entry as
            // attached or removed.
            instrumentModule = _danceDialog.Scroll.FindActiveModuleWithId(instrumentItem.Id) as InstrumentModule;
            if (instrumentModule != null)
            {
                if (added)
                {
                    instrumentModule.Attach(true);
                    // The first add finishes the pick step, which schedules the drag prompt; a
                    // later add before the drag step is done finishes that one.
                    if (!_playedPickInstrument)
                        StopOnboardingPrompt(PetDanceOnboardingStep.PickInstrument);
                    else if (!_playedDragInstrument)
                        StopOnboardingPrompt(PetDanceOnboardingStep.DragInstrument);
                }
                else
                {
                    instrumentModule.Remove(true);
                    StopOnboardingPrompt(PetDanceOnboardingStep.RemoveInstrument);
                }
            }
        }
    }

    /// <summary>
    /// Music should be on when any speaker holds an instrument. ActivateMusic is called only when
    /// that differs from the current state, so the clock is not reset while already playing.
    /// </summary>
    public void CheckForMusicActivation()
    {
        bool activate = false;
        foreach (var speaker in Speakers)
        {
            if (speaker.InstrumentInstance != null)
                activate = true;
        }
        if (activate != _musicActive) ActivateMusic(activate);
    }

    private void ActivateMusic(bool activate)
    {
        if (activate)
        {
            _musicActive = true;

            // Starting the clock one beat ahead gives the audio a beat of lead time; the first
            // beat effect comes once the adjusted time passes one beat length.
            _timeOffset = AudioSettings.dspTime + _beatLength;
            _beatTime = 0d;
            _floorBeatCount = 0;
            _specialBeatCount = 0;

            Floor.CycleSquares();

            // Dereferences the pet directly, so this relies on InstantiatePet having set
            // _petCharacter.
            _petCharacter.AnimationController.GetAnimator().SetBool("Dance", true);
            _specialTime = 0d;
        }
        else
        {
            _musicActive = false;
            _beatTime = 0d;

            Floor.TurnOffSquares();

            _petCharacter.AnimationController.GetAnimator().SetBool("Dance", false);
        }
    }

    public bool InstrumentIsActive(string id)
    {
        foreach (var speaker in Speakers)
        {
            if (speaker.InstrumentInstance != null && speaker.InstrumentInstance.InstrumentItem.Id == id)
                return true;
        }

        return false;
    }

    public int InstrumentActiveCount()
    {
        int count = 0;
        foreach (var speaker in Speakers)
        {
            if (speaker.InstrumentInstance != null)
                count++;
        }

        return count;
    }

    public double GetBeatLength()
    {
        return _beatLength;
    }

    public double GetLoopLength()
    {
        return _loopLength;
    }

    /// <summary>
    /// C# % keeps the sign of the dividend, so this is negative while the adjusted time is;
    /// UpdatePetAnim adds one loop length to correct that.
    /// </summary>
    public double GetCurrentLoopTime()
    {
        return GetAdjustedAudioTime() % _loopLength;
    }

    /// <summary>
    /// Before any activation _timeOffset is 0, so this is raw DSP time.
    /// </summary>
    public double GetAdjustedAudioTime()
    {
        return (AudioSettings.dspTime - _timeOffset);
    }

    private void DoBeatEffects()
    {
        int floorCount = 4;
        // Counts 1, 2, 3, 0, so CycleSquares runs on every fourth beat; ActivateMusic cycles once
        // more at start.
        _floorBeatCount = (_floorBeatCount + 1) % floorCount;
        if (_floorBeatCount == 0)
            Floor.CycleSquares();

        for (int i = 0; i < Spotlights.Count; i++)
        {
            // Uses Unity's object truth test, so destroyed or unassigned spotlights are skipped.
            if (Spotlights[i])
                Spotlights[i].OnBeat(InstrumentActiveCount());
        }
    }

    private void UpdatePetAnim()
    {
        if (_petCharacter != null && _petCharacter.AnimationController != null)
        {
            Animator animator = _petCharacter.AnimationController.GetAnimator();
            if (animator != null)
            {
                // A quarter of the loop is about 2.609 s, which is 8 beats; AnimTime is the
                // fraction of the current quarter. For example, loop time 3.0 gives 3.0 % 2.609 =
                // 0.391, which is about 0.15.
                float normalizedTime = 0.25f * (float)_loopLength;

                float currentGlobalTime = (float)GetCurrentLoopTime();
                if (currentGlobalTime < 0f) 
                    currentGlobalTime += (float)_loopLength;

                float phaseTime = Mathf.InverseLerp(0f, normalizedTime, currentGlobalTime % normalizedTime);
                animator.SetFloat("AnimTime", phaseTime);

                int count = InstrumentActiveCount();
                // Below two instruments the interval table holds 0, which would make the duration
                // 0 and the modulo undefined, so special moves only run from two up.
                if (count >= 2)
                {
                    // Calculates the double-beat count of the current count of instruments.
                    int interval = _specialIntervals[count];
                    // For example, three instruments read 32 beats, so 32 × 0.326 s equals one
                    // full loop; two read 64 beats (two loops), and five read 12 beats (about 3.91
                    // s).
                    double duration = (_beatLength * interval);
                    double lastTime = _specialTime;

                    double audioTimeAdjusted = GetAdjustedAudioTime();
                    if (audioTimeAdjusted < 0.0d)
                        audioTimeAdjusted = 0.0d;

                    _specialTime = audioTimeAdjusted % duration;
                    // Each wrap of the interval pops one index off the end of the bag, so all four
                    // specials play before any repeats. Special is set true here and is not reset
                    // in this code.
                    if (lastTime > _specialTime)
                    {
                        // If we're out of values, let's refill it.
                        if (_specialShuffled.Count == 0)
                        {
                            _specialShuffled.AddRange(_specialIndices);
                            _specialShuffled.Shuffle();
                        }

                        int value = _specialShuffled[_specialShuffled.Count - 1];
                        _specialShuffled.RemoveAt(_specialShuffled.Count - 1);
                        animator.SetBool("Special", true);
                        animator.SetInteger("SpecialIndex", value);
                    }
                }
            }
        }
    }

    // Onboarding & Creativity

    private void StartOnboardingDelayPrompt(float time, PetDanceOnboardingStep step) 
    {
        // A forced stop cancels any pending prompt for this step without marking it done, so the
        // prompt restarts with the new delay.
        StopOnboardingPrompt(step, true);
        switch (step)
        {
            case PetDanceOnboardingStep.PickInstrument:
                _promptPickInstrument = ShowOnboardingStep(step, time);
                StartCoroutine(_promptPickInstrument);
                break;
            case PetDanceOnboardingStep.DragInstrument:
                // The drag and remove prompts show only when the onboarding manager reports the
                // step as due, or in the editor with the test flag; the pick prompt always
                // schedules.
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptDragInstrument = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptDragInstrument);
                }
                break;
            case PetDanceOnboardingStep.RemoveInstrument:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptRemoveInstrument = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptRemoveInstrument);
                }
                break;
        }
    }

    /// <summary>
    /// Unforced stops mark the step done and move the chain on: pick schedules drag, drag is
    /// completed with the manager and schedules remove, and remove is completed. Each call ends by
    /// stopping any onboarding prompt on screen.
    /// </summary>
    private void StopOnboardingPrompt(PetDanceOnboardingStep step, bool forceStop = false)
    {
        switch (step)
        {
            case PetDanceOnboardingStep.PickInstrument:
                if (!_playedPickInstrument)
                {
                    if (_promptPickInstrument != null)
                    {
                        StopCoroutine(_promptPickInstrument);
                        _promptPickInstrument = null;
                    }
                    if (forceStop == false)
                    {
                        _playedPickInstrument = true;
                        StartOnboardingDelayPrompt(10f, PetDanceOnboardingStep.DragInstrument);
                    }
                }
                break;
            case PetDanceOnboardingStep.DragInstrument:
                if (!_playedDragInstrument)
                {
                    if (_promptDragInstrument != null)
                    {
                        StopCoroutine(_promptDragInstrument);
                        _promptDragInstrument = null;
                    }
                    if (forceStop == false)
                    {
                        _playedDragInstrument = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);
                        StartOnboardingDelayPrompt(10f, PetDanceOnboardingStep.RemoveInstrument);
                    }
                }
                break;
            case PetDanceOnboardingStep.RemoveInstrument:
                if (!_playedRemoveInstrument)
                {
                    if (_promptRemoveInstrument != null)
                    {
                        StopCoroutine(_promptRemoveInstrument);
                        _promptRemoveInstrument = null;
                    }
                    if (forceStop == false)
                    {
                        _playedRemoveInstrument = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);
                    }
                }
                break;
        }
        Managers.OnboardingManager.Stop();
    }

    /// <summary>
    /// Waits the delay, then plays the step's voice sound. The pick step finishes itself right
    /// away; the other two show a drag gesture for the player to copy.
    /// </summary>
    IEnumerator ShowOnboardingStep(PetDanceOnboardingStep step, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        switch (step)
        {
            case PetDanceOnboardingStep.PickInstrument:
                Managers.SoundManager.PlaySound(SoundId.PetDance_Instruction);
                StopOnboardingPrompt(PetDanceOnboardingStep.PickInstrument);
                break;
            case PetDanceOnboardingStep.DragInstrument:
                Managers.SoundManager.PlaySound(SoundId.PetDance_Add);
                // The drag hint runs from the bottom center of the view to four units above the
                // second speaker, so at least two speakers are needed.
                Vector3 firstPoint = Cam.ViewportToWorldPoint(new Vector3(0.5f, 0.15f, Cam.transform.position.z));
                Vector3 secondPoint = Speakers[1].transform.position + Vector3.up * 4f;
                Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { firstPoint, secondPoint }, 0.75f, 0.5f, null));
                break;
            case PetDanceOnboardingStep.RemoveInstrument:
                Managers.SoundManager.PlaySound(SoundId.PetDance_Remove);
                DanceInstrument instrument = null;
                // The remove hint uses the first speaker in list order that holds an instrument;
                // with none, only the sound plays.
                for (int i = 0; i < Speakers.Count; i++)
                {
                    if (Speakers[i].InstrumentInstance != null) { instrument = Speakers[i].InstrumentInstance; break; }
                }
                if (instrument != null)
                {
                    firstPoint = instrument.transform.position;
                    secondPoint = firstPoint + (Vector3.down * 3f);
                    Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { firstPoint, secondPoint }, 0.75f, 0.5f, null));
                }
                break;
        }
    }
}
