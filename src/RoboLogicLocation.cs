/*
 * Runs a puzzle round in which the player drags direction tiles from a drawer onto grid slots,
 * then presses a cannon so a ball follows the tiles to a target. Initialize starts
 * InitializeAsync, which registers the input listeners, creates the spawn pools and loads audio.
 * Enter then calls PlayGame, which applies the current RoundSettings entry and has BuildGrid
 * generate a random path, spawn a slot for each path cell, rebuild the drawer and optionally
 * prefill every slot but one. The down, up and drag handlers move tiles and press the cannon, and
 * the cannon's animation event spawns the ball. OnBallHitTarget ends the round, grants a reward
 * and slides the board out; the slide-out callback advances the round, rebuilds the grid and
 * slides the board back in. Terminate removes the listeners and destroys the pools and tweens.
 */
using System.Collections;
using System.Collections.Generic;
using Red;
using GameTools;
using System.Linq;
using UnityEngine;

/// <summary>
/// RoboLogic Puzzle Location
/// </summary>
public class RoboLogicLocation : LocationController, InputInterfaces.IDownListener, InputInterfaces.IUpListener, InputInterfaces.IDragListener
{
    #region Unity editor

    /// <summary>
    /// Passed to RewardManager.AddCreativityDust when the ball reaches the target.
    /// </summary>
    [UnityEngine.Header("Reward Settings:")]
    public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;

    [UnityEngine.Header("Settings:")]
    public int GridColumns = 6;
    /// <summary>
    /// SetupRound overwrites this with the current round's Rows before every BuildGrid, so the
    /// inspector value is replaced once play begins.
    /// </summary>
    public int GridRows = 3;
    /// <summary>
    /// Distance between slot centres. BuildGrid puts cell (row i, column j) at local (x * j, -y *
    /// i), so rows go downward from the Grid origin.
    /// </summary>
    public UnityEngine.Vector2 GridSpacing = new UnityEngine.Vector2(1.401f, 1.401f);
    /// <summary>
    /// Percentage passed to MathUtils.RandomChance for each path step that qualifies for a spring.
    /// SetupRound overwrites it from the round settings.
    /// </summary>
    [UnityEngine.Range(0, 100)]
    public int SpringTileSpawnChance = 50;
    /// <summary>
    /// Horizontal gap between drawer tiles; LoadDrawer centres the row of tiles on the drawer
    /// origin using this gap.
    /// </summary>
    public float DrawerSpacing = 2.0f;
    /// <summary>
    /// A drawer tile that reappears after a drag starts at this scale and tweens back to scale 1.
    /// </summary>
    public float DrawerTileAnimateScale = 0.75f;
    /// <summary>
    /// Height above its resting spot at which a reappearing drawer tile starts before it tweens
    /// down into place.
    /// </summary>
    public float DrawerTileAnimateY = 1.0f;
    public float DrawerTileAnimateTime = 0.5f;
    public EaseType DrawerTileAnimateEase = EaseType.EaseOutQuad;
    /// <summary>
    /// Duration of each board slide, out and in. The out and in eases are chosen separately.
    /// </summary>
    public float BoardAnimateTime = 0.5f;
    public EaseType BoardAnimateOutEase = EaseType.EaseInQuad;
    public EaseType BoardAnimateInEase = EaseType.EaseOutQuad;

    [UnityEngine.Header("Editor")]
    public bool EditorTestOnboarding = false;
    /// <summary>
    /// Checked every frame by Update in the editor. While a round is playing, setting it clears the
    /// flag, advances the round and rebuilds the grid.
    /// </summary>
    public bool EditorRebuildGrid = false;
    /// <summary>
    /// In the editor, also spawns empty slots for cells that are off the path. These slots are
    /// never added to _gridSlots, so they are not counted or prefilled.
    /// </summary>
    public bool EditorShowGrid = false;
    /// <summary>
    /// In the editor, each path slot shows the type the path expects there, and Update draws the
    /// candidate directions as debug lines.
    /// </summary>
    public bool EditorShowPath = false;
    /// <summary>
    /// Shuffled in place by PickRandomBoardBG at the start of each cycle. It must hold at least one
    /// sprite.
    /// </summary>
    public UnityEngine.Sprite[] BoardBGs;

    [System.Serializable]
    public class RoboLogicRound
    {
        /// <summary>
        /// Replaces GridRows for the round. A down or up spring needs four vertical path steps in a
        /// row, so it can only appear with at least four rows.
        /// </summary>
        public int Rows = 3;
        public int SpringTileSpawnChance = 50;
        /// <summary>
        /// When set, BuildGrid places the correct tile in every path slot except one random slot,
        /// so the player only has to fill that one.
        /// </summary>
        public bool FillAllButOneTile = false;
    }
    /// <summary>
    /// Indexed by _rounds in SetupRound and BuildGrid, so it must have at least one entry.
    /// NextRound stops at the last entry, which then repeats.
    /// </summary>
    public RoboLogicRound[] RoundSettings;

    [System.Serializable]
    public class RoboLogicBallColorSetting
    {
        /// <summary>
        /// GetBallColor uses the first entry whose BallColor matches; a colour with no entry falls
        /// back to red.
        /// </summary>
        public RoboLogicBallColor BallColor;
        public UnityEngine.Color Color = UnityEngine.Color.red;
    }
    public RoboLogicBallColorSetting[] BallColors;
    
    [UnityEngine.Header("References:")]
    public UnityEngine.Camera EnvCamera;
    /// <summary>
    /// Slides out and back in between rounds. Splat effects are parented to it so they move with
    /// the board.
    /// </summary>
    public UnityEngine.GameObject Board;
    public UnityEngine.SpriteRenderer BoardBG;
    /// <summary>
    /// The board jumps to this transform's position before it slides back in for a new round.
    /// </summary>
    public UnityEngine.Transform ScreenLeftEdge;
    /// <summary>
    /// The position the board slides to when a round ends.
    /// </summary>
    public UnityEngine.Transform ScreenRightEdge;
    /// <summary>
    /// Moved in BuildGrid to centre grids with one or two rows vertically, relative to the start
    /// position captured in Load.
    /// </summary>
    public UnityEngine.Transform GridGroup;
    /// <summary>
    /// Parent of all grid slots and placed tiles. Its local y is row 0 when the cannon and target
    /// are placed.
    /// </summary>
    public UnityEngine.Transform Grid;
    public UnityEngine.Transform InputDrawer;
    public RoboLogicInputSlot InputSlotPrefab;
    public RoboLogicInputTile InputTilePrefab;
    /// <summary>
    /// Its local y is set in BuildGrid so the cannon lines up with the path's start row.
    /// </summary>
    public UnityEngine.Transform Cannon;
    /// <summary>
    /// Receives the "Fire" trigger; an animation event then calls OnCannonFired to launch the ball.
    /// </summary>
    public UnityEngine.Animator CannonAnimator;
    public UnityEngine.Collider CannonCollider;
    /// <summary>
    /// ToggleCannonButton shows exactly one of the up and down sprites at a time.
    /// </summary>
    public UnityEngine.SpriteRenderer CannonButtonUp;
    public UnityEngine.SpriteRenderer CannonButtonDown;
    public UnityEngine.Transform CannonFirePos;
    public UnityEngine.Transform CannonFireFXPos;
    public SimpleEffect CannonFireFX;
    public RoboLogicBall BallPrefab;
    public RoboLogicBallSplatFX BallSplatFX;
    public RoboLogicBallSplatFX BallSplatTargetFX;
    /// <summary>
    /// Its local y is set in BuildGrid to a random row.
    /// </summary>
    public UnityEngine.Transform Target;
    /// <summary>
    /// CheckPosition and the raycasts compare hits against this collider to detect a hit on the
    /// target.
    /// </summary>
    public UnityEngine.Collider TargetCollider;
    public UnityEngine.Transform TargetHitPos;
    public UnityEngine.Transform TargetHitFXPos;
    public SimpleEffect TargetHitFX;
    public SimpleEffect DropTileFX;

