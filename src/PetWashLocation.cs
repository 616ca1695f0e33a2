/*
 * Runs a pet-washing scene: a pet from the return habitat walks in, and the player must soap,
 * rinse and dry it. The pet then celebrates and walks out, and the next pet is spawned. Initialize
 * reads the saved pet id and return scene, builds a shuffled pet queue and starts InitializeAsync,
 * which loads pet parts and the request-bubble prefab before spawning the pet. The spawn callback
 * starts the wash state machine: each StartState shows that step's request bubble, and the
 * matching OnDidSoap, OnDidRinse or OnDidDry call completes the step only in its own state and
 * starts the next. Drag input is raycast onto wash items, and the first drag of the soap, spout
 * and fan lever moves a timed chain of onboarding gesture prompts along.
 */
using System.Collections;
using System.Collections.Generic;
using Red;
using UnityEngine;
using InputInterfaces;

// -------------------------------------------------------------------------------------------------

public class PetWashLocation : LocationController, IDragListener
{
    [Header("Editor:")]
    public bool EditorTestOnboarding = false;

    [Header("Settings:")]
    public Camera Cam;
    /// <summary>
    /// Parent for the spawned pet; any Character already under it is treated as a placeholder and
    /// hidden. IntroAnim places the pet relative to this transform's world position.
    /// </summary>
    public Transform PetContainer;
    public GameObject PetEffectsPrefab;
    /// <summary>
    /// Overlay textures for dirt; one is picked at random per pet, applied to head and body, then
    /// faded through SetSchmutzFade.
    /// </summary>
    public List<Texture> SchmutzTextures;
    /// <summary>
    /// Indexed by the WashState value, so entries 0, 1 and 2 must be the soap, rinse and dry icons,
    /// matching NEED_SOAP, NEED_RINSE and NEED_DRY.
    /// </summary>
    public List<Sprite> RequestIcons;
    public Sprite RequestIconMask;
    /// <summary>
    /// Replaces the step icon once UpdateRequestProgress reaches 1, and is also the marker that
    /// this swap already happened.
    /// </summary>
    public Sprite RequestIconComplete;
    /// <summary>
    /// RequestColor tints the first icon; RequestColor2 tints the second icon, which alone gets the
    /// progress mask, and the completion icon.
    /// </summary>
    public Color RequestColor = Color.black;
    public Color RequestColor2 = Color.black;

    /// <summary>
    /// Activated for the celebration and turned off again when it completes.
    /// </summary>
    public GameObject CelebrationEffect;
    /// <summary>
    /// Soap, Spout and FanLever are read here only for their positions, as start points of the
    /// onboarding drag gestures.
    /// </summary>
    public WashSoap Soap;
    public WashSpout Spout;
    public WashFanLever FanLever;

    /// <summary>
    /// Identity of the current pet; cleared by ClearPet and written as FocusPet destination data on
    /// exit.
    /// </summary>
    string _petId;
    Character _petCharacter;
    PetBase _petBase;
    /// <summary>
    /// Null when PetEffectsPrefab is unset or the pet has no HAT socket; the suds and drip queries
    /// then report inactive.
    /// </summary>
    WashPetEffectsRoot _petEffectsRoot;

    /// <summary>
    /// Layer masks computed once in Initialize: EnvObject for draggable items, EnvWall for
    /// DragWallCast.
    /// </summary>
    int _envObjectMask;
    int _envWallMask;

    /// <summary>
    /// Item picked at drag start; drag updates and the drag end go only to it, and it is cleared on
    /// drag end.
    /// </summary>
    WashItem _draggedItem;
    /// <summary>
    /// Holds NEED_SOAP, the enum's first value, until the pet spawn callback sets INTRO, so drags
    /// are not filtered before the pet appears.
    /// </summary>
    WashState _washState;
    GameObject _requestBubblePrefab;
    RequestBubble _requestBubbleInstance;

    /// <summary>
    /// Head-look blending: while _headLookEnabled is set, Update eases the controller's effect
    /// toward _headLookStrengthTarget.
    /// </summary>
    bool _headLookEnabled;
    float _headLookStrengthTarget;
    HeadLookController _headLook;

    /// <summary>
    /// One tween set per sequence; each is killed before being recreated and on exit, and cleared
    /// in its own completion callback.
    /// </summary>
    Red.RedTween.Set _waitTween;
    Red.RedTween.Set _introTween;
    Red.RedTween.Set _outroTween;

    string _returnScene;
    /// <summary>
    /// Queue of candidate pet ids; GetRandomPetId takes from its end and refills it when empty.
    /// </summary>
    List<string> _shuffledPetIds = new List<string>();

    /// <summary>
    /// For each onboarding step, the handle of the delayed prompt coroutine and a flag set once the
    /// player has done that step; a set flag turns later stops of that step into no-ops.
    /// </summary>
    IEnumerator _promptDragSoap;
    bool _playedDragSoap = false;
    IEnumerator _promptDragWater;
    bool _playedDragWater = false;
    IEnumerator _promptSlideFan;
    bool _playedSlideFan = false;

