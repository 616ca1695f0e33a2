/*
 * Runs the pet feeding scene: the player taps treat buttons to drop treats, drags them to a flavor
 * sprayer and tosses them at the pet, which chomps whatever sits in its mouth trigger and reacts
 * to whether the shape and flavor match its two requests. Initialize reads saved state and
 * registers input, then InitializeAsync loads inventory, fills the buttons, finds or builds the
 * pet and loads the request bubbles before Enter starts the first round. OnDown, OnUp and the drag
 * callbacks share _clickButton, _treat, _dragging and the velocity buffer. TriggerInterest and
 * TriggerChomp are the public entry points for pet reactions; ChompCoroutine eats, reacts and, on
 * a full match, ResetRequests advances the round. A chain of delayed onboarding prompts follows
 * the player's first tap, spray and feed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameTools;
using Red;

public class PetFeedLocation : LocationController, InputInterfaces.IDownListener, InputInterfaces.IUpListener, InputInterfaces.IDragListener
{
    [Header("Editor:")]
    public bool EditorTestOnboarding = false;

    [Header("Settings:")]
    public Camera Cam = null;
    public Transform DragWall = null;
    public Transform TreatSpawn = null;
    public Transform TreatsContainer = null;
    /// <summary>
    /// Buttons are filled in list order by LoadDispenser, so index i here matches index i in
    /// _treatOptions.
    /// </summary>
    public List<TreatActionButton> TreatButtons = null;
    public Transform PetContainer = null;
    public TreatTrigger ChompTrigger;
    public GameObject ChewFX;
    public GameObject TreatEatenFX;
    public FlavorDispenser Flavor;
    public TreatTrigger FlavorTargetArea;
    public Transform LookTarget;
    public GameObject Predictor;
    public TreatDispenser Treats;
    public GameObject iPhoneXFloorGuard;
    public Transform RightWall;
    public Transform LeftWall;
    public Color RequestTreatIconColor;
    public LayerMask RequestTreatBubbleLayer;
    public Transform FlavorStationPedestal;
    /// <summary>
    /// Active button count for each round, indexed by _round; SetupRound clamps each value to
    /// TreatButtons.Count.
    /// </summary>
    public int[] ButtonsPerRound;

    private string _petId;
    private Character _pet;
    /// <summary>
    /// Treat ids in the same order as TreatButtons; PickRequests draws the requested treat only
    /// from the first _roundButtonCount entries, which are the visible buttons.
    /// </summary>
    private List<string> _treatOptions = new List<string>();
    /// <summary>
    /// Every treat spawned by SpawnTreat; destroyed entries stay in the list and are skipped by the
    /// onboarding search through Unity's null check.
    /// </summary>
    private List<PetTreat> _treats = new List<PetTreat>();
    /// <summary>
    /// Treats eaten in the current chomp; they are deactivated at once but kept until TreatReaction
    /// has read them, then destroyed by ClearEatenTreats.
    /// </summary>
    private List<PetTreat> _eatenTreats = new List<PetTreat>();
    /// <summary>
    /// The treat last grabbed by OnDragStart; it stays set after release and is still used by the
    /// chomp checks.
    /// </summary>
    private PetTreat _treat;
    /// <summary>
    /// Starts at 8 but is overwritten by SetupRound before any request is picked.
    /// </summary>
    private int _roundButtonCount = 8;
    private HeadLookController _headLook;
    private bool _dragging;
    private Vector3 _lastDragVelocity;
    /// <summary>
    /// Holds recent drag deltas (capacity 5); OnDragEnd averages them into the throw velocity.
    /// </summary>
    private RingBuffer<Vector3> _velocityBuffer;
    /// <summary>
    /// Screen position of the last button press, used to cancel the press once a drag moves too
    /// far.
    /// </summary>
    private Vector3 _touchPosition;
    /// <summary>
    /// Button pressed in OnDown and not yet released; OnUp fires its action, OnDragUpdate can
    /// cancel it.
    /// </summary>
    private TreatActionButton _clickButton;
    private PetTreat _petTreatTarget;
    private List<Red.RedTween.Set> _animateButtons = new List<Red.RedTween.Set>();
    private Red.RedTween.Set _lookEnableAnim = null;
    private Red.RedTween.Set _lookDisableAnim = null;
    /// <summary>
    /// Non-null while a chomp runs, which blocks new chomps and new look targets.
    /// </summary>
    private Coroutine _chompCoroutine = null;
    /// <summary>
    /// Rigidbody of the picked-up treat, read by Update and ReleaseTreat for the landing
    /// prediction.
    /// </summary>
    private Rigidbody _body;
    /// <summary>
    /// True during the 1.75 s after a throw while the Predictor follows the treat's predicted
    /// position.
    /// </summary>
    private bool _checkChomp = false;
    /// <summary>
    /// Previous eased value seen by StepRotate, so each step rotates by the change only.
    /// </summary>
    private float _lastVal;
    private string _flavorRequest;
    private string _treatRequest;
    private RequestBubble _flavorBubble;
    private RequestBubble _treatBubble;
    private string _returnScene;
    /// <summary>
    /// Each prompt coroutine is kept so it can be stopped; the matching flag marks the step as
    /// completed in this scene.
    /// </summary>
    private IEnumerator _promptTapForTreat = null;
    private bool _playedTapForTreat = false;
    private IEnumerator _promptDragAndTapSpray = null;
    private bool _playedDragAndTapSpray = false;
    private IEnumerator _promptDragTreatToFeed = null;
    private bool _playedDragTreatToFeed = false;

    /// <summary>
    /// The scene to go back to: the saved ReturnLocation, or HabitatBeach when none was stored.
    /// </summary>
    public override string Parent { 
        get
        {
            return _returnScene;
        }
    }

    /// <summary>
    /// Sets a stronger gravity for the whole physics scene, reads the pet id and return scene saved
    /// under DEST, starts async loading and registers input; Terminate removes the same three
    /// listeners.
    /// </summary>
    protected override void Initialize()
    {
        // Physics.gravity is global, so this affects every rigidbody while the scene runs; Predict
        // reads it too.
        Physics.gravity = new Vector3(0, -50, 0);
        _saveState.GetString(DEST, "PetId", ref _petId);
        _saveState.GetString(DEST, "ReturnLocation", ref _returnScene);
        if (string.IsNullOrEmpty(_returnScene))
        {
            _returnScene = "HabitatBeach";
        }
        StartCoroutine(InitializeAsync());
        ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);
        // Created here before any drag can arrive, since OnDragStart clears it and OnDragUpdate
        // adds to it.
        _velocityBuffer = new RingBuffer<Vector3>(5);

        // The offsets below are relative moves, so this must run only once per scene load or the
        // dispensers drift further.
        InitForScreenSize();
    }

    /// <summary>
    /// Widens the play area on phone and tall screen aspects by moving the dispensers outward and
    /// pushing the side walls to x = ±9.5 or ±10; the X layout also turns on an extra floor guard.
    /// </summary>
    public void InitForScreenSize()
    {
        if (Managers.Game.ScreenType == ScreenAspectType.Phone)
        {
            // Transform.Translate moves in the object's own space by default, so the shift follows
            // the dispenser's rotation.
            Treats.gameObject.transform.Translate(new Vector3(-0.8f, 0, 0));
            Flavor.gameObject.transform.Translate(new Vector3(1.0f, 0, 0));
            RightWall.localPosition = new Vector3(9.5f, 0, 1);
            LeftWall.localPosition = new Vector3(-9.5f, 0, 1);
        }

        if (Managers.Game.ScreenType == ScreenAspectType.X)
        {
            Treats.gameObject.transform.Translate(new Vector3(-1, 0, 0));
            Flavor.gameObject.transform.Translate(new Vector3(1.5f, 0, 0));
            RightWall.localPosition = new Vector3(10, 0, 1);
            LeftWall.localPosition = new Vector3(-10, 0, 1);
            iPhoneXFloorGuard.SetActive(true);
        }
    }

    /// <summary>
    /// Loads the three inventory types in parallel and waits for all of them, because LoadDispenser
    /// and the request bubbles read treat and flavor items.
    /// </summary>
    protected override IEnumerator InitializeAsync()
    {
        CoroutineJoin join = new CoroutineJoin(this);

        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetTreat));
        join.StartSubtask(Managers.Inventory.LoadType(InvType.PetTreatFlavor));
        yield return join.WaitForAll();

        LoadDispenser();

        Flavor.Initialize();

        // A pet placed in the scene is used only when no pet id was saved; with an id it is hidden
        // and the user's pet is built in its place below.
        if (PetContainer != null)
        {
            var foundPet = PetContainer.GetComponentInChildren<Character>(true);
            if (foundPet != null)
            {
                if (string.IsNullOrEmpty(_petId))
                {
                    foundPet.gameObject.SetActive(true);
                    _pet = foundPet;
                    _headLook = _pet.GetComponent<HeadLookController>();
                }
                else
                {
                    foundPet.gameObject.SetActive(false);
                }
            }
        }
        // Runs even without an id, relying on GetUserPet returning null so the scene pet is kept.
        InstantiatePet(_petId);

        bool requestBubblesLoaded = false;
        // The bubbles need _pet and its PetBase sockets, so this comes after the pet is set; the
        // flag is raised by the load callback and polled by WaitUntil.
        LoadRequestBubbles(delegate ()
        {
            requestBubblesLoaded = true;
        });
        yield return new WaitUntil(delegate ()
        {
            return requestBubblesLoaded;
        });

        if (Application.isEditor)
        {
            // If we are testing so that we can use the editor to jump straight to this level,
            //  then go load the pet's audio manually.  Normally we would preload here,
            //   but we need this activity to jump in straight from our map screens.
            yield return Managers.SoundManager.LoadAudioBundle("audio/pets");
        }

        // Signals the base controller that setup is finished; Enter runs after this.
        InitComplete();
    }

    /// <summary>
    /// Builds the saved pet under PetContainer and takes its Character and HeadLookController; if
    /// the definition or Character is missing, _pet keeps its previous value.
    /// </summary>
    private void InstantiatePet(string petId)
    {
        PetDefinition petDef = Managers.PetBuilder.GetUserPet(petId);
        if (petDef == null)
        {
            return;
        }

        GameObject pet = Managers.PetBuilder.InstantiatePet(petDef, PetContainer);
        if (pet != null)
        {
            _pet = pet.GetComponent<Character>();
            if (_pet == null)
            {
                Debug.LogErrorFormat("No Character found for petId = {0}!", petId);
                return;
            }
            _headLook = _pet.GetComponent<HeadLookController>();
        }
    }

    /// <summary>
    /// Input listeners are removed before the base teardown so no touch reaches this object
    /// afterwards.
    /// </summary>
    public override void Terminate()
    {
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnUp);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);

        base.Terminate();
    }

    /// <summary>
    /// SetupRound has to run before PickRequests, which reads _roundButtonCount; the container
    /// treats appear half a second later, and the first onboarding prompt waits 10 s for a tap.
    /// </summary>
    protected override void Enter()
    {
        SetupRound();
        PickRequests();
        ShowRequestBubbles();

        RedTween.Wait(0.5f, delegate ()
        {
            Treats.SpawnContainerTreats(_treatOptions);
        });

        Managers.SoundManager.PlaySound(SoundId.Feeding_DispenserFill);

        Managers.SoundManager.PlaySound(SoundId.Feeding_Intro);

        StartOnboardingDelayPrompt(10.0f, PetFeedOnboardingStep.TapForTreat);

        Entered();
    }

    /// <summary>
    /// Stops every pending timer this scene owns (next-request sequence, look fades, chomp, button
    /// pops and drop window) so none fires after leaving, and passes the pet id on as FocusPet for
    /// the next location.
    /// </summary>
    protected override void Exit(bool back)
    {
        RedTween.KillTweensWithTag("NextRequest");
        Managers.LocationManager.SetDestinationData("FocusPet", _petId);
        if (_lookEnableAnim != null)
        {
            _lookEnableAnim.Kill();
        }
        if (_lookDisableAnim != null)
        {
            _lookDisableAnim.Kill();
        }
        // Head look is forced off with zero effect, since a killed fade would otherwise leave it
        // half applied.
        if (_headLook != null)
        {
            _headLook.enabled = false;
            _headLook.effect = 0;
        }
        if (_chompCoroutine != null)
        {
            StopCoroutine(_chompCoroutine);
        }
        for (int i = 0; i < _animateButtons.Count; ++i)
        {
            if (_animateButtons[i] != null)
            {
                _animateButtons[i].Kill();
            }
        }
        _animateButtons.Clear();
        RedTween.KillTweensWithTag("drop");

        Exited();
    }

    /// <summary>
    /// Shows the first _roundButtonCount buttons and hides the rest. Example: ButtonsPerRound {3,
    /// 5, 8} with 6 buttons in round 2 gives 8, clamped to 6, so all six show.
    /// </summary>
    private void SetupRound()
    {
        _roundButtonCount = ButtonsPerRound[_round];
        _roundButtonCount = _roundButtonCount > TreatButtons.Count ? TreatButtons.Count : _roundButtonCount;

        for (int i = 0; i < TreatButtons.Count; ++i)
        {
            if (i < _roundButtonCount)
            {
                // Only buttons that were hidden get the pop-in, so buttons already shown from an
                // earlier round do not pop again.
                if (!TreatButtons[i].gameObject.activeSelf)
                {
                    AnimateButtonIn(TreatButtons[i]);
                }
                TreatButtons[i].gameObject.SetActive(true);
            }
            else
            {
                TreatButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts the button at half size and queues three scales on one track: overshoot to 1.2 over
    /// 0.25 s, back to 0.9, then settle at 1, about 0.45 s in all.
    /// </summary>
    private void AnimateButtonIn(TreatActionButton button)
    {
        button.transform.localScale = Vector3.one * 0.5f;
        RedTween.Set animSet = RedTween.CreateSet("AnimateButton", null);
        animSet.Track(0, true).AddScaleTo(button.gameObject, 1.2f, 0.25f, EaseType.EaseInBack);
        animSet.Track(0, true).AddScaleTo(button.gameObject, 0.9f, 0.1f, EaseType.EaseInBack);
        animSet.Track(0, true).AddScaleTo(button.gameObject, 1f, 0.1f, EaseType.EaseOutBack);
        animSet.Play();

        // Kept so Exit can kill any pop still playing.
        _animateButtons.Add(animSet);
    }

    private int _round = 0;
    /// <summary>
    /// Advances the round but holds at the last entry of ButtonsPerRound, so later rounds repeat
    /// the final button count.
    /// </summary>
    private void NextRound()
    {
        _round++;
        _round = _round >= ButtonsPerRound.Length ? ButtonsPerRound.Length - 1 : _round;
    }

    /// <summary>
    /// Picks a random flavor from the dispenser and a random treat among the visible buttons;
    /// Random.Range with ints excludes the upper bound, so with 5 buttons the index is 0 to 4.
    /// </summary>
    private void PickRequests()
    {
        string flavorId = Flavor.GetRandomFlavor().Id;
        _flavorRequest = flavorId;

        int treatIndex = UnityEngine.Random.Range(0, _roundButtonCount);
        string treatId = _treatOptions[treatIndex];
        _treatRequest = treatId;
    }

    /// <summary>
    /// Loads the bubble prefab once and builds a treat bubble and a flavor bubble on the pet, both
    /// anchored to the HAT socket and hidden until ShowRequestBubbles; the callback runs after both
    /// exist.
    /// </summary>
    private void LoadRequestBubbles(System.Action callback)
    {
        // Without a pet or PetBase it returns before loading, and the callback is not called.
        if (_pet == null)
        {
            return;
        }
        PetBase petBase = _pet.GetComponent<PetBase>();
        if (petBase == null)
        {
            return;
        }

        // If both bubbles already exist nothing is loaded and the callback is not called either.
        if (_treatBubble == null || _flavorBubble == null)
        {
            StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(
            "RequestBubble", false, delegate (GameObject bubblePrefab)
            {
                GameObject treatBubbleObject = GameObject.Instantiate(bubblePrefab, _pet.transform);
                _treatBubble = treatBubbleObject.GetComponent<RequestBubble>();
                if (_treatBubble != null)
                {
                    // The treat bubble is flipped, follows with smoothing 0.95 and is the only
                    // touchable one; its touch box is halved so taps must land nearer its centre.
                    _treatBubble.Flipped = true;
                    _treatBubble.SmoothFactor = 0.95f;
                    _treatBubble.Init(petBase.GetSocketTransform(PetSocket.HAT), 0.75f);
                    _treatBubble.gameObject.SetActive(false);
                    _treatBubble.SetTouchable(true);
                    BoxCollider bc = _treatBubble.TouchCollider as BoxCollider;
                    bc.size = bc.size * 0.5f;
                }

                GameObject flavorBubbleObject = GameObject.Instantiate(bubblePrefab, _pet.transform);
                _flavorBubble = flavorBubbleObject.GetComponent<RequestBubble>();
                if (_flavorBubble != null)
                {
                    // The flavor bubble is nudged by 0.1 on x and y from the prefab offset and
                    // follows a little more loosely.
                    _flavorBubble.Offset = _flavorBubble.Offset + new Vector3(0.1f, 0.1f, 0);
                    _flavorBubble.SmoothFactor = 0.9f;
                    _flavorBubble.Init(petBase.GetSocketTransform(PetSocket.HAT), 0.75f);
                    _flavorBubble.gameObject.SetActive(false);
                }

                if (callback != null)
                {
                    callback();
                }
            }));
        }
    }

    /// <summary>
    /// Tapping the treat request bubble shakes the matching dispenser button as a hint.
    /// </summary>
    private void OnTouchTreatRequest()
    {
        TreatActionButton treatButton = GetTreatButton(_treatRequest);
        if (treatButton != null)
        {
            treatButton.Shake();
        }
    }

    /// <summary>
    /// Returns the first button whose TreatId equals the id, skipping null entries, or null when
    /// none matches.
    /// </summary>
    private TreatActionButton GetTreatButton(string treatId)
    {
        TreatActionButton b = null;
        for (int i = 0; i < TreatButtons.Count; ++i)
        {
            if (TreatButtons[i] != null && TreatButtons[i].TreatId.Equals(treatId))
            {
                b = TreatButtons[i];
                break;
            }
        }
        return b;
    }

    /// <summary>
    /// Sets the treat bubble icon from the requested treat item in the fixed request color, and the
    /// flavor bubble's two icon layers from the flavor item's base and accent colors, then shows
    /// them over 0.5 s and 0.75 s.
    /// </summary>
    private void ShowRequestBubbles()
    {
        if (_treatBubble != null)
        {
            PetTreatItem petTreatItem = Managers.Inventory.GetItem<PetTreatItem>(InvType.PetTreat, _treatRequest);
            _treatBubble.SetIcon(petTreatItem != null ? petTreatItem.Icon : null, RequestTreatIconColor, 1.0f);
            float showTime = 0.5f;
            _treatBubble.ShowBubble(showTime);
        }
        if (_flavorBubble != null)
        {
            PetTreatFlavorItem petTreatFlavorItem = Managers.Inventory.GetItem<PetTreatFlavorItem>(InvType.PetTreatFlavor, _flavorRequest);
            _flavorBubble.SetIcon(petTreatFlavorItem != null ? petTreatFlavorItem.Icon : null, petTreatFlavorItem.BaseColor, 0.75f);
            _flavorBubble.SetIcon2(petTreatFlavorItem != null ? petTreatFlavorItem.Icon2 : null, petTreatFlavorItem.AccentColor, 0.75f);
            float showTime = 0.75f;
            _flavorBubble.ShowBubble(showTime);
        }
    }

    /// <summary>
    /// The treat bubble hides at once, the flavor bubble over 0.25 s.
    /// </summary>
    private void HideRequestBubbles()
    {
        if (_treatBubble != null)
        {
            float hideTime = 0f;
            _treatBubble.HideBubble(hideTime);
        }
        if (_flavorBubble != null)
        {
            float hideTime = 0.25f;
            _flavorBubble.HideBubble(hideTime);
        }
    }

    /// <summary>
    /// Runs after a fully matched meal. The three waits are queued on one track, so the creativity
    /// reward comes at 1 s, the next round with new requests at 4 s and the anticipation pose at
    /// 4.5 s; the NextRequest tag lets Exit cancel it.
    /// </summary>
    public void ResetRequests()
    {
        HideRequestBubbles();

        RedTween.Set seq = RedTween.CreateSet("NextRequest");
        seq.Track(0, true).AddWait(1f, delegate ()
        {
            Managers.RewardManager.AddCreativityDust(CreativityRewardSize.Small, null);
        });
        seq.Track(0, true).AddWait(3f, delegate ()
        {
            NextRound();
            SetupRound();
            PickRequests();
            ShowRequestBubbles();
        });
        seq.Track(0, true).AddWait(0.5f, delegate ()
        {
            _pet.AnimationController.GoToState(AnimNames.PET_Anticipation);
        });
        seq.Play();
    }

    /// <summary>
    /// Shuffles all owned treat items and gives the first TreatButtons.Count of them to the
    /// buttons, so the inventory must hold at least as many treats as there are buttons.
    /// </summary>
    private void LoadDispenser()
    {
        PetTreatItem[] items = Managers.Inventory.GetItemList<PetTreatItem>(InvType.PetTreat);
        Shuffle<PetTreatItem>(items);

        for (int i = 0; i < TreatButtons.Count; ++i)
        {
            _treatOptions.Add(items[i].Id);
            Sprite icon = items[i].Icon;
            TreatButtons[i].Initialize(icon, items[i].Id);
        }
    }

    /// <summary>
    /// Fisher–Yates shuffle in place: Next(i, Count) excludes Count, so slot i swaps with itself or
    /// a later slot. Example with 3 items: slot 0 takes one of 3, slot 1 one of 2, slot 2 keeps its
    /// own.
    /// </summary>
    public void Shuffle<T>(IList<T> list)
    {
        System.Random r = new System.Random();
        for (var i = 0; i < list.Count; i++)
        {
            int randomIndex = r.Next(i, list.Count);
            T temp = list[i];
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }

    private void Start()
    {

    }

    /// <summary>
    /// While a thrown treat is in its drop window, the Predictor is moved every frame to where the
    /// body should be 0.125 s later.
    /// </summary>
    private void Update()
    {

        if (_checkChomp)
        {
            Predictor.transform.position = Predict(_body, _body.transform.position, _body.velocity, 0.125f);
        }
    }

    /// <summary>
    /// Raycasts up to 50 units from a screen point against a layer mask and returns the hit
    /// object's component of type T, or default when nothing is hit or the object lacks it.
    /// </summary>
    private T CheckRay<T>(Vector3 pos, LayerMask mask)
    {
        Ray ray = Cam.ScreenPointToRay(pos);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 50, mask))
        {
            T t = hit.transform.gameObject.GetComponent<T>();
            return t;
        }
        return default(T);
    }

    /// <summary>
    /// Unlike CheckRay, mask here is a single layer index that is shifted into a one-bit mask, so
    /// only that one layer is tested.
    /// </summary>
    private GameObject CheckTouch(Vector3 position, int mask)
    {
        Ray ray = Cam.ScreenPointToRay(position);

        RaycastHit hit;
        int m = 1 << mask;
        if (Physics.Raycast(ray, out hit, 50, m))
        {
            GameObject touchedObject = hit.transform.gameObject;
            return touchedObject;
        }
        return null;
    }

    public void SpawnSelection(TreatActionButton button)
    {
        SpawnTreat(button.TreatId);
    }

    public void NextFlavor(TreatActionButton button)
    {
        Debug.Log("NextFlavor");
        Flavor.GoToNextFlavor();
    }

    public void PrevFlavor(TreatActionButton button)
    {
        Debug.Log("PrevFlavor");
        Flavor.GoToPrevFlavor();
    }

    /// <summary>
    /// Sprays the current flavor and applies it to every treat inside the target area; if at least
    /// one was flavored, the spray prompt counts as done and the feed prompt is queued.
    /// </summary>
    public void ApplyFlavor(TreatActionButton button)
    {
        Debug.Log("ApplyFlavor");
        // The item is read before Flavor.ApplyFlavor runs, and the same item goes to every treat
        // in the area.
        PetTreatFlavorItem item = Flavor.CurrentFlavor.Item;
        Flavor.ApplyFlavor();

        bool gotTreat = false;
        if (FlavorTargetArea != null)
        {
            HashSet<PetTreat> containedTreatSet = FlavorTargetArea.GetContainedTreats();
            foreach (PetTreat treat in containedTreatSet)
            {
                gotTreat = true;
                treat.ApplyFlavor(item);
            }
        }
        if (gotTreat)
        {
            StopOnboardingPrompt(PetFeedOnboardingStep.DragAndTapSpray);
            if (!_playedDragTreatToFeed)
            {
                StartOnboardingDelayPrompt(10.0f, PetFeedOnboardingStep.DragTreatToFeed);
            }
        }
    }

    /// <summary>
    /// Releasing anywhere ends a drag, and a button still pressed fires its action on release, so a
    /// tap acts on lift rather than on touch.
    /// </summary>
    public void OnUp(Vector3 position)
    {
        _dragging = false;

        if (_clickButton != null)
        {
            _clickButton.Release();
            _clickButton.Action.Invoke(_clickButton);
            _clickButton = null;
        }
    }

    /// <summary>
    /// Checks the button layer first and remembers the press position; then separately checks
    /// whether the touch hit the treat bubble's own collider, since other colliders may share that
    /// layer.
    /// </summary>
    public void OnDown(Vector3 position)
    {
        GameObject touchedObject = CheckTouch(position, 17);
        if (touchedObject != null)
        {
            _touchPosition = position;
            _clickButton = touchedObject.GetComponent<TreatActionButton>();
            if (_clickButton != null)
            {
                _clickButton.Press();
            }
        }

        BoxCollider touchedObject2 = CheckRay<BoxCollider>(position, RequestTreatBubbleLayer);
        if (touchedObject2 != null && _treatBubble != null)
        {
            if (touchedObject2 == _treatBubble.TouchCollider)
            {
                OnTouchTreatRequest();
            }
        }
    }

    /// <summary>
    /// Starts dragging only when the touch hits a PetTreat on the treat layer; the body turns
    /// kinematic so physics does not fight the finger, and any onboarding gesture on screen is
    /// stopped.
    /// </summary>
    public void OnDragStart(Vector3 position)
    {
        GameObject touchedObject = CheckTouch(position, 13);
        if (touchedObject == null)
        {
            return;
        }

        _treat = touchedObject.GetComponent<PetTreat>();
        if (_treat == null)
        {
            return;
        }

        Debug.Log("Player Touches Treat: " + touchedObject.name);
        _dragging = true;
        // Old samples are cleared so the throw uses only this drag's motion.
        _velocityBuffer.Clear();

        Rigidbody rb = _treat.gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
        }

        PickUp();

        if (Managers.OnboardingManager.IsPlaying)
        {
            Managers.OnboardingManager.Stop();
        }
    }

    /// <summary>
    /// Caches the held treat's rigidbody and starts a 1 s eased turn toward LookTarget, tagged so
    /// OnDragEnd can stop it.
    /// </summary>
    private void PickUp()
    {
        _body = _treat.gameObject.GetComponent<Rigidbody>();
        Red.RedTween.Set seq = Red.RedTween.CreateSet("RotateTreat");
        seq.Track(0, true).AddStepFunction(StepRotate, 1.0f, EaseType.EaseOutQuad);
        seq.Play();

        Managers.SoundManager.PlaySound(SoundId.Feeding_TreatPickup);
    }

    /// <summary>
    /// Shows the landing marker and arms Update for 1.75 s. The earlier drop sequence is killed
    /// first, so a quick second throw restarts the full window instead of being hidden by the old
    /// end action.
    /// </summary>
    private void ReleaseTreat(Vector3 velocity)
    {
        RedTween.KillTweensWithTag("drop");
        Predictor.SetActive(true);
        _checkChomp = true;
        Predictor.transform.position = Predict(_body, _body.transform.position, _body.velocity, 0.125f);

        Red.RedTween.Set seq = Red.RedTween.CreateSet("drop");
        seq.Track(0, true).AddWait(1.75f);
        seq.SetEndAction(delegate ()
        {
            _checkChomp = false;
            Predictor.SetActive(false);
        });
        seq.Play();

        Managers.SoundManager.PlaySound(SoundId.Feeding_TreatDrop);
    }

    /// <summary>
    /// Steps the body forward one fixed physics step at a time, adding gravity and scaling by the
    /// drag factor each step, and returns the position once the simulated time reaches time. With a
    /// 0.02 s step and time 0.125, steps run for i = 0 to 7 and stop at 0.14.
    /// </summary>
    public static Vector3 Predict(Rigidbody rigidbody, Vector3 pos, Vector3 velocity, float time)
    {
        float fixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
        Vector3 gravityStep = Physics.gravity * fixedDeltaTime * fixedDeltaTime;
        float dragFactor = 1f - fixedDeltaTime * rigidbody.drag;
        Vector3 displacement = velocity * fixedDeltaTime;

        // At most 100 steps are simulated; if time needs more, the method returns Vector3.zero.
        for (int i = 0; i < 100; i++)
        {
            displacement += gravityStep;
            displacement *= dragFactor;
            pos += displacement;

            if (fixedDeltaTime * i >= time) return pos;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Receives the eased progress from 0 to 1 and turns the treat by four times the change since
    /// the last call, so the rotation keeps pace with the easing.
    /// </summary>
    private void StepRotate(float val)
    {
        float dif = val - _lastVal;
        _lastVal = val;

        var dir = (LookTarget.position - _treat.transform.position).normalized;
        var q = Quaternion.LookRotation(dir);
        _treat.transform.rotation = Quaternion.Slerp(_treat.transform.rotation, q, dif * 4.0f);
    }

    /// <summary>
    /// Moving more than 10 screen units from the press point cancels the pressed button without
    /// firing it. A held treat then follows the hit point of a ray against a fixed layer mask.
    /// </summary>
    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if (_clickButton != null)
        {
            float distance = Vector3.Distance(_touchPosition, position);
            if (distance > 10)
            {
                _clickButton.Release();
                _clickButton = null;
            }
        }

        if (!_dragging)
        {
            return;
        }

        Ray ray = Cam.ScreenPointToRay(position);
        // This value is passed straight to Raycast as a bit mask, unlike the layer indices given
        // to CheckTouch.
        int layerMask = 4096;

        RaycastHit hit;
        // If the ray misses, the treat stays put and no velocity sample is recorded for this
        // frame.
        if (!Physics.Raycast(ray, out hit, 50, layerMask))
        {
            return;
        }

        Vector3 newTreatPos = hit.point;
        _treat.transform.position = newTreatPos;

        _lastDragVelocity = delta;
        _velocityBuffer.Add(delta);
    }

    /// <summary>
    /// Makes the treat dynamic again and throws it with the mean of the buffered deltas, capped
    /// upward and halved. Example: deltas (10, 60, 0) and (20, 40, 0) average (15, 50, 0), y is
    /// capped to 40, and the body gets (7.5, 20, 0).
    /// </summary>
    public void OnDragEnd(Vector3 position)
    {
        if (!_dragging)
        {
            return;
        }

        _dragging = false;

        Rigidbody rb = _treat.gameObject.GetComponent<Rigidbody>();
        if (rb == null)
        {
            return;
        }

        rb.isKinematic = false;
        // Stops the pick-up turn so it no longer sets the rotation of a body that physics now
        // moves.
        RedTween.KillTweensWithTag("RotateTreat");

        Vector3 velocity = Vector3.zero;
        if (_velocityBuffer.Size > 0)
        {
            for (int i = 0; i < _velocityBuffer.Size; ++i)
            {
                velocity += _velocityBuffer.ValueAt(i);
            }
            velocity = velocity / _velocityBuffer.Size;
            velocity.y = Mathf.Min(40, velocity.y);
        }

        Debug.Log("Toss Velocity = " + velocity);

        rb.velocity = velocity * 0.5f;

        ReleaseTreat(velocity * 0.5f);

        // If the treat is already inside the mouth trigger and the predicted point is also inside,
        // the pet chomps right away instead of waiting for a trigger event.
        if (ChompTrigger != null && _treat != null && ChompTrigger.ContainsTreat(_treat) && ChompTrigger.ContainsPos(Predictor.transform.position))
        {
            Predictor.SetActive(false);
            Debug.Log("InstantChomp");
            TriggerChomp(_treat);
        }
    }

    /// <summary>
    /// Spawns the item's treat at TreatSpawn at half size, kinematic, and tweens it out of the
    /// dispenser; a missing item or prefab only logs a warning.
    /// </summary>
    public void SpawnTreat(string treatId)
    {
        Treats.ShuffleTreats();

        PetTreatItem treat = Managers.Inventory.GetItem<PetTreatItem>(InvType.PetTreat, treatId);
        if (treat == null || treat.TreatPrefab == null)
        {
            Debug.LogWarningFormat("No inventory item or TreatPrefab found for treat, id = {0}!", treatId);
            return;
        }

        GameObject dropItem = GameObject.Instantiate(treat.TreatPrefab, TreatSpawn);
        dropItem.transform.localPosition = Vector3.zero;
        Vector3 desiredScale = dropItem.transform.localScale;
        dropItem.transform.localScale = dropItem.transform.localScale * 0.5f;
        dropItem.transform.localEulerAngles = Vector3.zero;

        Rigidbody body = dropItem.GetComponent<Rigidbody>();
        body.isKinematic = true;

        // Added before the tween so onboarding can point at it even while it is still flying out.
        _treats.Add(dropItem.GetComponent<PetTreat>());

        #region Animate Drop
        // Tracks 0 to 4 run side by side for 0.3 s: move to a fixed point, a down-then-up offset
        // that makes an arc, grow back to the prefab scale, tilt 60° on x, and a timer.
        RedTween.Set mySet = RedTween.CreateSet("treat");
        mySet.Track(0, true).AddMoveTo(dropItem, new Vector3(-3.85f, -2, -2.01f), 0.30f, EaseType.Linear);
        mySet.Track(1, true).AddMoveToModifier(dropItem, new Vector3(0, -0.75f, 0), 0.15f, EaseType.EaseOutSine);
        mySet.Track(1, true).AddMoveToModifier(dropItem, new Vector3(0, 0.75f, 0), 0.15f, EaseType.EaseInSine);
        mySet.Track(2, true).AddScaleTo(dropItem, desiredScale, 0.30f, EaseType.EaseInQuad);
        mySet.Track(3, true).AddLocalRotateTo(dropItem, new Vector3(60, 0, 0), 0.30f, EaseType.EaseOutSine);
        mySet.Track(4, true).AddWait(0.30f, delegate ()
        {
            // After the arc the treat is handed to physics with a random velocity change and a
            // torque ten times those values on each axis, so each drop lands differently.
            body.isKinematic = false;
            float x = Random.Range(2f, 16f);
            float y = Random.Range(4f, 14f);
            float z = Random.Range(0f, -6f);
            body.AddForce(new Vector3(x, y, z), ForceMode.VelocityChange);
            body.AddTorque(new Vector3(x * 10, y * 10, z * 10));
        });
        mySet.Play();
        #endregion

        Managers.SoundManager.PlaySound(SoundId.Feeding_DispenserButton);
        Managers.SoundManager.PlaySound(SoundId.Feeding_DispenserShuffle);

        // The first treat spawned completes the tap prompt and queues the spray prompt.
        StopOnboardingPrompt(PetFeedOnboardingStep.TapForTreat);
        if (!_playedDragAndTapSpray)
        {
            StartOnboardingDelayPrompt(10.0f, PetFeedOnboardingStep.DragAndTapSpray);
        }
    }

    /// <summary>
    /// Turns the pet's head toward a treat and plays anticipation; ignored while a chomp runs so
    /// the pet keeps its chomp pose and focus.
    /// </summary>
    public void TriggerInterest(PetTreat treat)
    {
        if (_chompCoroutine != null)
        {
            return;
        }
        if (_pet != null)
        {
            _pet.AnimationController.GoToState(AnimNames.PET_Anticipation);
        }
        _petTreatTarget = treat;
        SetLookTarget(_petTreatTarget.transform);
    }

    /// <summary>
    /// Only the treat currently watched clears the look, and the head relaxes after 4 s, so leaving
    /// of other treats changes nothing.
    /// </summary>
    public void TriggerInterestExit(PetTreat treat)
    {
        if (_petTreatTarget == treat)
        {
            float delay = 4.0f;
            ClearLookTarget(delay);
            _petTreatTarget = null;
        }
    }

    /// <summary>
    /// Kills both fade sequences so the new one is the only writer, points the head at
    /// _petTreatTarget and raises its effect from the current value to 1 over 0.5 s.
    /// </summary>
    private void SetLookTarget(Transform transform)
    {
        if (_headLook != null)
        {
            if (_lookEnableAnim != null)
            {
                _lookEnableAnim.Kill();
                _lookEnableAnim = null;
            }
            if (_lookDisableAnim != null)
            {
                _lookDisableAnim.Kill();
                _lookDisableAnim = null;
            }

            _headLook.targetTransform = _petTreatTarget.transform;
            _headLook.enabled = true;

            float strengthStart = _headLook.effect;
            float strengthEnd = 1.0f;
            _lookEnableAnim = RedTween.CreateSet("lookEnableAnim");
            _lookEnableAnim.Track(0, true).AddStepFunction(delegate (float percent)
            {
                _headLook.effect = Mathf.Lerp(strengthStart, strengthEnd, percent);
            }, 0.50f, EaseType.EaseOutCubic);
            _lookEnableAnim.SetEndAction(() =>
            {
                _lookEnableAnim = null;
            });
            _lookEnableAnim.Play();
        }
    }

    /// <summary>
    /// Fades the head-look effect to 0 after wait seconds and then turns the controller off; the
    /// checks on _headLook inside the callbacks cover the pet being gone by then.
    /// </summary>
    private void ClearLookTarget(float wait)
    {
        if (_headLook != null)
        {
            if (_lookEnableAnim != null)
            {
                _lookEnableAnim.Kill();
                _lookEnableAnim = null;
            }
            if (_lookDisableAnim != null)
            {
                _lookDisableAnim.Kill();
                _lookDisableAnim = null;
            }

            float strengthStart = _headLook.effect;
            float strengthEnd = 0.0f;
            _lookDisableAnim = RedTween.CreateSet("lookEnableAnim");
            _lookDisableAnim.Track(0, true).AddWait(wait);
            _lookDisableAnim.Track(0, true).AddStepFunction(delegate(float percent)
            {
                if (_headLook != null)
                {
                    _headLook.effect = Mathf.Lerp(strengthStart, strengthEnd, percent);
                }
            }, 0.50f, EaseType.EaseOutCubic);
            _lookDisableAnim.SetEndAction(() =>
            {
                if (_headLook != null)
                {
                    _headLook.targetTransform = null;
                    _headLook.enabled = false;
                }
                _lookDisableAnim = null;
            });
            _lookDisableAnim.Play();
        }
    }

    /// <summary>
    /// Starts at most one chomp at a time; a treat that is still held in the player's drag does not
    /// start one.
    /// </summary>
    public void TriggerChomp(PetTreat treat = null)
    {
        if (_chompCoroutine == null)
        {
            if (_dragging && treat != null && treat.gameObject == _treat.gameObject)
            {
                return;
            }
            Debug.LogWarning("START CHOMP!");
            
            _chompCoroutine = StartCoroutine(ChompCoroutine());
        }
    }

    /// <summary>
    /// The pet shuts its jaw, and after 0.13 s every treat inside the mouth trigger, except one
    /// still being dragged, is eaten. If any was eaten, chewing lasts 2 s, the reaction follows,
    /// and a further 1 s passes before _chompCoroutine is cleared; with nothing caught the lock is
    /// released after only 0.13 s.
    /// </summary>
    private IEnumerator ChompCoroutine()
    {
        if (_pet != null)
        {
            _pet.AnimationController.GoToState(AnimNames.PET_Chomp);
        }
        // Start a coroutine to wait until the pet's jaw is closed before we test for if a treat was truly caught
        float chompWaitTime = 0.13f;
        yield return new WaitForSeconds(chompWaitTime);
        if (_pet != null && ChompTrigger != null)
        {
            bool gotTreat = false;
            HashSet<PetTreat> containedTreatSet = ChompTrigger.GetContainedTreats();
            // The loop walks a copy, so it is not disturbed if the trigger's set changes while
            // treats are eaten.
            List<PetTreat> containedTreats = new List<PetTreat>(containedTreatSet);
            foreach (PetTreat treat in containedTreats)
            {
                if (treat != null && !(_dragging && treat == _treat))
                {
                    gotTreat = true;
                    EatTreat(treat);
                }
            }
            if (gotTreat)
            {
                // Wait some more so that our pet can be shown chewing the treat it caught, now that it's chomped
                float chompFinishWaitTime = 0.35f;
                yield return new WaitForSeconds(chompFinishWaitTime);
                ClearLookTarget(0);
                _pet.AnimationController.GoToState(AnimNames.PET_Chew);

                // Four independent tracks give chew puffs at 0.2, 0.7, 1.15 and 1.6 s, inside the
                // 2 s chew wait.
                RedTween.Set chewFXAnim = RedTween.CreateSet("chewFXAnim");
                chewFXAnim.Track(0, true).AddWait(0.2f, delegate
                {
                    TriggerChewFX();
                });
                chewFXAnim.Track(1, true).AddWait(0.7f, delegate
                {
                    TriggerChewFX();
                });
                chewFXAnim.Track(2, true).AddWait(1.15f, delegate
                {
                    TriggerChewFX();
                });
                chewFXAnim.Track(3, true).AddWait(1.6f, delegate
                {
                    TriggerChewFX();
                });
                chewFXAnim.Play();

                float chewWaitTime = 2.0f;
                yield return new WaitForSeconds(chewWaitTime);
                // Reacting reads _eatenTreats, so it must come before ClearEatenTreats destroys
                // them.
                TreatReaction(_eatenTreats);
                ClearEatenTreats();

                float reactWaitTime = 1.0f;
                yield return new WaitForSeconds(reactWaitTime);
            }   
        }
        _chompCoroutine = null;
    }

    /// <summary>
    /// Spawns an eaten effect at the treat and removes it after 0.75 s, hides the treat, records
    /// it, sends TreatRemoved and finishes the feed prompt and its voice lines.
    /// </summary>
    private void EatTreat(PetTreat treat)
    {
        GameObject eatFX = GameObject.Instantiate<GameObject>(TreatEatenFX, TreatEatenFX.transform.parent);
        eatFX.SetActive(true);
        eatFX.transform.position = treat.transform.position;

        RedTween.Set treatEatenStop = RedTween.CreateSet("treatEatenStop");
        treatEatenStop.Track(0, true).AddWait(0.75f);
        treatEatenStop.SetEndAction(delegate
        {
            if (eatFX != null)
            {
                Destroy(eatFX);
            }
        });
        treatEatenStop.Play();

        treat.gameObject.SetActive(false);
        _eatenTreats.Add(treat);
        Signal.Send(SignalType.TreatRemoved, treat);

        StopOnboardingPrompt(PetFeedOnboardingStep.DragTreatToFeed);

        Managers.SoundManager.StopSounds(SoundId.Feeding_FTUE_TapTreat);
        Managers.SoundManager.StopSounds(SoundId.Feeding_FTUE_Spray);
        Managers.SoundManager.StopSounds(SoundId.Feeding_FTUE_Feed);

        // One of four sounds is chosen by shape and flavor match and played 2 s later, in time
        // with the end of chewing.
        bool isRequestShape = treat.TypeId.Equals(_treatRequest);
        bool isRequestFlavor = treat.FlavorId.Equals(_flavorRequest);
        SoundId sfx = SoundId.Unkknown;
        if (isRequestShape && isRequestFlavor)
        {
            sfx = SoundId.Feeding_Correct;
        }
        else if (!isRequestShape && isRequestFlavor)
        {
            sfx = SoundId.Feeding_WrongShape;
        }
        else if (isRequestShape && !isRequestFlavor)
        {
            sfx = SoundId.Feeding_WrongFlavor;
        }
        else if (!isRequestShape && !isRequestFlavor)
        {
            sfx = SoundId.Feeding_Wrong;
        }
        StartCoroutine(DelayPlaySound(2.0f, sfx));
    }

    private IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);

        Managers.SoundManager.PlaySound(sfx);
    }

    /// <summary>
    /// Clones the chew effect next to its template and destroys the clone after 5 s; nothing
    /// happens if no template is set.
    /// </summary>
    private void TriggerChewFX()
    {
        if (ChewFX != null)
        {
            GameObject chewFX = GameObject.Instantiate<GameObject>(ChewFX, ChewFX.transform.parent);
            chewFX.SetActive(true);
            RedTween.Set treatEatenStop = RedTween.CreateSet("chewStop");
            treatEatenStop.Track(0, true).AddWait(5f);
            treatEatenStop.SetEndAction(delegate
            {
                if (chewFX != null)
                {
                    Destroy(chewFX);
                }
            });
            treatEatenStop.Play();
        }
    }

    private void ClearEatenTreats()
    {
        foreach (PetTreat treat in _eatenTreats)
        {
            Destroy(treat.gameObject);
        }
        _eatenTreats.Clear();
    }

    /// <summary>
    /// Shape and flavor are checked over all treats eaten in this chomp, so the match can come from
    /// different treats. Example: one right shape in the wrong flavor plus one wrong shape in the
    /// right flavor gives Enjoy and a new request.
    /// </summary>
    private void TreatReaction(List<PetTreat> eatenTreats)
    {
        bool isRequestFlavor = false;
        bool isRequestTreat = false;
        foreach (PetTreat eatenTreat in eatenTreats)
        {
            if (eatenTreat.TypeId == _treatRequest)
            {
                isRequestTreat = true;
            }
            if (eatenTreat.FlavorId == _flavorRequest)
            {
                isRequestFlavor = true;
            }
        }
        if (_pet != null)
        {
            string reactAnim = string.Empty;
            if (isRequestFlavor && isRequestTreat)
            {
                // Only a full match moves to new requests and a new round; a partial or no match
                // leaves the same requests up.
                ResetRequests();
                reactAnim = AnimNames.PET_EatReactEnjoy;
            }
            else if (isRequestFlavor || isRequestTreat)
            {
                reactAnim = AnimNames.PET_EatReactMeh;
            }
            else
            {
                reactAnim = AnimNames.PET_EatReactDisgust;
            }
            _pet.AnimationController.GoToState(reactAnim);
        }
    }

    /// <summary>
    /// Stops any pending prompt of the same step without marking it done, then, if onboarding still
    /// needs this step or editor testing is on, starts a coroutine that shows it after time
    /// seconds.
    /// </summary>
    private void StartOnboardingDelayPrompt(float time, PetFeedOnboardingStep step)
    {
        StopOnboardingPrompt(step, true);
        switch (step)
        {
            case PetFeedOnboardingStep.TapForTreat:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptTapForTreat = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptTapForTreat);
                }
                break;
            case PetFeedOnboardingStep.DragTreatToFeed:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptDragTreatToFeed = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptDragTreatToFeed);
                }
                break;
            case PetFeedOnboardingStep.DragAndTapSpray:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    _promptDragAndTapSpray = ShowOnboardingStep(step, time);
                    StartCoroutine(_promptDragAndTapSpray);
                }
                break;
            default: break;
        }
    }

    /// <summary>
    /// Without forceStop this marks the step done once, both in the local flag and with the
    /// onboarding manager, and cancels its pending prompt. With forceStop the prompt is cancelled
    /// but the step stays open. Any gesture on screen is stopped in both cases.
    /// </summary>
    private void StopOnboardingPrompt(PetFeedOnboardingStep step, bool forceStop = false)
    {
        switch (step)
        {
            case PetFeedOnboardingStep.TapForTreat:
                if (!_playedTapForTreat)
                {
                    if (_promptTapForTreat != null)
                    {
                        StopCoroutine(_promptTapForTreat);
                        _promptTapForTreat = null;
                    }
                    if (!forceStop)
                    {
                        _playedTapForTreat = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);
                    }
                }
                break;
            case PetFeedOnboardingStep.DragAndTapSpray:
                if (!_playedDragAndTapSpray)
                {
                    if (_promptDragAndTapSpray != null)
                    {
                        StopCoroutine(_promptDragAndTapSpray);
                        _promptDragAndTapSpray = null;
                    }
                    if (!forceStop)
                    {
                        _playedDragAndTapSpray = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);
                    }
                }
                break;
            case PetFeedOnboardingStep.DragTreatToFeed:
                if (!_playedDragTreatToFeed)
                {
                    if (_promptDragTreatToFeed != null)
                    {
                        StopCoroutine(_promptDragTreatToFeed);
                        _promptDragTreatToFeed = null;
                    }
                    if (!forceStop)
                    {
                        _playedDragTreatToFeed = true;
                        Managers.OnboardingManager.CompleteStep(step.ToString(), true);
                    }
                }
                break;
            default: break;
        }
        Managers.OnboardingManager.Stop();
    }

    private enum PetFeedOnboardingStep
    {
        TapForTreat = 0,
        DragAndTapSpray,
        DragTreatToFeed
    }

    /// <summary>
    /// After the delay, plays the step's voice line and a gesture: a tap on the requested button,
    /// or a drag of a spawned requested treat to the flavor pedestal followed by a tap on the
    /// sprayer, or a drag to just above the pet's chest.
    /// </summary>
    private IEnumerator ShowOnboardingStep(PetFeedOnboardingStep step, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        PetTreat treat = null;
        switch (step)
        {
            case PetFeedOnboardingStep.TapForTreat:
                Managers.SoundManager.PlaySound(SoundId.Feeding_FTUE_TapTreat);
                TreatActionButton button = GetTreatButton(_treatRequest);
                if (button != null)
                {
                    Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { button.transform.position }, 0.75f, 1.5f));
                }
                break;
            case PetFeedOnboardingStep.DragAndTapSpray:
                Managers.SoundManager.PlaySound(SoundId.Feeding_FTUE_Spray);
                // Drag prompts are skipped while the player is already dragging, and when no
                // spawned treat of the requested type is left.
                if (!_dragging)
                {
                    treat = null;
                    for (int i = 0; i < _treats.Count; ++i)
                    {
                        // The truth test is Unity's null check on the component, which also skips
                        // treats already destroyed.
                        if (_treats[i] && _treats[i].TypeId.Equals(_treatRequest))
                        {
                            treat = _treats[i];
                            break;
                        }
                    }
                    if (treat != null)
                    {
                        Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt[]
                        {
                            new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { treat.transform.position, FlavorStationPedestal.position }, 0.75f, 0.5f),
                            new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { Flavor.transform.position }, 0.50f, 0.5f)
                        });
                    }
                }
                break;
            case PetFeedOnboardingStep.DragTreatToFeed:
                Managers.SoundManager.PlaySound(SoundId.Feeding_FTUE_Feed);
                if (!_dragging)
                {
                    treat = null;
                    for (int i = 0; i < _treats.Count; ++i)
                    {
                        if (_treats[i] && _treats[i].TypeId.Equals(_treatRequest))
                        {
                            treat = _treats[i];
                            break;
                        }
                    }
                    if (treat != null)
                    {
                        if (_pet != null)
                        {
                            PetBase petBase = _pet.GetComponent<PetBase>();
                            if (petBase != null)
                            {
                                var chestSocket = petBase.GetSocketTransform(PetSocket.CHEST);
                                if (chestSocket != null)
                                {
                                    Managers.OnboardingManager.Play(Cam, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { treat.transform.position, (chestSocket.position + Vector3.up * 1.0f) }, 0.75f, 0.75f));
                                }
                            }
                        }
                    }
                }
                break;
        }
    }
}