    [EditorReadOnly]
    public bool IsPlaying = false;

    #endregion

    #region Spawn pools

    /// <summary>
    /// All pools stay null until Load creates them. The spawn methods use them without a null
    /// check, so nothing may spawn before InitializeAsync has run Load.
    /// </summary>
    SpawnPool _slotsSpawnPool = null;
    SpawnPool _tilesSpawnPool = null;
    SpawnPool _ballsSpawnPool = null;
    SpawnPool _ballSplatFXSpawnPool = null;
    SpawnPool _effectsSpawnPool = null;

    #endregion

    /// <summary>
    /// The RoboLogic game board & grid slots
    /// </summary>
    private List<List<RoboLogicInputDirection>> _path = new List<List<RoboLogicInputDirection>>();
    /// <summary>
    /// data containing all possible directions the input tiles can take
    /// </summary>
    private List<List<List<RoboLogicInputDirection>>> _directions = new List<List<List<RoboLogicInputDirection>>>();
    /// <summary>
    /// List of active grid slots and their positions
    /// </summary>
    private List<RoboLogicInputSlot> _gridSlots = new List<RoboLogicInputSlot>();
    /// <summary>
    /// List of tiles and their positions that the user can drag from the drawer
    /// </summary>
    private List<RoboLogicInputTile> _drawerTiles = new List<RoboLogicInputTile>();
    /// <summary>
    /// The tile being dragged by the user
    /// </summary>
    private RoboLogicInputTile _dragTile = null;
    /// <summary>
    /// The current background index that has been selected
    /// </summary>
    private int _boardBGIndex = 0;

    /// <summary>
    /// The spring tiles will replace current path to create a hidden placement for them. 
    /// This is the amount of directions that need to align for that path piece to be replaced.
    /// </summary>
    int _springTileSameDirRequired = 4;
    /// <summary>
    /// integer used to get the next RoundSetting
    /// </summary>
    int _rounds = 0;

    /// <summary>
    /// flag for whether or not the input tile is being dragged from the drawer or from the board
    /// </summary>
    bool _dragFromDrawer = true;

    /// <summary>
    /// Every tween this class starts is recorded here so that Unload can kill any still running.
    /// </summary>
    private List<RedTween.Set> _animations = new List<RedTween.Set>();

    /// <summary>
    /// Cleared by FireCannon and set again by OnCannonFired, so the fire trigger cannot be sent
    /// again while the cannon animation is running.
    /// </summary>
    private bool _canFireCannon = true;
    /// <summary>
    /// Sorting order for the next board splat. It climbs from -100 and wraps before reaching -10.
    /// </summary>
    private int _splatFXLayerOrder = -100;

    /// <summary>
    /// Set only in round 0 when FillAllButOneTile is on. It holds the drawer tile whose type fits
    /// the slot left empty, and the onboarding prompt and its completion check use it.
    /// </summary>
    private RoboLogicInputTile _onboardingDragTarget = null;
    private RoboLogicInputSlot _onboardingEmptySlot = null;

    /// <summary>
    /// The GridGroup local position captured in Load; BuildGrid offsets from it so the shifts do
    /// not add up across rounds.
    /// </summary>
    private Vector3 _gridStartPos = Vector3.zero;

    /// <summary>
    /// Each of these voice prompts plays at most once per round; PlayGame clears the flags.
    /// </summary>
    private bool _promptBallSplat = false;
    private bool _promptHalfway = false;
    private bool _promptSpring = false;
    /// <summary>
    /// Set by BuildGrid when the path contains a spring tile. Only then can OnBallSplat play the
    /// spring hint.
    /// </summary>
    private bool _requiresSpring = false;

    /// <summary>
    /// Each step's ToString name is the step id passed to OnboardingManager.CheckStep and
    /// CompleteStep.
    /// </summary>
    enum RoboLogicOnboardingStep
    {
        DragDrop,
        Tap
    }