    enum PetWashOnboardingStep { DragSoap, DragWater, SlideFan }

    /// <summary>
    /// Order matters: ShowRequest uses the numeric values of NEED_SOAP, NEED_RINSE and NEED_DRY (0,
    /// 1, 2) as RequestIcons indices. The flow runs INTRO, NEED_SOAP, NEED_RINSE, NEED_DRY,
    /// CELEBRATE, then the outro spawns the next pet and returns to INTRO.
    /// </summary>
    public enum WashState
    {
        NEED_SOAP,
        NEED_RINSE,
        NEED_DRY,
        CELEBRATE,
        INTRO
    };

    protected override void Initialize()
    {
        // An empty PetId means no pet was requested, and a random one is chosen below.
        _saveState.GetString(DEST, "PetId", ref _petId);
        _saveState.GetString(DEST, "ReturnLocation", ref _returnScene);

        // _returnScene must be set before InitRandomPetList, because Parent returns it and the pet
        // list is looked up for that habitat.
        if (string.IsNullOrEmpty(_returnScene))
        {
            _returnScene = "HabitatBeach";
        }

        InitRandomPetList();

        if (string.IsNullOrEmpty(_petId))
        {
            _petId = GetRandomPetId();
        }
        else
        {
            // A requested pet is taken out of the queue, so the random pick after its wash is a
            // different pet until the queue is refilled.
            _shuffledPetIds.Remove(_petId);
        }

        _envObjectMask = LayerMask.GetMask("EnvObject");
        _envWallMask = LayerMask.GetMask("EnvWall");

        // get input
        var inputManager = GameTools.ManagerDirector.Inst.GetManager<InputManager>();
        // Registered here and removed in Terminate; drags arrive in OnDragStart, OnDragUpdate and
        // OnDragEnd.
        inputManager.AddDragListener(this);

        StartCoroutine(InitializeAsync());
    }