    /// <summary>
    /// Setup runs in a coroutine so it can wait on asset loading across frames.
    /// </summary>
    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    /// <summary>
    /// Removes the same three listeners InitializeAsync added, then destroys pooled objects and
    /// tweens before the base class finishes.
    /// </summary>
    public override void Terminate()
    {

        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);

        ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnUp);

        Unload();

        base.Terminate();
    }

    /// <summary>
    /// Listeners are registered before the pools exist. This is harmless because IsPlaying stays
    /// false until PlayGame, so every handler returns at once. InitComplete is reported only after
    /// the pools and the audio bundle are ready.
    /// </summary>
    protected override IEnumerator InitializeAsync()
    {
        yield return null;

        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);

        ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);

        yield return StartCoroutine(Load());

        yield return StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/learning"));
        
        InitComplete(true);
    }

    /// <summary>
    /// The first round starts right after entry; no separate start action is needed.
    /// </summary>
    protected override void Enter()
    {
        Managers.SoundManager.PlaySound(SoundId.RoboLogic_Intro);

        Entered(true);

        PlayGame();
    }

    /// <summary>
    /// Nothing is torn down here; cleanup happens in Terminate.
    /// </summary>
    protected override void Exit(bool back)
    {
        Exited(true);
    }

    #region properties

    public override string Parent
    {
        get { return "LearningMap"; }
    }

    #endregion

    #region listeners

    /// <summary>
    /// Shows the pressed cannon sprite when a press lands on the cannon collider. Firing waits for
    /// the release in OnUp.
    /// </summary>
    public void OnDown(Vector3 position)
    {
        if (!IsPlaying)
            return;

        Collider col = CheckRay<Collider>(position);

        if (col != null && col == CannonCollider)
            ToggleCannonButton(true);
    }

    /// <summary>
    /// A release over the cannon restores the button, fires and completes the Tap onboarding step.
    /// A release elsewhere does neither, so the button only fires when both press and release hit
    /// it.
    /// </summary>
    public void OnUp(Vector3 position)
    {
        if (!IsPlaying)
            return;

        Collider col = CheckRay<Collider>(position);

        if (col != null && col == CannonCollider)
        {
            ToggleCannonButton(false);

            FireCannon();

            if (Managers.OnboardingManager.IsPlaying)
            {
                Managers.OnboardingManager.CompleteStep(RoboLogicOnboardingStep.Tap.ToString(), true);
            }
        }
    }

    /// <summary>
    /// Starts a drag only when none is in progress. A placed grid tile is dragged itself. A drawer
    /// tile stays in the drawer, hidden, and a new tile of the same type is spawned and dragged
    /// instead, so the drawer never runs out. A tile in any other state is ignored.
    /// </summary>
    public void OnDragStart(Vector3 position)
    {
        if (!IsPlaying)
            return;

        if (_dragTile == null)
        {
            RoboLogicInputTile tile = CheckRay<RoboLogicInputTile>(position);

            if (tile != null)
            {
                // if we drag the tile from the grid
                if (tile.State == RoboLogicInputTileState.Placed)
                {
                    _dragTile = tile;
                    _dragFromDrawer = false;
                }
                // if we drag the tile from the drawer
                else if (tile.State == RoboLogicInputTileState.Default)
                {
                    _dragTile = SpawnTile(tile.InputType);
                    tile.ToggleVisible(false);
                    _dragFromDrawer = true;
                }

                // Unparenting lets the tile follow the pointer in world space no matter where it
                // came from.
                if (_dragTile)
                {
                    _dragTile.transform.SetParent(null);
                    _dragTile.transform.position = tile.transform.position;
                    _dragTile.OnDragged();

                    Managers.SoundManager.PlaySound(SoundId.RoboLogic_TilePickUp);
                }

                // set up drag
                if (Managers.OnboardingManager.IsPlaying)
                {
                    // Grabbing the highlighted drawer tile stops the drag gesture prompt.
                    if (_onboardingDragTarget != null && tile == _onboardingDragTarget)
                    {
                        Managers.OnboardingManager.Stop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves only a tile that is in the Dragged state.
    /// </summary>
    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if (!IsPlaying)
            return;

        if (_dragTile != null && _dragTile.State == RoboLogicInputTileState.Dragged)
        {
            // Fixes the depth at 7 units in front of the camera so ScreenToWorldPoint gives a
            // point in the tile plane.
            position.z = 7;
            _dragTile.transform.position = EnvCamera.ScreenToWorldPoint(position);
            // Tilts the tile against its horizontal movement for a swinging look: a delta.x of 10
            // gives -5 degrees about z.
            _dragTile.transform.rotation = Quaternion.Euler(0, 0, delta.x * -0.5f);
        }
    }

    /// <summary>
    /// Resolves the drop. A tile taken from the drawer first makes the hidden drawer tile reappear,
    /// whatever happens to the drop. If the pointer is over a slot, or over a placed tile whose
    /// slot can stand in for it, the tile snaps there. Otherwise the tile gets OnDropped. The drag
    /// reference is cleared at the end, but only while IsPlaying.
    /// </summary>
    public void OnDragEnd(Vector3 position)
    {
        if (!IsPlaying)
            return;

        if (_dragTile != null && _dragTile.State == RoboLogicInputTileState.Dragged)
        {
            _dragTile.transform.rotation = Quaternion.identity;

            if (_dragFromDrawer)
            {
                ResetDrawerTile(_dragTile.InputType);
            }

            RoboLogicInputSlot slot = CheckRay<RoboLogicInputSlot>(position);

            // CheckRay returns only the first collider hit, so a placed tile covering a slot hides
            // it. Falling back to that tile's Slot lets a drop onto an occupied slot still count.
            if (slot == null)
            {
                RoboLogicInputTile tile = CheckRay<RoboLogicInputTile>(position);

                if (tile != null)
                {
                    if (tile.State == RoboLogicInputTileState.Placed && tile.Slot != null)
                    {
                        slot = tile.Slot;
                    }
                }
            }

            if (slot != null)
            {
                _dragTile.transform.position = slot.transform.position;
                _dragTile.transform.SetParent(Grid);

                _dragTile.OnPlaced(slot);

                Managers.SoundManager.PlaySound(SoundId.RoboLogic_TileDrop);

                // If the slot already holds a tile, the drop effect plays on that tile before
                // OnDroppedTile hands the new tile to the slot.
                if (slot.Tile != null)
                {
                    SpawnEffect(DropTileFX, slot.Tile.transform.position);
                }

                slot.OnDroppedTile(_dragTile);

                if (_onboardingEmptySlot != null)
                {
                    // The DragDrop step is completed only when the right type lands in the one
                    // empty onboarding slot. Both references are then cleared so the step cannot
                    // complete twice, and the Tap prompt follows.
                    if (slot == _onboardingEmptySlot && _onboardingDragTarget != null && _dragTile.InputType == _onboardingDragTarget.InputType)
                    {
                        Managers.OnboardingManager.CompleteStep(RoboLogicOnboardingStep.DragDrop.ToString(), true);
                        _onboardingEmptySlot = null;
                        _onboardingDragTarget = null;

                        if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(RoboLogicOnboardingStep.Tap.ToString()))
                        {
                            StartCoroutine(ShowOnboardingStep(RoboLogicOnboardingStep.Tap));
                        }
                    }
                }
            }
            else
            {
                // spawn effect at the tile's position
                SpawnEffect(DropTileFX, _dragTile.transform.position);

                _dragTile.OnDropped();
            }
        }

        _dragTile = null;
    }

    /// <summary>
    /// check the environment layer at the mouse position for a T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="pos"></param>
    /// <returns></returns>
    private T CheckRay<T>(Vector3 pos)
    {
        // Casts from the camera through the screen point for up to 150 units. Only the first hit
        // is used: it returns that object's T component, or default(T) (null for components) when
        // nothing is hit or the hit object lacks T.
        Ray ray = EnvCamera.ScreenPointToRay(pos);

        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 150))
        {
            T t = hit.transform.gameObject.GetComponent<T>();

            Debug.DrawRay(ray.origin, hit.point, Color.green, 1.0f);

            return t;
        }

        Debug.DrawLine(ray.origin, ray.direction * 150, Color.red, 1.0f);

        return default(T);
    }

    /// <summary>
    /// check the environment layer at the mouse position for a T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="pos"></param>
    /// <returns></returns>
    private T CheckRay2D<T>(Vector3 pos)
    {
        // Same lookup as CheckRay, but it casts against 2D physics colliders and returns the T
        // component on the first 2D collider hit.
        Ray ray = EnvCamera.ScreenPointToRay(pos);

        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 150f);

        if (hit.collider != null)
        {
            T t = hit.collider.GetComponent<T>();

            Debug.DrawRay(ray.origin, hit.point, Color.green, 1.0f);

            return t;
        }

        Debug.DrawLine(ray.origin, ray.direction * 150, Color.red, 1.0f);

        return default(T);
    }

    /// <summary>
    /// Losing focus or pausing ends any drag at the current pointer position, so a tile is not left
    /// hanging mid-drag when the app returns.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
            Drop();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
            Drop();
    }

    /// <summary>
    /// Uses the first touch if there is one, otherwise the mouse position. OnDragEnd ignores the
    /// call when no tile is being dragged.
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

    #endregion

    #region load, unload & animations

    /// <summary>
    /// Creates every pool and records the grid's starting local position, which BuildGrid offsets
    /// from.
    /// </summary>
    IEnumerator Load()
    {
        _slotsSpawnPool = new SpawnPool();
        _tilesSpawnPool = new SpawnPool();
        _ballsSpawnPool = new SpawnPool();
        _ballSplatFXSpawnPool = new SpawnPool();
        _effectsSpawnPool = new SpawnPool();

        _gridStartPos = GridGroup.transform.localPosition;

        yield return null;
    }

    /// <summary>
    /// Destroys every pool's objects, kills and forgets all recorded tweens, then destroys the
    /// effects pool. Each pool is checked for null, so Unload is harmless if Load never ran.
    /// </summary>
    void Unload()
    {
        if (_slotsSpawnPool != null)
            _slotsSpawnPool.DestroyAll();
        if (_tilesSpawnPool != null)
            _tilesSpawnPool.DestroyAll();
        if (_ballsSpawnPool != null)
            _ballsSpawnPool.DestroyAll();
        if (_ballSplatFXSpawnPool != null)
            _ballSplatFXSpawnPool.DestroyAll();

        for (int i = 0; i < _animations.Count; i++)
        {
            if (_animations[i] != null)
            {
                _animations[i].Kill();
                _animations[i] = null;
            }
        }
        _animations.Clear();

        DestroyAllEffects();
    }


    #endregion

    #region gameplay

    /// <summary>
    /// Resets the per-round prompt flags before building. SetupRound must come before BuildGrid
    /// because BuildGrid reads GridRows and SpringTileSpawnChance.
    /// </summary>
    void PlayGame()
    {
        IsPlaying = true;
        _canFireCannon = true;

        _promptBallSplat = false;
        _promptHalfway = false;
        _promptSpring = false;
        _requiresSpring = false;

        SetupRound();
        BuildGrid();

        // The drag prompt is offered only in round 0 and after a 5 second delay. It shows only if
        // BuildGrid stored onboarding targets, which requires FillAllButOneTile in that round.
        if (_rounds == 0)
        {
            if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(RoboLogicOnboardingStep.DragDrop.ToString()))
            {
                StartCoroutine(ShowOnboardingStep(RoboLogicOnboardingStep.DragDrop, 5f));
            }
        }
    }

    void SetupRound()
    {
        // Throws if _rounds is outside RoundSettings, so the array must not be empty.
        RoboLogicRound setting = RoundSettings[_rounds];

        this.GridRows = setting.Rows;
        this.SpringTileSpawnChance = setting.SpringTileSpawnChance;
    }

    /// <summary>
    /// Advances and clamps. With three settings, _rounds goes 0, 1, 2, 2, ..., so the last setting
    /// repeats.
    /// </summary>
    void NextRound()
    {
        _rounds++;
        _rounds = (_rounds >= RoundSettings.Length) ? RoundSettings.Length - 1 : _rounds;
    }

    /// <summary>
    /// Linear search of BallColors; the first match wins and red is the fallback.
    /// </summary>
    Color GetBallColor(RoboLogicBallColor ballColor)
    {
        for (int i = 0; i < BallColors.Length; i++)
        {
            if (BallColors[i].BallColor == ballColor)
            {
                return BallColors[i].Color;
            }
        }

        return Color.red;
    }

    #endregion

    #region update loop

    /// <summary>
    /// Editor-only debug controls, checked once per frame.
    /// </summary>
    void Update()
    {
        if (Application.isEditor && Application.isPlaying)
        {
            // in editor function
            if (EditorRebuildGrid == true)
            {
                if (IsPlaying)
                {
                    EditorRebuildGrid = false;
                    NextRound();
                    PlayGame();
                }
            }

            if (EditorShowPath)
            {
                DebugDrawPath();
            }
        }
    }


    #endregion

    /// <summary>
    /// Plays at most one voice hint per splat, in priority order. The first splat of a round plays
    /// Oops. A later splat plays Almost once at least half of _gridSlots hold a tile. After that, a
    /// round with a spring plays UseSpring once. Each hint plays once per round.
    /// </summary>
    public void OnBallSplat()
    {
        if (!IsPlaying)
            return;

        bool didSplatHala = false;

        if (!_promptBallSplat)
        {
            _promptBallSplat = true;
            didSplatHala = true;

            Managers.SoundManager.PlaySound(SoundId.RoboLogic_Oops);
        }

        if (!didSplatHala && !_promptHalfway)
        {
            int numSlotsUsed = 0;
            for (int i = 0; i < _gridSlots.Count; i++)
            {
                if (_gridSlots[i] != null && _gridSlots[i].Tile != null)
                {
                    numSlotsUsed++;
                }
            }

            // Half the slot count is rounded: with 6 slots the hint needs 3 filled. With
            // FillAllButOneTile the empty slot was removed from _gridSlots, so the remaining
            // prefilled slots already meet the threshold.
            if (numSlotsUsed >= Mathf.RoundToInt((float)_gridSlots.Count * 0.5f))
            {
                _promptHalfway = true;
                didSplatHala = true;

                Managers.SoundManager.PlaySound(SoundId.RoboLogic_Almost);
            }
        }

        if (!didSplatHala && _requiresSpring && !_promptSpring)
        {
            _promptSpring = true;
            didSplatHala = true;

            Managers.SoundManager.PlaySound(SoundId.RoboLogic_UseSpring);
        }
    }
    
    /// <summary>
    /// The IsPlaying guard lets this run only once per round. It stops play, plays the hit effect,
    /// grants the reward after 2 seconds, discards any dragged tile and every live ball, and starts
    /// the board slide-out after the same 2 seconds.
    /// </summary>
    public void OnBallHitTarget()
    {
        if (!IsPlaying)
            return;

        IsPlaying = false;

        // spawn FX
        SpawnEffect(TargetHitFX, TargetHitFXPos.position);

        // give user reward
        StartCoroutine(DelayGiveReward(2.0f));

        if (_dragTile != null)
        {
            DespawnTile(_dragTile);
            _dragTile = null;
        }

        if (_ballsSpawnPool != null)
        {
            _ballsSpawnPool.DespawnAll();
        }

        AnimateBoard(true, 2.0f);

        Managers.SoundManager.PlaySound(SoundId.RoboLogic_Encourage);
    }


    #region BOARD 

    /// <summary>
    /// Builds a two-step tween on one track: a wait of delay seconds whose callback plays the
    /// NextLevel sound, then a local move of the board. Sliding out targets ScreenRightEdge's
    /// position and finishes in OnAnimateBoardOut; sliding in targets local zero.
    /// </summary>
    void AnimateBoard(bool animateOut = true, float delay = 0.0f)
    {
        Vector3 pos = animateOut ? ScreenRightEdge.position : Vector3.zero;

        RedTween.Set aseq = RedTween.CreateSet("AnimateBoard");

        aseq.Track(0, true).AddWait(delay, () =>
        {
            Managers.SoundManager.PlaySound(SoundId.RoboLogic_NextLevel);
        });

        aseq.Track(0, true).AddLocalMoveTo(Board, pos, BoardAnimateTime, animateOut ? BoardAnimateOutEase : BoardAnimateInEase, () =>
        {
            if (animateOut)
            {
                OnAnimateBoardOut();
            }
        });

        aseq.Play();

        _animations.Add(aseq);

    }

    /// <summary>
    /// Runs when the board is off screen, so the new grid is built out of view. The order matters:
    /// the round advances first so PlayGame reads the next settings, old splats are cleared, and
    /// only then does the board jump to the left edge and slide in.
    /// </summary>
    void OnAnimateBoardOut()
    {
        // get next round settings
        NextRound();

        // despawn old grid and build next
        if (_ballSplatFXSpawnPool != null)
        {
            _ballSplatFXSpawnPool.DespawnAll();
        }

        // play next game
        PlayGame();

        // move board back
        Board.transform.position = ScreenLeftEdge.position;
        AnimateBoard(false, 0);
    }

    /// <summary>
    /// A shuffle bag: when the index is 0 the array is reshuffled, and each later call takes the
    /// next sprite. With 3 sprites, the calls show the shuffled indices 0, 1, 2, then the index
    /// hits Length, resets to 0 and triggers a new shuffle. Each background therefore appears once
    /// per cycle.
    /// </summary>
    void PickRandomBoardBG()
    {
        if (_boardBGIndex == BoardBGs.Length)
        {
            _boardBGIndex = 0;
        }

        if (_boardBGIndex == 0)
        {
            var list = new List<Sprite>(BoardBGs);
            list = list.OrderBy(a => System.Guid.NewGuid()).ToList();
            BoardBGs = list.ToArray();
        }

        BoardBG.sprite = BoardBGs[_boardBGIndex];
        _boardBGIndex++;
    }



    #endregion


    /// <summary>
    /// Build the full grid and all possible paths the ball can take.
    /// </summary>
    void BuildGrid()
    {
        // These pools also hold the drawer's slots and tiles, so the drawer is cleared here too
        // and LoadDrawer respawns it below.
        if (_slotsSpawnPool != null)
        {
            _slotsSpawnPool.DespawnAll();
        }

        if (_tilesSpawnPool != null)
        {
            _tilesSpawnPool.DespawnAll();
        }

        // build empty grid.
        _path = new List<List<RoboLogicInputDirection>>();
        // Every cell starts as None with an empty candidate list. A cell stays None if the path
        // never visits it.
        _directions = new List<List<List<RoboLogicInputDirection>>>();
        for (int i = 0; i < GridRows; i++)
        {
            _path.Add(new List<RoboLogicInputDirection>());
            _directions.Add(new List<List<RoboLogicInputDirection>>());
            for (int j = 0; j < GridColumns; j++)
            {
                _path[i].Add(RoboLogicInputDirection.None);
                _directions[i].Add(new List<RoboLogicInputDirection>());
            }
        }

        // adjust grid group's position to center the grid vertically
        if (GridRows == 1)
        {
            // Shifts small grids down so they sit centred: one row drops a full spacing and two
            // rows drop half a spacing.
            GridGroup.transform.localPosition = _gridStartPos - new Vector3(0, GridSpacing.y, 0);
        }
        else if (GridRows == 2)
        {
            GridGroup.transform.localPosition = _gridStartPos - new Vector3(0, GridSpacing.y * 0.5f, 0);
        }
        else
        {
            GridGroup.transform.localPosition = _gridStartPos;
        }

        // randomize the starting row and adjust cannon's position
        int startRow = UnityEngine.Random.Range(0, GridRows);
        // stop launch from being too high or too low
        startRow = Mathf.Clamp(startRow, 0, 1);
        Vector3 cannonPos = Cannon.transform.localPosition;
        // The start row is drawn at random and then clamped, so it is always 0 or 1. With 3 rows,
        // Range gives 0, 1 or 2 and a 2 becomes 1. The cannon is placed on that row.
        cannonPos.y = Grid.localPosition.y - (GridSpacing.y * startRow);
        Cannon.transform.localPosition = cannonPos;
        // randomize the target row and adjust target's position
        int targetRow = UnityEngine.Random.Range(0, GridRows);
        Vector3 targetPos = Target.transform.localPosition;
        // The target may sit on any row. The path only steers toward it in the last two columns,
        // and the steering is skipped where the neighbour cell above or below is already used.
        targetPos.y = Grid.localPosition.y - (GridSpacing.y * targetRow);
        Target.transform.localPosition = targetPos;

        // build random path
        int row = startRow;
        int col = 0;
        RoboLogicInputDirection lastDir = RoboLogicInputDirection.None;
        List<RoboLogicInputDirection> availDir = new List<RoboLogicInputDirection>();
        // A sliding window of the four most recent directions, newest at index 0. It starts as
        // None, so at least four moves are needed before a spring can qualify.
        List<RoboLogicInputDirection> lastFourDirs = new List<RoboLogicInputDirection>();
        for (int i = 0; i < _springTileSameDirRequired; i++)
        {
            lastFourDirs.Add(RoboLogicInputDirection.None);
        }

        // Walks the path one cell at a time, with row and col as the current cell. Right advances
        // j along the row. Down and Up change row and break so the outer loop resumes on the new
        // row at column col. The walk ends when col passes the last column, because every later
        // row's inner loop then starts past its end.
        for (int i = row; i < _path.Count; i++)
        {
            for (int j = col; j < _path[i].Count; j++)
            {
                availDir = new List<RoboLogicInputDirection>();

                // the first cell next to the cannon may go right, down or up
                if (i == startRow && j == 0)
                {
                    availDir.Add(RoboLogicInputDirection.Right);

                    // The first cell may also go down unless it is on the last row, and up unless
                    // it is on row 0.
                    if (GridRows > 1 && i < _path.Count - 1)
                        availDir.Add(RoboLogicInputDirection.Down);

                    if (i > 0)
                        availDir.Add(RoboLogicInputDirection.Up);
                }
                // the last 2 columns steer the path toward the target row
                else if (j >= _path[i].Count - 2)
                {
                    // connect down slot tile to up tile
                    if (i < targetRow && j > 0 && _path[i + 1][j - 1] == RoboLogicInputDirection.None)
                    {
                        // Above the target row, the path goes down only if the cell below and one
                        // column left is free.
                        availDir.Add(RoboLogicInputDirection.Down);
                    }
                    // connect up slot tile to down tile
                    else if (i > targetRow && j > 0 && _path[i - 1][j - 1] == RoboLogicInputDirection.None)
                    {
                        availDir.Add(RoboLogicInputDirection.Up);
                    }
                    else
                    {
                        availDir.Add(RoboLogicInputDirection.Right);
                    }
                }
                // right, plus up or down where the neighbouring cells are free
                else
                {
                    // always allow right
                    availDir.Add(RoboLogicInputDirection.Right);

                    // Up is allowed only if the cell above and the cell above-left are both unused
                    // (or the column is 0). Down follows the same rule for the row below. This
                    // keeps vertical moves out of cells the path already uses.
                    if (i > 0 && _path[i - 1][j] == RoboLogicInputDirection.None)
                    {
                        if ((j > 0 && _path[i - 1][j - 1] == RoboLogicInputDirection.None) || j == 0)
                        {
                            availDir.Add(RoboLogicInputDirection.Up);
                        }
                    }

                    if (i < _path.Count - 1 && _path[i + 1][j] == RoboLogicInputDirection.None)
                    {
                        if ((j > 0 && _path[i + 1][j - 1] == RoboLogicInputDirection.None) || j == 0)
                        {
                            availDir.Add(RoboLogicInputDirection.Down);
                        }
                    }
                }

                if (availDir.Count > 0)
                {
                    // One candidate is picked at random. The full candidate list is kept in
                    // _directions for DebugDrawPath.
                    lastDir = availDir[UnityEngine.Random.Range(0, availDir.Count)];
                    _path[i][j] = lastDir;
                    _directions[i][j] = availDir;

                    lastFourDirs.Insert(0, lastDir);
                    lastFourDirs.RemoveAt(lastFourDirs.Count - 1);
                    bool canAddSpring = false;
                    // The step qualifies for a spring only when all four window entries are equal
                    // and none is None, meaning the last four moves went the same way.
                    if (lastFourDirs[lastFourDirs.Count - 1] != RoboLogicInputDirection.None)
                    {
                        canAddSpring = true;
                        for (int ti = _springTileSameDirRequired - 1; ti > 0; ti--)
                        {
                            if (lastFourDirs[ti] != lastFourDirs[ti - 1])
                            {
                                canAddSpring = false;
                                break;
                            }
                        }
                    }

                    // The spring replaces the middle of the straight run. For four Rights ending
                    // at column 5, column 4 becomes None (no slot) and column 3 becomes HighJump.
                    // Down and Up do the same in the column, two and one rows behind the current
                    // cell.
                    if (canAddSpring && MathUtils.RandomChance(SpringTileSpawnChance))
                    {
                        // replace 2nd to last direction with none and last direction with HighJump
                        if (lastDir == RoboLogicInputDirection.Down)
                        {
                            _path[i - 1][j] = RoboLogicInputDirection.None;
                            _path[i - 2][j] = RoboLogicInputDirection.HighJump;
                            _directions[i - 1][j] = new List<RoboLogicInputDirection>();
                            _directions[i - 2][j] = new List<RoboLogicInputDirection>();

                            _requiresSpring = true;
                        }
                        else if (lastDir == RoboLogicInputDirection.Up)
                        {
                            _path[i + 1][j] = RoboLogicInputDirection.None;
                            _path[i + 2][j] = RoboLogicInputDirection.HighJump;
                            _directions[i + 1][j] = new List<RoboLogicInputDirection>();
                            _directions[i + 2][j] = new List<RoboLogicInputDirection>();

                            _requiresSpring = true;
                        }
                        else if (lastDir == RoboLogicInputDirection.Right)
                        {
                            _path[i][j - 1] = RoboLogicInputDirection.None;
                            _path[i][j - 2] = RoboLogicInputDirection.HighJump;
                            _directions[i][j - 1] = new List<RoboLogicInputDirection>();
                            _directions[i][j - 2] = new List<RoboLogicInputDirection>();

                            _requiresSpring = true;
                        }
                        else if (lastDir == RoboLogicInputDirection.Left)
                        {
                            _path[i][j + 1] = RoboLogicInputDirection.None;
                            _path[i][j + 2] = RoboLogicInputDirection.HighJump;
                            _directions[i][j + 1] = new List<RoboLogicInputDirection>();
                            _directions[i][j + 2] = new List<RoboLogicInputDirection>();

                            _requiresSpring = true;
                        }

                        // Setting one older window entry to None blocks the very next move from
                        // qualifying for another spring.
                        lastFourDirs[lastFourDirs.Count - 2] = RoboLogicInputDirection.None;
                    }


                    bool changedRow = false;

                    // Up sets i to row - 1 because the outer loop's increment brings i back to the
                    // new row. Down needs no change because the increment already lands on row +
                    // 1.
                    switch (lastDir)
                    {
                        case RoboLogicInputDirection.Up:
                            row--;
                            i = row - 1;
                            changedRow = true;
                            break;
                        case RoboLogicInputDirection.Down:
                            row++;
                            changedRow = true;
                            break;
                        case RoboLogicInputDirection.Left:
                            col--;
                            j = col;
                            break;
                        case RoboLogicInputDirection.Right:
                            col++;
                            break;
                    }

                    if (changedRow)
                        break;
                }
            }
        }

        // draw path
        _gridSlots = new List<RoboLogicInputSlot>();
        // Filled in step with _gridSlots, so index k of both lists is the same path cell in
        // row-major order. BuildGrid's prefill relies on this.
        List<RoboLogicInputType> _gridSlotDir = new List<RoboLogicInputType>();
        for (int i = 0; i < _path.Count; i++)
        {
            for (int j = 0; j < _path[i].Count; j++)
            {
                // set up the grid - empty or with input tile
                RoboLogicInputSlot slot;
                Vector3 slotPos = Vector3.zero;
                bool produceSlot = false;
                bool addToRoundSlots = false;
                // Only path cells get a slot unless EditorShowGrid is on in the editor. Even then,
                // off-path slots stay out of _gridSlots.
                if (_path[i][j] != RoboLogicInputDirection.None)
                {
                    produceSlot = true;
                    addToRoundSlots = true;
                }
                else
                {
                    // this is an empty slot that will help the round rules. We want to let the player fill 
                    // in where the ball might fly to assist in the success of a direct hit on the target
                    if (Application.isEditor && EditorShowGrid)
                    {
                        produceSlot = true;
                        addToRoundSlots = false;
                    }
                    else
                    {
                        produceSlot = false;
                        addToRoundSlots = false;
                    }
                }

                if (produceSlot)
                {
                    // for debugging
                    if (Application.isEditor && EditorShowPath)
                    {
                        // The debug view shows the expected answer on each slot; normal play shows
                        // empty slots.
                        slot = SpawnSlot(InputDirectionToInputType(_path[i][j]));
                    }
                    else
                    {
                        slot = SpawnSlot(RoboLogicInputType.Empty);
                    }

                    slot.transform.SetParent(Grid, false);
                    slotPos.x = GridSpacing.x * j;
                    slotPos.y = -GridSpacing.y * i;
                    slot.transform.localPosition = slotPos;

                    if (addToRoundSlots)
                    {
                        _gridSlots.Add(slot);
                        _gridSlotDir.Add(InputDirectionToInputType(_path[i][j]));
                    }
                }
            }
        }

        // load pickup drawer
        LoadDrawer();

        // pick a board BG
        PickRandomBoardBG();

        // fill in all but one grid slots
        RoboLogicInputTile tile;
        // Removing the chosen index from both lists keeps them aligned. Every remaining path slot
        // then receives its correct tile, placed just as a player drop would place it.
        RoboLogicRound setting = RoundSettings[_rounds];
        if (setting.FillAllButOneTile)
        {
            int rnd = UnityEngine.Random.Range(0, _gridSlots.Count);

            // store onboarding data
            if (_rounds == 0)
            {
                // Round 0 records the open slot and the drawer tile of the matching type for the
                // onboarding drag prompt.
                _onboardingEmptySlot = _gridSlots[rnd];
                _onboardingDragTarget = GetDrawerTile(_gridSlotDir[rnd]);
            }

            _gridSlots.RemoveAt(rnd);
            _gridSlotDir.RemoveAt(rnd);

            for (int i = 0; i < _gridSlots.Count; i++)
            {
                if (_gridSlots[i])
                {
                    tile = SpawnTile(_gridSlotDir[i]);
                    if (tile)
                    {
                        tile.transform.position = _gridSlots[i].transform.position;
                        tile.transform.SetParent(Grid);

                        tile.OnPlaced(_gridSlots[i]);

                        _gridSlots[i].OnDroppedTile(tile);
                    }
                }
            }
        }
    }

    #region helper functions

    /// <summary>
    /// For each cell, draws one line per candidate direction for one frame: the chosen direction in
    /// green at full spacing and the rejected ones in yellow at half length.
    /// </summary>
    void DebugDrawPath()
    {
        Color c = Color.yellow;
        Vector3 pos = Vector3.zero;
        Vector2 spacing = GridSpacing;
        bool pathPiece = false;
        for (int i = 0; i < _directions.Count; i++)
        {
            for (int j = 0; j < _directions[i].Count; j++)
            {
                pos.x = GridSpacing.x * j;
                pos.y = -GridSpacing.y * i;

                for (int z = 0; z < _directions[i][j].Count; z++)
                {
                    pathPiece = _directions[i][j][z] == _path[i][j];

                    c = (pathPiece) ? Color.green : Color.yellow;
                    Vector3 worldPos = Grid.position + pos;
                    spacing = GridSpacing * (pathPiece ? 1 : 0.5f);
                    switch (_directions[i][j][z])
                    {
                        case RoboLogicInputDirection.Up:
                            Debug.DrawLine(worldPos, worldPos + (Vector3.up * spacing.y), c, Time.deltaTime);
                            break;
                        case RoboLogicInputDirection.Down:
                            Debug.DrawLine(worldPos, worldPos + (Vector3.down * spacing.y), c, Time.deltaTime);
                            break;
                        case RoboLogicInputDirection.Left:
                            Debug.DrawLine(worldPos, worldPos + (Vector3.left * spacing.x), c, Time.deltaTime);
                            break;
                        case RoboLogicInputDirection.Right:
                            Debug.DrawLine(worldPos, worldPos + (Vector3.right * spacing.x), c, Time.deltaTime);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// HighJump maps to the Spring tile; any other value falls back to Empty.
    /// InputTypeToInputDirection is its inverse.
    /// </summary>
    public RoboLogicInputType InputDirectionToInputType(RoboLogicInputDirection direction)
    {
        switch (direction)
        {
            case RoboLogicInputDirection.None:
                return RoboLogicInputType.Empty;
            case RoboLogicInputDirection.Left:
                return RoboLogicInputType.Left;
            case RoboLogicInputDirection.Right:
                return RoboLogicInputType.Right;
            case RoboLogicInputDirection.Up:
                return RoboLogicInputType.Up;
            case RoboLogicInputDirection.Down:
                return RoboLogicInputType.Down;
            case RoboLogicInputDirection.HighJump:
                return RoboLogicInputType.Spring;
        }

        return RoboLogicInputType.Empty;
    }

    public RoboLogicInputDirection InputTypeToInputDirection(RoboLogicInputType inputType)
    {
        switch (inputType)
        {
            case RoboLogicInputType.Empty:
                return RoboLogicInputDirection.None;
            case RoboLogicInputType.Left:
                return RoboLogicInputDirection.Left;
            case RoboLogicInputType.Right:
                return RoboLogicInputDirection.Right;
            case RoboLogicInputType.Up:
                return RoboLogicInputDirection.Up;
            case RoboLogicInputType.Down:
                return RoboLogicInputDirection.Down;
            case RoboLogicInputType.Spring:
                return RoboLogicInputDirection.HighJump;
        }

        return RoboLogicInputDirection.None;
    }

    /// <summary>
    /// Check the given position. If there is an active input slot or input tile on it.
    /// </summary>
    /// <param name="position"></param>
    public bool CheckPosition(Vector3 position, out RoboLogicInputTile hitTile)
    {
        // Converts the world point to the screen and uses the same raycasts as a drag drop,
        // including the fallback from a covering tile to its slot. A placed tile there is returned
        // in hitTile with a false result. Otherwise the result is true only if the target collider
        // is hit; an empty slot or nothing at all gives false and null.
        hitTile = null;
        bool hitTarget = false;

        // convert world position to screen position
        Vector3 pos = EnvCamera.WorldToScreenPoint(position);

        // check for input slots
        RoboLogicInputSlot slot = CheckRay<RoboLogicInputSlot>(pos);

        // check for input tiles
        if (slot == null)
        {
            RoboLogicInputTile tile = CheckRay<RoboLogicInputTile>(pos);

            if (tile != null)
            {
                if (tile.State == RoboLogicInputTileState.Placed)
                {
                    if (tile.Slot != null)
                    {
                        slot = tile.Slot;
                    }
                }
            }
        }

        // if we are at the input grid and have a valid tile
        if (slot != null && slot.Tile != null && slot.Tile.State == RoboLogicInputTileState.Placed)
        {
            hitTile = slot.Tile;
        }
        else
        {
            // check for cannon endpoint
            // if we are at the end of the input (target location)
            Collider col = CheckRay<Collider>(pos);

            if (col != null && col == TargetCollider)
            {
                hitTarget = true;
            }
        }

        return hitTarget;
    }

    /// <summary>
    /// Get the first tile position based on the cannon position and grid spacing. If
    /// the tile doesn't exist, return the adjacent empty position.
    /// </summary>
    /// <returns></returns>
    public Vector3 GetFirstTilePosition()
    {
        // Looks one grid spacing right of the cannon. If a placed tile is there, its snapped
        // position is returned; otherwise the raw offset point is returned.
        Vector3 pos = Cannon.position;
        pos.x += GridSpacing.x;

        RoboLogicInputTile t;
        CheckPosition(pos, out t);

        if (t)
        {
            return t.transform.position;
        }

        return pos;
    }

    #endregion

    #region spawn & despawn slots, tiles & balls


    public RoboLogicInputSlot SpawnSlot(RoboLogicInputType inputType)
    {
        RoboLogicInputSlot g = null;
        // Throws if Load has not yet created the pool. Setup hands the slot this controller and
        // the type to show.
        GameObject go = _slotsSpawnPool.Spawn(InputSlotPrefab.gameObject);

        if (go)
        {
            g = go.GetComponent<RoboLogicInputSlot>();

            if (g)
            {
                g.Setup(this, inputType);
            }
        }

        return g;
    }

    public void DespawnSlot(RoboLogicInputSlot slot)
    {
        if (slot != null && _slotsSpawnPool != null)
        {
            _slotsSpawnPool.Despawn(slot.gameObject);
        }
    }

    public RoboLogicInputTile SpawnTile(RoboLogicInputType inputType)
    {
        RoboLogicInputTile g = null;
        // Used both to fill the drawer and to create each dragged or prefilled tile. Every tile is
        // set up with this controller and its type.
        GameObject go = _tilesSpawnPool.Spawn(InputTilePrefab.gameObject);

        if (go)
        {
            g = go.GetComponent<RoboLogicInputTile>();

            if (g)
            {
                g.Setup(this, inputType);
            }
        }

        return g;
    }

    public void DespawnTile(RoboLogicInputTile tile)
    {
        if (tile != null && _tilesSpawnPool != null)
        {
            _tilesSpawnPool.Despawn(tile.gameObject);
        }
    }

    #endregion

    #region Input drawer

    /// <summary>
    /// Rebuilt after every BuildGrid, because BuildGrid despawns the pools that hold the drawer.
    /// Empty and Left get no drawer tile.
    /// </summary>
    void LoadDrawer()
    {
        _drawerTiles = new List<RoboLogicInputTile>();

        // load list of RoboLogicInputType enums; Empty and Left get no drawer tile
        RoboLogicInputType[] types = System.Enum.GetValues(typeof(RoboLogicInputType)) as RoboLogicInputType[];

        RoboLogicInputTile tile;
        RoboLogicInputSlot slot;
        Vector3 pos = Vector3.zero;
        // Centres the tiles: skipping two types leaves Length - 2 tiles, and the first sits at
        // -(Length - 3) / 2 spacings. With six enum values and spacing 2, the four tiles sit at x
        // = -3, -1, 1 and 3.
        pos.x = ((types.Length - 3) * 0.5f) * -DrawerSpacing;

        for (int i = 0; i < types.Length; i++)
        {
            if (types[i] != RoboLogicInputType.Empty && types[i] != RoboLogicInputType.Left)
            {
                slot = SpawnSlot(types[i]);
                slot.transform.SetParent(InputDrawer, false);
                slot.transform.localPosition = pos;
                // The drawer slot collider is turned off so a drop over the drawer never finds a
                // slot and the tile falls back to OnDropped.
                slot.ColliderRef.enabled = false;

                tile = SpawnTile(types[i]); // For each enum choice in the list, create a tile
                tile.transform.SetParent(InputDrawer, false); // Assign each tile to the Input Drawer
                tile.transform.localPosition = pos; // Set up the position of the tiles in the drawer
                _drawerTiles.Add(tile); // Add those tiles to the list

                pos.x += DrawerSpacing;
            }
        }
    }

    /// <summary>
    /// Returns the first drawer tile of the type, or null if none exists (for example Empty or
    /// Left).
    /// </summary>
    RoboLogicInputTile GetDrawerTile(RoboLogicInputType inputType)
    {
        for (int i = 0; i < _drawerTiles.Count; i++)
        {
            if (_drawerTiles[i] && _drawerTiles[i].InputType == inputType)
            {
                return _drawerTiles[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Shows the hidden drawer tile again with a pop: it starts smaller and higher, then scales to
    /// 1 and moves back to its resting spot on two parallel tracks.
    /// </summary>
    void ResetDrawerTile(RoboLogicInputType inputType)
    {
        RoboLogicInputTile dt = GetDrawerTile(inputType);

        if (dt)
        {
            dt.transform.localScale = Vector3.one * DrawerTileAnimateScale;
            Vector3 pos = dt.transform.localPosition;
            Vector3 upPos = pos;
            upPos.y += DrawerTileAnimateY;
            dt.transform.localPosition = upPos;

            dt.ToggleVisible(true);

            RedTween.Set aseq = RedTween.CreateSet("AnimateDrawerTile");

            aseq.Track(0, true).AddScaleTo(dt.gameObject, 1.0f, DrawerTileAnimateTime, DrawerTileAnimateEase);
            aseq.Track(1, true).AddLocalMoveTo(dt.gameObject, pos, DrawerTileAnimateTime, DrawerTileAnimateEase);

            aseq.Play();

            _animations.Add(aseq);
        }
    }

    #endregion

    #region Cannon

    /// <summary>
    /// Swaps between the up and down sprites; only the press plays a sound.
    /// </summary>
    void ToggleCannonButton(bool isDown)
    {
        CannonButtonUp.gameObject.SetActive(!isDown);
        CannonButtonDown.gameObject.SetActive(isDown);

        if (isDown)
        {
            Managers.SoundManager.PlaySound(SoundId.RoboLogic_LaunchButton);
        }
    }

    /// <summary>
    /// Sends the fire trigger only while no shot is in progress. Presses during the animation are
    /// ignored until OnCannonFired runs.
    /// </summary>
    void FireCannon()
    {
        if (_canFireCannon)
        {
            _canFireCannon = false;

            // play animation
            CannonAnimator.SetTrigger("Fire");

            Managers.SoundManager.PlaySound(SoundId.RoboLogic_Launch);
        }
    }

    /// <summary>
    /// Called from animation event on the cannon
    /// </summary>
    public void OnCannonFired()
    {
        // The flag is reset even when play has stopped. A ball is only spawned while a round is
        // active.
        _canFireCannon = true;

        if (IsPlaying)
        {
            SpawnBall();

            // spawn FX
            SpawnEffect(CannonFireFX, CannonFirePos.position);
        }
    }
    

    public RoboLogicBall SpawnBall()
    {
        RoboLogicBall g = null;
        // Throws if the ball pool has not been created. Each ball starts at the fire position and
        // is set up with this controller.
        GameObject go = _ballsSpawnPool.Spawn(BallPrefab.gameObject);

        if (go)
        {
            g = go.GetComponent<RoboLogicBall>();

            if (g)
            {
                g.transform.position = CannonFirePos.position;
                g.Setup(this);
            }
        }

        return g;
    }

    public void DespawnBall(RoboLogicBall ball)
    {
        if (ball != null && _slotsSpawnPool != null)
        {
            _ballsSpawnPool.Despawn(ball.gameObject);
        }
    }

    /// <summary>
    /// Board splats are jittered by up to 0.3 units in x and y and turned by up to 45 degrees, so
    /// repeated hits do not stack exactly.
    /// </summary>
    public void SpawnBallSplatFX(Vector3 position, RoboLogicBallColor ballColor, bool hitTarget = false)
    {
        RoboLogicBallSplatFX prefab = hitTarget ? BallSplatTargetFX : BallSplatFX;

        GameObject go = _ballSplatFXSpawnPool.Spawn(prefab.gameObject);

        if (go)
        {
            RoboLogicBallSplatFX ballFX = go.GetComponent<RoboLogicBallSplatFX>();

            if (ballFX)
            {
                if (!hitTarget)
                {
                    float offset = 0.3f;
                    position.x += UnityEngine.Random.Range(-offset, offset);
                    position.y += UnityEngine.Random.Range(-offset, offset);
                }

                ballFX.transform.position = position;

                if (!hitTarget)
                {
                    float rotOffset = 45f;
                    Vector3 ballColorRot = ballFX.transform.rotation.eulerAngles;
                    ballColorRot.z += UnityEngine.Random.Range(-rotOffset, rotOffset);
                    ballFX.transform.rotation = Quaternion.Euler(ballColorRot);
                }

                // Parenting with world position kept lets splats slide with the board;
                // OnAnimateBoardOut despawns them.
                ballFX.transform.SetParent(Board.transform, true);
                ballFX.SetColor(GetBallColor(ballColor));

                if (!hitTarget)
                {
                    // Each board splat sorts above the last, from -100 up to -11, then wraps back
                    // to -100. The target splat always uses order 2.
                    ballFX.SetSpriteOrder(_splatFXLayerOrder);
                    _splatFXLayerOrder++;
                    if (_splatFXLayerOrder >= -10)
                    {
                        _splatFXLayerOrder = -100;
                    }
                }
                else
                {
                    ballFX.SetSpriteOrder(2);
                }
            }
        }
    }

    #endregion

    #region spawn & despawn FX

    /// <summary>
    /// Returns null when the prefab is null. The effect receives the effects pool in Setup.
    /// </summary>
    SimpleEffect SpawnEffect(SimpleEffect effectPrefab, Vector3 position)
    {
        SimpleEffect se = null;

        if (effectPrefab != null)
        {
            GameObject go = _effectsSpawnPool.Spawn(effectPrefab.gameObject);

            if (go)
            {
                se = go.GetComponent<SimpleEffect>();

                if (se)
                {
                    se.transform.position = position;
                    se.Setup(_effectsSpawnPool);
                }
            }
        }

        return se;
    }

    /// <summary>
    /// Throws if called before the effects pool exists.
    /// </summary>
    void DespawnEffect(SimpleEffect effect)
    {
        if (effect != null)
        {
            _effectsSpawnPool.Despawn(effect.gameObject);
        }
    }

    void DestroyAllEffects()
    {
        if (_effectsSpawnPool != null)
        {
            _effectsSpawnPool.DestroyAll();
        }
    }

    #endregion


    /// <summary>
    /// The delay matches the 2 second board slide-out delay in OnBallHitTarget.
    /// </summary>
    IEnumerator DelayGiveReward(float delay)
    {
        yield return new WaitForSeconds(delay);

        GiveReward();
    }

    void GiveReward()
    {
        Managers.RewardManager.AddCreativityDust(RewardSize, OnGiveRewardComplete);
    }

    void OnGiveRewardComplete(CreativityFillReturnType type)
    {
    }

    #region Onboarding

    /// <summary>
    /// Waits first so prompts can be staggered. The drag prompt needs both onboarding references
    /// and animates from the drawer tile to the empty slot. The tap prompt points at the cannon
    /// button.
    /// </summary>
    IEnumerator ShowOnboardingStep(RoboLogicOnboardingStep step, float delay = 0.0f)
    {
        yield return new WaitForSeconds(delay);

        switch (step)
        {
            case RoboLogicOnboardingStep.DragDrop:

                if (_onboardingDragTarget != null && _onboardingEmptySlot != null)
                {
                    Managers.SoundManager.PlaySound(SoundId.RoboLogic_Instruction);

                    Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new[]
                    {
                        _onboardingDragTarget.transform.position, 
                        _onboardingEmptySlot.transform.position
                    }, 1f, 0.5f));
                }
                break;

            case RoboLogicOnboardingStep.Tap:

                Managers.SoundManager.PlaySound(SoundId.RoboLogic_UseLaunch);

                Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP, new[]
                {
                    CannonButtonUp.transform.position
                }, 1f, 0.5f));
                break;
        }
    }

    #endregion
}