    protected override IEnumerator InitializeAsync()
    {
        // load data:
        var inventoryJoin = new CoroutineJoin(this);
        // Both loads run in parallel, and the pet is built only after both finish, so ShowRequest
        // can later use _requestBubblePrefab. If the bubble load yields null, that field stays
        // unset.
        inventoryJoin.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));
        inventoryJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>("RequestBubble", false, bubblePrefab => { if (bubblePrefab != null) { _requestBubblePrefab = bubblePrefab; } }));

        yield return inventoryJoin.WaitForAll();

        // Spawning is asynchronous; the wash flow begins in the spawn callback, not here.
        InstantiatePet(_petId);

        // only load audio bundle if we're playing from game scene in the editor, otherwise this persistent bundle should already be in memory
        if (Application.isEditor)
        {
            // Started without waiting, so initialization completes while the bundle may still be
            // loading.
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/pets"));
        }

        // signal that this location has been initialized
        InitComplete(true);

        yield return null;
    }
    
    public override void Terminate()
    {
        // remove input
        var inputManager = GameTools.ManagerDirector.Inst.GetManager<InputManager>();
        // Pairs with the AddDragListener call in Initialize.
        inputManager.RemoveDragListener(this);
        
        base.Terminate();
    }

    void InitRandomPetList()
    {
        _shuffledPetIds.Clear();

        var parent = Parent;
        // Fills the list with the ids of pets for the return habitat.
        Managers.PetBuilder.FindPetIdsForHabitat(parent, _shuffledPetIds);

        // Shuffle the ids
        _shuffledPetIds.Shuffle<string>();
    }

    /// <summary>
    /// Pops from the end of the shuffled queue and refills it with all habitat pets when it runs
    /// out. With the queue [A, B, C] it returns C, then B, then A, then refills; after a refill the
    /// pet just washed may be chosen again. Returns null when the habitat has no pets.
    /// </summary>
    string GetRandomPetId()
    {
        // Get random pet from the last pet in the randomized pet list
        if (_shuffledPetIds.Count == 0)
        {
            InitRandomPetList();
        }
        
        string randomPetId = null;
        if (_shuffledPetIds.Count > 0)
        {
            var lastIndex = _shuffledPetIds.Count - 1;
            randomPetId = _shuffledPetIds[lastIndex];
            _shuffledPetIds.RemoveAt(lastIndex);
        }
        
        return randomPetId;
    }

    void InstantiatePet(string petId)
    {
        // If GetUserPet gives null, any random user pet is used instead; if there is none, nothing
        // spawns and no wash state starts.
        PetDefinition petDef = Managers.PetBuilder.GetUserPet(petId);
        if (petDef == null)
        {
            petDef = Managers.PetBuilder.GetRandomUserPet();
            if (petDef == null)
            {
                return;
            }
        }

        // disable placeholder character for pet 
        var petPlaceholder = PetContainer.GetComponentInChildren<Character>();
        // A Character already under the container is hidden, so only the spawned pet shows.
        if (petPlaceholder != null)
        {
            petPlaceholder.gameObject.SetActive(false);
        }

        // The callback runs once the pet instance exists; all pet references and the INTRO state
        // are set only there.
        var petObject = Managers.PetBuilder.InstantiatePet(petDef, PetContainer, new Vector3(5.0f, 0.0f, 0.0f),
            delegate (GameObject petInstance)
                {
                    if (petInstance != null)
                    {
                        _petCharacter = petInstance.GetComponent<Character>();
                        if (_petCharacter == null)
                        {
                            Debug.LogErrorFormat("No Character found for petId = {0}!", petId);
                        }

                        _petBase = petInstance.GetComponent<PetBase>();
                        if (_petBase == null)
                        {
                            Debug.LogErrorFormat("No PetBase found for petId = {0}!", petId);
                        }

                        _headLook = petInstance.GetComponent<HeadLookController>();

                        // remove accessories
                        _petBase.RemoveAccessoriesOfType(AccessoryType.HEAD);
                        // Head, face, chest, back and costume accessories are stripped before
                        // washing.
                        _petBase.RemoveAccessoriesOfType(AccessoryType.FACE);
                        _petBase.RemoveAccessoriesOfType(AccessoryType.CHEST);
                        _petBase.RemoveAccessoriesOfType(AccessoryType.BACK);
                        _petBase.RemoveAccessoriesOfType(AccessoryType.COSTUME);
                        // Dirt and effects need _petBase. INTRO must come last, because IntroAnim
                        // reads _petCharacter.
                        InitializeSchmutz();
                        InitializePetEffects();

                        StartState(WashState.INTRO);
                    }
                }
            );
    }

    /// <summary>
    /// Effects are parented to the HAT socket so they follow the pet; without that socket no
    /// effects root exists.
    /// </summary>
    void InitializePetEffects()
    {
        if (_petBase != null && PetEffectsPrefab != null)
        {
            var hatTransform = _petBase.GetSocketTransform(PetSocket.HAT);
            if (hatTransform != null)
            {
                var eff = Instantiate(PetEffectsPrefab, hatTransform);
                _petEffectsRoot = eff.GetComponent<WashPetEffectsRoot>();
            }
        }
    }

    void InitializeSchmutz()
    {
        if (SchmutzTextures == null || SchmutzTextures.Count == 0)
        {
            return;
        }

        // Random.Range with int arguments excludes the maximum, so index stays within 0 to Count -
        // 1.
        var index = UnityEngine.Random.Range(0, SchmutzTextures.Count);
        var tex = SchmutzTextures[index];

        if (_petBase != null)
        {
            _petBase.SetMaterialOverlayTexture(PetMaterialType.HEAD, tex);
            _petBase.SetMaterialOverlayTexture(PetMaterialType.BODY, tex);
        }
    }

    void ClearPet()
    {
        // Destroying the pet object also destroys the request bubble parented under it; every
        // reference is then dropped so later calls see no pet.
        Destroy(_petCharacter.gameObject);
        _petId = null;
        _petCharacter = null;
        _petBase = null;
        _headLook = null;
        _petEffectsRoot = null;
    }

    /// <summary>
    /// Called at the end of the outro: removes the washed pet, broadcasts PetWashReset, then draws
    /// the next pet, whose spawn restarts the flow at INTRO.
    /// </summary>
    void Reset()
    {
        ClearPet();

        Signal.Send(SignalType.PetWashReset);

        _petId = GetRandomPetId();
        InstantiatePet(_petId);
    }

    protected override void Enter()
    {
        Entered(true);

        Managers.SoundManager.PlaySound(SoundId.PetWash_Ambience);
        // The intro sound plays one second after the ambience starts.
        StartCoroutine(DelayPlaySound(1f, SoundId.PetWash_Intro));

        // Starts the onboarding chain: the soap prompt appears after 10 s unless the soap is
        // dragged first.
        StartOnboardingDelayPrompt(10.0f, PetWashOnboardingStep.DragSoap);
    }

    protected override void Exit(bool back)
    {
        // Tells the destination which pet was just washed.
        Managers.LocationManager.SetDestinationData("FocusPet", _petId);

        // Stops any running wait, intro or outro tween; StartState and CompleteState also ignore
        // calls once the location is exiting or inactive.
        if (_waitTween != null)
        {
            _waitTween.Kill();
            _waitTween = null;
        }

        if (_introTween != null)
        {
            _introTween.Kill();
            _introTween = null;
        }

        if (_outroTween != null)
        {
            _outroTween.Kill();
            _outroTween = null;
        }

        Managers.SoundManager.StopSounds(SoundId.PetWash_Ambience);

        Exited(true);
    }

    /// <summary>
    /// The return scene; InitRandomPetList also uses it as the habitat to draw pets from.
    /// </summary>
    public override string Parent
    {
        get
        {
            return _returnScene;
        }
    }

    /// <summary>
    /// Ignores drags during the intro and the celebration. Otherwise it raycasts the touch against
    /// the EnvObject layer and hands the drag to a WashItem on the hit object, passing both the
    /// screen position and the world hit point.
    /// </summary>
    public void OnDragStart(Vector3 position)
    {
        // ignore inputs for this cases:
        if (_washState == WashState.INTRO ||
            _washState == WashState.CELEBRATE)
        {
            return;
        }

        Vector3 hitPosition;
        var dragged = CheckTouch(position, _envObjectMask, out hitPosition);
        if (dragged == null)
        {
            return;
        }

        // A hit without a WashItem leaves _draggedItem null, so the updates and the end of that
        // drag are ignored.
        _draggedItem = dragged.GetComponent<WashItem>();
        if (_draggedItem != null)
        {
            _draggedItem.DragStart(position, hitPosition);

            // tutorial events for dragged item:
            var soap = _draggedItem.GetComponent<WashSoap>();
            // The first drag of the soap, spout or fan lever marks that onboarding step done; the
            // soap and spout steps then schedule the next prompt 10 s later.
            if (soap != null) {
                StopOnboardingPrompt(PetWashOnboardingStep.DragSoap);
            }
            else {
                var spout = _draggedItem.GetComponent<WashSpout>();
                if (spout != null) {
                    StopOnboardingPrompt(PetWashOnboardingStep.DragWater);
                }
                else {
                    var fan = _draggedItem.GetComponent<WashFanLever>();
                    if (fan != null) {
                        StopOnboardingPrompt(PetWashOnboardingStep.SlideFan, false);
                    }
                }
            }
        }
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        // The implicit bool test of a Unity object is false both for null and for a destroyed
        // item.
        if (_draggedItem) { _draggedItem.DragUpdate(position); }
    }

    public void OnDragEnd(Vector3 position)
    {
        if (_draggedItem)
        {
            _draggedItem.DragEnd(position);
            _draggedItem = null;
        }
    }

    /// <summary>
    /// Casts up to 50 units from the camera; returns the hit object and its world point, or null
    /// and Vector3.zero on a miss.
    /// </summary>
    GameObject CheckTouch(Vector3 position, int mask, out Vector3 hitPosition)
    {
        var ray = Cam.ScreenPointToRay(position);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo, 50f, mask))
        {
            var dragged = hitInfo.transform.gameObject;
            hitPosition = hitInfo.point;
            return dragged;
        }

        hitPosition = Vector3.zero;
        return null;
    }

    /// <summary>
    /// Same 50 unit camera ray, but against the EnvWall layer only, returning the full hit info.
    /// </summary>
    public bool DragWallCast(Vector3 position, out RaycastHit hitInfo)
    {
        var ray = Cam.ScreenPointToRay(position);
        return Physics.Raycast(ray, out hitInfo, 50f, _envWallMask);
    }

    IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);

        Managers.SoundManager.PlaySound(sfx);

        yield break;
    }

    void Start()
    {

    }

    void Update()
    {
        // Eases the head-look effect toward its target at speed 0.4 each frame. When the effect
        // falls below 0.01, as it does after DisableHeadLook sets the target to 0, the controller
        // is switched off and its target cleared. The test runs right after each step, so a blend
        // starting from 0 has to pass 0.01 on its first frame to stay on.
        if (_headLookEnabled && _headLook != null)
        {
            // slowly blend head look in and out            
            var speed = 0.4f;
            _headLook.effect = MathUtils.SmoothedFloat(_headLook.effect, _headLookStrengthTarget, speed, Time.deltaTime);
            if (_headLook.effect < 0.01f)
            {
                _headLookEnabled = false;
                _headLook.enabled = false;
                _headLook.effect = 0f;
                _headLook.targetTransform = null;
            }
        }
    }

    public Character GetPet()
    {
        return _petCharacter;
    }

    public void TriggerPetAnimation(string anim)
    {
        if (_petCharacter != null)
        {
            _petCharacter.AnimationController.GoToState(anim);
        }
    }

    /// <summary>
    /// Turns the controller on at once and sets the target strength; Update blends the effect
    /// toward it.
    /// </summary>
    public void EnableHeadLook(Transform target, float strength)
    {
        if (_headLook != null)
        {
            _headLookEnabled = true;
            _headLook.targetTransform = target;
            _headLook.enabled = true;
            _headLookStrengthTarget = strength;
        }
    }

    /// <summary>
    /// Only lowers the target; Update then fades the effect out and disables the controller.
    /// </summary>
    public void DisableHeadLook()
    {
        if (_headLook != null)
        {
            _headLookStrengthTarget = 0f;
        }
    }

    /// <summary>
    /// These queries and setters forward to the effects root and report false or 0 when there is
    /// none.
    /// </summary>
    public bool SudsActive()
    {
        if (_petEffectsRoot != null)
        {
            return _petEffectsRoot.SudsActive();
        }
        return false;
    }

    public int SudsCount()
    {
        if (_petEffectsRoot != null)
        {
            return _petEffectsRoot.SudsCount();
        }
        return 0;
    }

    public bool DripsActive()
    {
        if (_petEffectsRoot != null)
        {
            return _petEffectsRoot.DripsActive();
        }
        return false;
    }

    public bool DryingDripsActive()
    {
        if (_petEffectsRoot != null)
        {
            return _petEffectsRoot.DryingDripsActive();
        }
        return false;
    }

    public void EnableDrips(bool enabled)
    {
        if (_petEffectsRoot != null)
        {
            _petEffectsRoot.EnableDripEffects(enabled);
        }
    }

    public void EnableDryingDrips(bool enabled)
    {
        if (_petEffectsRoot != null)
        {
            _petEffectsRoot.EnableDryingDripEffects(enabled);
        }
    }

    /// <summary>
    /// Applies the same fade value to the head and body overlays, the two that InitializeSchmutz
    /// textures.
    /// </summary>
    public void SetSchmutzFade(float fadePercent)
    {
        if (_petBase != null)
        {
            _petBase.SetMaterialOverlayFade(PetMaterialType.HEAD, fadePercent);
            _petBase.SetMaterialOverlayFade(PetMaterialType.BODY, fadePercent);
        }
    }

    public WashState GetWashState()
    {
        return _washState;
    }

    /// <summary>
    /// Each OnDid call advances only from its own state, so repeated or out-of-order calls are
    /// ignored.
    /// </summary>
    public void OnDidSoap()
    {
        if (_washState == WashState.NEED_SOAP)
        {
            CompleteState(_washState);
        }
    }

    public void OnDidRinse()
    {
        if (_washState == WashState.NEED_RINSE)
        {
            CompleteState(_washState);
        }
    }

    public void OnDidDry()
    {
        if (_washState == WashState.NEED_DRY)
        {
            CompleteState(_washState);
        }
    }

    /// <summary>
    /// Sets _washState before dispatching, so the Start method and anything it calls see the new
    /// state. Does nothing while the location is inactive or exiting, which keeps late tween
    /// callbacks from restarting the flow.
    /// </summary>
    void StartState(WashState state)
    {
        if (_state.Is(LocationState.Inactive) ||
            _state.Is(LocationState.Exiting))
        {
            return;
        }

        _washState = state;
        switch (state)
        {
            case WashState.INTRO:
                StartIntro();
                break;

            case WashState.NEED_SOAP:
                StartSoap();
                break;

            case WashState.NEED_RINSE:
                StartRinse();
                break;

            case WashState.NEED_DRY:
                StartDry();
                break;

            case WashState.CELEBRATE:
                StartCelebrate();
                break;
        }
    }

    /// <summary>
    /// Each Complete method ends in the next StartState, so this call drives the whole chain; it
    /// has the same inactive and exiting guard.
    /// </summary>
    void CompleteState(WashState state)
    {
        if (_state.Is(LocationState.Inactive) ||
            _state.Is(LocationState.Exiting))
        {
            return;
        }

        switch (state)
        {
            case WashState.INTRO:
                CompleteIntro();
                break;

            case WashState.NEED_SOAP:
                CompleteSoap();
                break;

            case WashState.NEED_RINSE:
                CompleteRinse();
                break;

            case WashState.NEED_DRY:
                CompleteDry();
                break;

            case WashState.CELEBRATE:
                CompleteCelebrate();
                break;
        }
    }

    void ShowRequest(WashState state)
    {
        // Only the three work steps get a bubble.
        if (state != WashState.NEED_SOAP && state != WashState.NEED_RINSE && state != WashState.NEED_DRY)
        {
            return;
        }

        // Guards the cast index; RequestIcons needs at least three entries.
        if (RequestIcons == null || RequestIcons.Count < 3 || (int) state < 0 || (int) state >= 3)
        {
            return;
        }

        var icon = RequestIcons[(int)state];

        // The bubble is parented to the pet, so it is destroyed along with it; the instance field
        // is overwritten for each step.
        var bubbleInstance = Instantiate(_requestBubblePrefab, _petCharacter.transform);
        _requestBubbleInstance = bubbleInstance.GetComponent<RequestBubble>();

        var pb = _petCharacter.GetComponent<PetBase>();
        if (_requestBubbleInstance != null && pb != null)
        {
            _requestBubbleInstance.SmoothFactor = 0.8f;
            _requestBubbleInstance.Offset = new Vector3(0.65f, 0.5f, -0.75f);
            // Anchored to the HAT socket with the offset and smoothing set above.
            _requestBubbleInstance.Init(pb.GetSocketTransform(PetSocket.HAT), 0.9f);
            
            var iconScale = 1f;
            _requestBubbleInstance.SetIcon(icon, RequestColor, iconScale);
            _requestBubbleInstance.SetIcon2(icon, RequestColor2, iconScale);
            
            var iconMaskOffset = new Vector3(0f, -0.4f, 0f);
            // Only the second icon is masked; the mask is shifted 0.4 down and driven by
            // UpdateProgress, starting at 0.
            _requestBubbleInstance.SetIconMask(RequestIconMask, maskIcon: false, maskIcon2: true, scale: iconScale, maskProgressOffset: iconMaskOffset);
            _requestBubbleInstance.UpdateProgress(0f);
            
            var bubbleRiseTime = 1f;
            _requestBubbleInstance.ShowBubble(bubbleRiseTime);
        }
    }

    void HideRequest()
    {
        if (_requestBubbleInstance != null)
        {
            var bubbleFallTime = 0f;
            _requestBubbleInstance.HideBubble(bubbleFallTime);
        }
    }

    /// <summary>
    /// Forwards progress to the current bubble. At 1 or more it swaps in the completion icon,
    /// clears the second icon and the mask, bounces the icon and plays the objective sound. The
    /// sprite check keeps this to once per bubble, even when full progress is reported repeatedly.
    /// </summary>
    public void UpdateRequestProgress(float percent)
    {
        if (_requestBubbleInstance != null)
        {
            _requestBubbleInstance.UpdateProgress(percent);

            if (percent >= 1.0f)
            {
                if (_requestBubbleInstance.IconRenderer.sprite != RequestIconComplete)
                {
                    _requestBubbleInstance.SetIcon(RequestIconComplete, RequestColor2);
                    _requestBubbleInstance.SetIcon2(null, RequestColor2);
                    _requestBubbleInstance.SetIconMask(null, false, false);
                    _requestBubbleInstance.BounceIcon();

                    Managers.SoundManager.PlaySound(SoundId.General_ObjectiveComplete);
                }
            }
        }
    }

    void StartIntro()
    {
        IntroAnim();
    }

    void StartSoap()
    {
        ShowRequest(_washState);
    }

    void StartRinse()
    {
        ShowRequest(_washState);
    }

    void StartDry()
    {
        ShowRequest(_washState);
    }

    void StartCelebrate()
    {
        // The spin sound, celebration animation and effect all start together.
        Managers.SoundManager.PlaySound(SoundId.PetWash_AllCleanSpin);

        TriggerPetAnimation(AnimNames.PET_GroomCelebrate);
        CelebrationEffect.SetActive(true);

        // use a tween as a timer:
        if (_waitTween != null)
        {
            // A previous wait tween is killed, so only one timer drives the celebration.
            _waitTween.Kill();
            _waitTween = null;
        }

        var waitTime = 3f;

        _waitTween = RedTween.CreateSet("CelebrateWait");

        // Both waits are added to track 0, which runs its steps in sequence like the intro's track
        // 1. The dust reward therefore comes at 3 s and the state completes at 6 s.
        _waitTween.Track(0, true).AddWait(waitTime, ()=>
        {
            Managers.RewardManager.AddCreativityDust(CreativityRewardSize.Small, null);
        });

        _waitTween.Track(0, true).AddWait(waitTime, ()=>
        {
            // Leads to CompleteCelebrate and the outro.
            CompleteState(WashState.CELEBRATE);
            _waitTween = null;
        });

        _waitTween.Play();

        // The outro sound starts 1 s into the celebration.
        StartCoroutine(DelayPlaySound(1f, SoundId.PetWash_Outro));
    }

    void CompleteIntro()
    {
        StartState(WashState.NEED_SOAP);
    }

    /// <summary>
    /// Each completion plays a pet reaction where one is set, hides the finished request, then
    /// starts the next step.
    /// </summary>
    void CompleteSoap()
    {
        TriggerPetAnimation(AnimNames.PET_React);
        HideRequest();

        StartState(WashState.NEED_RINSE);
    }

    void CompleteRinse()
    {
        TriggerPetAnimation(AnimNames.PET_GroomShake);
        HideRequest();

        StartState(WashState.NEED_DRY);
    }

    void CompleteDry()
    {
        HideRequest();

        StartState(WashState.CELEBRATE);
    }

    /// <summary>
    /// Turns off the effect and starts the walk-out; the next pet is spawned when the outro ends.
    /// </summary>
    void CompleteCelebrate()
    {
        CelebrationEffect.SetActive(false);
        OutroAnim();
    }

    /// <summary>
    /// Walks the pet in over 2 s. It starts at the container minus (12, 0, 6), 2 units lower, and
    /// track 0 moves it by (12, 0, 6). Track 1 waits 1 s, hops up 4 and then down 2 over 0.25 s
    /// each, and turns to 180 degrees over 0.5 s, also 2 s in total. The height therefore goes -2,
    /// +2, 0, and the pet ends at the container.
    /// </summary>
    void IntroAnim()
    {
        if (_petCharacter == null)
        {
            return;
        }

        var petStartOffset = new Vector3(12f, 0f, 6f);
        var hoverHeight = new Vector3(0f, 2f, 0f);

        var target = PetContainer.transform.position;
        target = target - petStartOffset - hoverHeight;
        _petCharacter.transform.position = target;

        var turnDir = new Vector3(1f, 0f, 0.2f);
        // Faces along (1, 0, 0.2) while walking in.
        _petCharacter.transform.rotation = Quaternion.LookRotation(turnDir, Vector3.up);

        _petCharacter.AnimationController.GoToState(AnimNames.GENERIC_Moving);
        _petCharacter.AnimationController.UpdateLiveParam("Speed", 1.5f);

        float time = 2f;

        if (_introTween != null)
        {
            _introTween.Kill();
            _introTween = null;
        }

        _introTween = RedTween.CreateSet("WashIntro");

        _introTween.Track(0, true).AddMoveBy(_petCharacter.gameObject, petStartOffset, time, EaseType.Linear);

        _introTween.Track(1, true).AddWait(0.5f * time, () =>
        {
            // Halfway in, the pet reacts; the shadow manager is initialized before its first fade.
            _petCharacter.AnimationController.GoToState(AnimNames.PET_React);
            _petCharacter.DragEnvObject.ShadowManager.Initialize();
            _petCharacter.DragEnvObject.ShadowManager.FadeShadow(false, 0.125f * time);
        });

        _introTween.Track(1, true).AddMoveBy(_petCharacter.gameObject, 2f * hoverHeight, 0.125f * time, EaseType.EaseOutCubic);
        _introTween.Track(1, true).AddMoveBy(_petCharacter.gameObject, -1f * hoverHeight, 0.125f * time, EaseType.EaseInCubic);
        _introTween.Track(1, true).AddWait(0f, () =>
        {
            _petCharacter.DragEnvObject.ShadowManager.FadeShadow(true, 0.125f * time);
            _petCharacter.AnimationController.GoToState(AnimNames.GENERIC_Moving);
        });

        _introTween.Track(1, true).AddRotateTo(_petCharacter.gameObject, new Vector3(0f, 180f, 0f), 0.25f * time, EaseType.EaseInQuart);

        // Snaps the pet to its local origin and identity rotation so eased moves leave no drift,
        // then completes INTRO, which starts NEED_SOAP.
        _introTween.SetEndAction(()=>
        {
            _petCharacter.transform.localPosition = Vector3.zero;
            _petCharacter.transform.localRotation = Quaternion.identity;
            _petCharacter.AnimationController.GoToState(AnimNames.GENERIC_Idle);
            CompleteState(_washState);

            _introTween = null;
        });

        _introTween.Play();
    }

    /// <summary>
    /// Walks the pet out by (12, 0, -6) over 2 s. Track 1 turns it to face (1, 0, -0.5) over 1 s.
    /// Track 2 waits 0.4 s, then hops up 2 and down 4 over 0.25 s each, so the pet ends 2 units
    /// lower. The end action calls Reset, which destroys the pet and spawns the next.
    /// </summary>
    void OutroAnim()
    {
        if (_petCharacter == null)
        {
            return;
        }

        var offset = new Vector3(12f, 0f, -6f);
        var hoverHeight = new Vector3(0f, 2f, 0f);

        // Rotation is slerped from the pose at the start, captured here for the step function.
        var startRot = _petCharacter.transform.rotation;
        var trn = new Vector3(1f, 0f, -0.5f);
        var endRot = Quaternion.LookRotation(trn, Vector3.up);

        _petCharacter.AnimationController.GoToState(AnimNames.GENERIC_Moving);
        _petCharacter.AnimationController.UpdateLiveParam("Speed", 1.5f);

        float time = 2f;

        if (_outroTween != null)
        {
            _outroTween.Kill();
            _outroTween = null;
        }

        _outroTween = RedTween.CreateSet("WashOutro");

        _outroTween.Track(0, true).AddMoveBy(_petCharacter.gameObject, offset, time, EaseType.Linear);

        _outroTween.Track(1, true).AddStepFunction((percent) =>
        {
            _petCharacter.transform.rotation = Quaternion.Slerp(startRot, endRot, percent);
        }, 0.5f * time, EaseType.EaseOutQuart);

        _outroTween.Track(2, true).AddWait(0.2f * time, () =>
        {
            _petCharacter.AnimationController.GoToState(AnimNames.PET_React);
            _petCharacter.DragEnvObject.ShadowManager.Initialize();
            _petCharacter.DragEnvObject.ShadowManager.FadeShadow(false, 0.125f * time);
        });

        _outroTween.Track(2, true).AddMoveBy(_petCharacter.gameObject, 1f * hoverHeight, 0.125f * time, EaseType.EaseOutCubic);
        _outroTween.Track(2, true).AddMoveBy(_petCharacter.gameObject, -2f * hoverHeight, 0.125f * time, EaseType.EaseInCubic);
        _outroTween.Track(2, true).AddWait(0f, () =>
        {
            _petCharacter.DragEnvObject.ShadowManager.FadeShadow(true, 0.125f * time);
            _petCharacter.AnimationController.GoToState(AnimNames.GENERIC_Moving);
        });

        _outroTween.SetEndAction(() =>
        {
            _petCharacter.AnimationController.GoToState(AnimNames.GENERIC_Idle);
            Reset();

            _outroTween = null;
        });

        _outroTween.Play();
    }

    /// <summary>
    /// Cancels any pending prompt for the step without marking it played, then starts a new delayed
    /// prompt and keeps its handle for cancelling.
    /// </summary>
    void StartOnboardingDelayPrompt(float time, PetWashOnboardingStep step)
    {
        StopOnboardingPrompt(step, true);
        switch(step) {
            case PetWashOnboardingStep.DragSoap:
                _promptDragSoap = ShowOnboardingStep(step, delay: time);
                StartCoroutine(_promptDragSoap);
                break;
            case PetWashOnboardingStep.DragWater:
                _promptDragWater = ShowOnboardingStep(step, delay: time);
                StartCoroutine(_promptDragWater);
                break;
            case PetWashOnboardingStep.SlideFan:
                _promptSlideFan = ShowOnboardingStep(step, delay: time);
                StartCoroutine(_promptSlideFan);
                break;
        }
    }

    /// <summary>
    /// Cancels the step's pending prompt only if the step is not yet played. A normal stop marks
    /// the step played and, for soap and water, schedules the next step after 10 s; a forced stop
    /// only cancels. It always stops any gesture the onboarding manager is playing.
    /// </summary>
    void StopOnboardingPrompt(PetWashOnboardingStep step, bool forceStop = false)
    {
        switch(step) {
            case PetWashOnboardingStep.DragSoap:
                if (!_playedDragSoap) {
                    if (_promptDragSoap != null) {
                        StopCoroutine(_promptDragSoap);
                        _promptDragSoap = null;
                    }
                    if (!forceStop) {
                        _playedDragSoap = true;
                        StartOnboardingDelayPrompt(10f, PetWashOnboardingStep.DragWater);
                    }
                }
                break;
            case PetWashOnboardingStep.DragWater:
                if (!_playedDragWater) {
                    if (_promptDragWater != null) {
                        StopCoroutine(_promptDragWater);
                        _promptDragWater = null;
                    }
                    if (!forceStop) {
                        _playedDragWater = true;
                        StartOnboardingDelayPrompt(10f, PetWashOnboardingStep.SlideFan);
                    }
                }
                break;
            case PetWashOnboardingStep.SlideFan:
                if (!_playedSlideFan) {
                    if (_promptSlideFan != null) {
                        StopCoroutine(_promptSlideFan);
                        _promptSlideFan = null;
                    }
                    if (!forceStop) {
                        _playedSlideFan = true;
                    }
                }
                break;
        }
        Managers.OnboardingManager.Stop();
    }

    /// <summary>
    /// After the delay, plays the step sound with index 0, 1 or 2 and shows a drag gesture. The
    /// gesture runs from the soap or spout to the pet's GLASSES socket, or from the fan lever 2.5
    /// units straight up.
    /// </summary>
    IEnumerator ShowOnboardingStep(PetWashOnboardingStep step, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        switch (step) {
            case PetWashOnboardingStep.DragSoap:
                Managers.SoundManager.PlaySound(SoundId.PetWash_Step, 0);
                var firstPoint = Soap.transform.position;
                var secondPoint = _petBase.GetSocketTransform(PetSocket.GLASSES).position;
                Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] {firstPoint, secondPoint}, time: 0.75f, delay: 0.5f));
                break;

            case PetWashOnboardingStep.DragWater:
                Managers.SoundManager.PlaySound(SoundId.PetWash_Step, 1);
                // firstPoint and secondPoint are declared in the first case; switch sections share
                // one scope, so later cases reuse them.
                firstPoint = Spout.transform.position;
                secondPoint = _petBase.GetSocketTransform(PetSocket.GLASSES).position;
                Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { firstPoint, secondPoint }, time: 0.75f, delay: 0.5f));
                break;

            case PetWashOnboardingStep.SlideFan:
                Managers.SoundManager.PlaySound(SoundId.PetWash_Step, 2);
                firstPoint = FanLever.transform.position;
                secondPoint = firstPoint + Vector3.up * 2.5f;
                Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { firstPoint, secondPoint }, time: 0.75f, delay: 0.5f));
                break;
            default:
                break;
        }
    }
}
