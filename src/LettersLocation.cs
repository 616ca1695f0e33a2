using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Red;

/// <summary>
/// The letters location is Tato's reading, writing, and arts and crafts activity.
/// It has two states:
/// 1. Spell out a random word.
/// 2. Draw each letter of the spelled word
/// </summary>
public class LettersLocation : LocationController, InputInterfaces.ITapListener, InputInterfaces.IDragListener, InputInterfaces.IUpListener, InputInterfaces.IDownListener
{
    /// <summary>
    /// The states of the letters location
    /// </summary>
    public enum LettersState
    {
        SpellWord = 0,  // spelling out a word
        DrawWord        // drawing each letter in the spelled word
    }

    /// <summary>
    /// The ordered onboarding steps for this location
    /// </summary>
    private enum LettersOnboardingStep
    {
        DragDrop = 0,   // 1st. step is spelling / dragging letters
        DrawLetter      // 2nd. step is to draw the letter
    }

    #region Member Fields

    /* * * Serialized Members * * */

    [Header("Editor")]
    public bool EditorTestOnboarding;               // For the editor to run through onboarding steps
    public bool EditorUseTestWord;                  // For the editor to start spelling out the test word
    public string EditorTestWord = string.Empty;    // The word to spell out if EditorUseTestWord is true
    public bool EditorShuffleLetters;               // For the editor to reshuffle pick letters
    public bool EditorSkipSpelling;                 // For the editor to skip spelling the word and go straight to drawing (for testing Drawing)
    public LettersRound[] RoundSettings;            // The settings for each round
    public Camera CaptureCamera;                    // The camera used to capture the letters image

    // Rewards:
    [Header("Reward Settings:")]
    public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;   // The creativity dust reward settings

    // Settings:
    [Header("Settings:")]
    [Range(0f, 1f)]
    public float FillCompletionPercent = 0.85f; // How much percent of the letter must be filled to complete
    [MinMax(3, 5, true, true)]
    public Vector2 MinMaxLetters = new Vector2(3, 5);    // The min/max letters to use when spelling a word
    public string FirstWord = "FUN";                // The first word to use always during the first onboarding
    public float BrushSize = 260f;                  // The size of the brush when drawing a letter
    public float RainbowBrushDisPerColor = 500f;    // The distance a rainbow brush should travel before changing color
    public int PickLetterCount = 10;                // How many letters to create in the Pick area
    public int PickLetterSortOrder = 99;            // The sorting order for the pick letters
    public float PickLetterScale = 0.2f;            // The scale of the pick letters
    public float PickLetterZRotation = 10f;         // The z rotation offset for each pick letter
    public float PickLetterSpacing = 200f;          // The spacing between pick letters
    public float DragLetterScale = 0.22f;           // The scale of the pick letters once selected
    public int DragPickLetterSortOrder = 105;       // The sorting order of the pick letter when it is selected
    public int DropPickLetterSortOrder = 102;       // The sorting order of the pick letter when it is selected
    public float DropSlotSpacing = 200f;            // The spacing between drop slots
    public float DropLetterScale = 0.22f;           // The scale of the pick letter after it is dropped to its correct location
    public float DropLetterAnimateTime = .5f;       // The amount of time to animate the pick letter once it is dropped to its correct location
    public EaseType DropLetterAnimateEase = EaseType.EaseOutBack;   // The ease-type for the drop pick letter
    public Vector3 EditLettersGrpPos = new Vector3(0f, 60f, 0f);    // The position of the draw letters group during the drawing state
    public float EditLetterScale = 0.9f;            // The scale of the letters during the drawing state
    public float EditLetterSpacing = 1000f;         // The spacing between letters during the drawing state
    public float EditLetterAnimateTime = 1f;        // The amount of time to animate the letter when switching (to the next letter) during the drawing state
    public EaseType EditLetterAnimateEase = EaseType.EaseInOutBack; // The ease-type for the edit letter animate
    public float RevealWordCenterTime = 2f;         // The amount of time to animate the word to the center of the screen and fit it within the screen width after finished drawing
    public EaseType RevealWordCenterEase = EaseType.EaseInOutQuad;  // The ease-type for revealing the word (letters) at the center of the screen
    public float RevealWordKerningTime = 2f;        // The amount of time to animate letter kerning after revealing the word as the last step
    public EaseType RevealWordKerningEase = EaseType.EaseInOutQuad; // The ease-type for when kerning letters
    public float RevealWordSpacing = 100f;          // The spacing between letters after revealing the word as the last step
    public Vector2 CaptureSize = new Vector2(640, 480); // The render size of the letters capture
    public string CaptureLayer = "EggCapture";          // The layer to use when capturing the letters image

    /* * RefLinkerStart: DO NOT EDIT THIS BLOCK WITHOUT CHECKING THE LOCATION PIPELINE DOCUMENT * */
    // References:
    [Header("References:")]
    public Camera EnvCamera;                // The reference to the environment camera
    public GameObject SpellWordGrp;         // The reference with spell word ui buttons and associated objects
    public Transform PickLettersGrp;        // The reference of pick letters group
    public Transform DropLettersGrp;        // The reference of drop letters group
    public LettersDropSlot DropSlotPrefab;  // The reference for the drop slot prefab
    public SimpleEffect NewLetterFX;        // The reference of the new letter FX
    public SimpleEffect DropLetterCorrectFX;// The reference of the correct letter FX
    public Character CrayonCharacter;       // The reference of the crayon character
    public GameObject DrawLettersGrp;       // The reference of the draw letters group
    public GameObject LettersDrawing;       // The reference to the parent of the DrawLettersGrp, used for adjusting the drawing after it is complete
    public SurfaceManager SurfaceMgr;       // The reference of the surface manager for coloring/painting 
    public ColoringSurface DrawSurface;     // The reference of the surface that's used for the drawing of letters
    public MeshRenderer LettersDrawMesh;    // The reference of the mesh for showing the drawing (coloring) results
    public Transform LettersGrp;            // The reference of the letters group
    public Transform PullDown;              // A reference to the pull down group on the wall
    public SpriteRenderer DoodlesReveal;    // A reference to the full screen doodles image
    public SimpleEffect ConfettiFX;         // A reference to the confetti effect
    [EditorReadOnly]
    public LettersLocation.LettersState CurrentState;   // The current state of the location
    public LettersObject[] Letters;         // The array of captial letters
    public BezierPathDisplayStyle PathDisplayStyle; // The display style for the drawing pathways
    public LettersDrawLayers LettersDrawLayersPrefab;   // The prefab reference for spawning draw letters
    // RefLinkerEnd

    /* * * Non-Serialized Members * * */

    // References:
    private Letters_Ctrl _dialog;

    // Game State Vars:
    private bool _givenReward;                      // Whether or not the game progress reward has been given
    private SpawnPool _effectsSpawnPool;            // The FX Spawn pool
    private string _alphabet = "abcdefghijklmnopqrstuvwxyz";    // The alphabet string
    private string _wordFillCombos = "bx,cj,cv,cx,dx,fq,fx,gq,gx,hx,jc,jf,jg,jq,js,jv,jw,jx,jz,kq,kx,mx,px,pz,qb,qc,qd,qf,qg,qh,qj,qk,ql,qm,qn,qp,qs,qt,qv,qw,qx,qy,qz,sx,vb,vf,vh,vj,vm,vp,vq,vt,vw,vx,wx,xj,xx,zj,zq,zx,bq,bz,cf,cj,cv,cx,fq,fv,fx,fz,gq,gv,gx,hx,hz,jb,jd,jf,jg,jh,jl,jm,jp,jq,jr,js,jt,jv,jw,jx,jy,jz,kq,kx,kz,mx,mz,pq,pv,px,qb,qc,qd,qf,qg,qh,qj,qk,ql,qm,qn,qp,qq,qv,qw,qx,qy,qz,sx,tq,vb,vf,vh,vj,vk,vm,vp,vq,vw,vx,wq,wv,wx,xd,xj,xk,xr,xz,yq,yy,zf,zr,zx"; // The combos used when selecting a random letter after shuffling the word
    private List<string> _wordFillCombosList = new List<string>();  // All the combos split within a list
    private List<LetterWordData> _words = new List<LetterWordData>();   // The list of words, later-on filter by letter count
    private List<string> _usedWords = new List<string>();   // The list of used words so we don't repeat words during a play session
    private List<LettersObject> _pickLetters = new List<LettersObject>();   // Reference to the list of pick letters
    private List<LettersDropSlot> _dropSlots = new List<LettersDropSlot>(); // Reference to the list of drop slots
    private List<LettersObject> _drawLetters = new List<LettersObject>();   // Reference to the list of draw letters
    private List<Texture2D> _letterImages = new List<Texture2D>();          // Reference to a list of letter images after each is drawn
    private List<RedTween.Set> _animations = new List<RedTween.Set>();      // The list of animations
    private LetterWordData _currentWord;            // Reference to the current word
    private int _rounds = 0;                        // How many rounds have been played
    private int _spellLetterIndex = 0;              // The current letter index for spelling
    private LettersObject _dragLetter;              // The current letter being dragged (for spelling)
    private IEnumerator _wigglePickLetterAnswer;    // The current coroutine for wiggling the pick letter answer
    private bool _allowDragLetter = false;          // Whether or not dragging a letter is allowed
    private SoundId[] _letterSounds;                // The letter sounds
    private int _currentDrawLetterIndex = 0;        // The current letter being drawn index
    private float _pullDownScale = 1f;              // The initial scale of the pull down (will be reparented sometimes so need to set each time)
    private Vector3 _pullDownStartPos = Vector3.zero; // The initial local position of the pull down (will be reparented sometimes so need to set each time)
    private bool _playingSpraySFX = false;          // Whether or not the spray sfx is playing (this is a looped sfx)
    private bool _promptDrawLetter = false;         // If the onboarding should prompt for drawing a letter
    private bool _brushIsRainbow = false;           // Wether or not the brush is a rainbow brush type
    private RainbowBrush _rainbowBrush;             // The rainbow brush component
    private Color[] _colors;                        // The array of colors sorted by the editor pipeline display order

    #endregion

    #region LocationController Overrides

    /// <summary>
    /// Initialize this location
    /// </summary>
    protected override void Initialize()
    {
        // Start initialize async:
        StartCoroutine(InitializeAsync());
    }

    /// <summary>
    /// Terminate this location.
    /// </summary>
    public override void Terminate()
    {
        // Remove input listeners
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnUp);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(OnTap);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);

        // Unload assets
        Unload();

        // Call base class implementation
        base.Terminate();
    }

    /// <summary>
    /// Initialize the location asynchronously.
    /// </summary>
    protected override IEnumerator InitializeAsync()
    {
        // Subscribe to the global input pointer listeners
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(OnTap);
        GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);

        // Load sound bank
        yield return StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/learning"));

        // Load inventory items
        yield return StartCoroutine(Managers.Inventory.LoadType(InvType.Brush));

        // Load location assets
        yield return StartCoroutine(Load());

        // Preload dialog
        yield return Managers.DialogManager.ShowAsync<Letters_Ctrl>("LettersDialog", "Standard", null, null, OnDialogLoaded);

        // Initialize complete
        InitComplete(true);
    }

    /// <summary>
    /// Enter the location.
    /// </summary>
    protected override void Enter()
    {
        // Play intro VO
        Managers.SoundManager.PlaySound(SoundId.Letters_Intro);

        // Entered
        Entered(true);
    }

    /// <summary>
    /// Exit the location.
    /// </summary>
    /// <param name="back">Whether exit was invoked from a back action.</param>
    protected override void Exit(bool back)
    {
        // Actually close dialogs 'hidden', because LettersDialog is being
        // kept in the scene
        Managers.DialogManager.Remove("LettersDialog", null);

        // Exited
        Exited(true);
    }

    /// <summary>
    /// Gets the parent location (if any). An empty string or null means top-level.
    /// By default, locations are children of the HomeLocation ("LivingRoom").
    /// </summary>
    public override string Parent
    {
        get { return "LearningMap"; }
    }

    #endregion

    #region Input Listener Implementation

    /// <summary>
    /// On input tap.
    /// </summary>
    public void OnTap(Vector3 position)
    {
        // Don't allow tap letter when in DrawWord state, if we are dragging a letter, if the
        // current spell letter index is greater than the amount
        // of drop slots, or we are not allowed to drag letters
        if (CurrentState != LettersState.SpellWord || _dragLetter != null ||
            _spellLetterIndex >= _dropSlots.Count || !_allowDragLetter)
        {
            return;
        }

        // The spelling state:
        LettersObject letterObj = CheckRay2D<LettersObject>(position);

        // Check if object perceived is the answer to the current drop slot
        if (letterObj != null)
        {
            if (_dropSlots[_spellLetterIndex].Letter.Equals(letterObj.Letter))
            {
                // Correct, tween it, and drop it
                OnTapCorrectLetter(letterObj, _dropSlots[_spellLetterIndex]);
            }
            else
            {
                // Incorrect, play sfx
                Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Incorrect);
            }
        }
    }

    /// <summary>
    /// On input down.
    /// </summary>
    public void OnDown(Vector3 position)
    {
        // Is drawing state
        if (CurrentState == LettersState.DrawWord)
        {
            if (Managers.OnboardingManager.IsPlaying)
            {
                // Stop
                Managers.OnboardingManager.Stop();
            }

            // Play DrawingPressed FX
            Managers.SoundManager.PlaySound(SoundId.Letters_Spray_PaintPress);

            ToggleSpraySFX(true);
        }
    }

    /// <summary>
    /// Checks for down input.
    /// </summary>
    private void CheckForDownInput()
    {
        // Check for hold down
        if (CurrentState != LettersState.DrawWord)
        {
            // Not drawing state, so return
            return;
        }

        // If we are in 'drawing' state
        if (EnvCamera != null)
        {
            bool inputHeld = false;
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                inputHeld = true;
            }

            if (inputHeld)
            {
                Vector3 pos = Vector3.zero;
                if (Input.touchCount > 0)
                {
                    pos = Input.GetTouch(0).position;
                }
                else
                {
                    pos = Input.mousePosition;
                }

                if (_drawLetters.Count > 0 && _currentDrawLetterIndex >= 0 &&
                    _currentDrawLetterIndex < _drawLetters.Count)
                {
                    // One way to check the letter's progress is to test if the user's
                    // finger is on it, so mark the points; but this doesn't work great
                    // for users with big fingers related to their age. The better way is
                    // to visually check the alpha of the drawn pixels, the algorithm chosen
                    LettersObject letterObj = _drawLetters[_currentDrawLetterIndex];
                    if (letterObj != null && !letterObj.IsFillComplete)
                    {
                        Vector3 worldPos = EnvCamera.ScreenToWorldPoint(pos);
                        worldPos.z = 0f;
                        letterObj.MarkAreaComplete(worldPos);
                    }
                }

                // If a brush stroke is not active turn sfx off
                ToggleSpraySFX(DrawSurface.StrokeBuilder.StrokeActive());

                // If help setting is on and we are prompting
                if (_promptDrawLetter)
                {
                    // Not prompting anymore
                    _promptDrawLetter = false;

                    // Check step
                    if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DrawLetter.ToString()))
                    {
                        Managers.OnboardingManager.CompleteStep(LettersOnboardingStep.DrawLetter.ToString());
                    }
                }
            }
            else
            {
                // Turn SFX off
                ToggleSpraySFX(false);
            }
        }
    }

    /// <summary>
    /// On input up.
    /// </summary>
    public void OnUp(Vector3 position)
    {
        // Is drawing state
        if (CurrentState != LettersState.DrawWord)
        {
            return;
        }

        // Play DrawingRelease FX
        Managers.SoundManager.PlaySound(SoundId.Letters_Spray_PaintRelease);

        // Turn SFX off
        ToggleSpraySFX(false);
    }

    /// <summary>
    /// On drag start.
    /// </summary>
    public void OnDragStart(Vector3 position)
    {
        // Don't allow drag if not in spell state or not allowed
        if (CurrentState != LettersState.SpellWord || !_allowDragLetter)
        {
            return;
        }

        LettersObject letterObj = CheckRay2D<LettersObject>(position);
        if (letterObj != null)
        {
            _dragLetter = letterObj;
            _dragLetter.transform.localScale = Vector3.one * DragLetterScale;
            _dragLetter.Card.sortingOrder = DragPickLetterSortOrder;
            _dragLetter.OnDragged();
            StopWigglePickLetterAnswer();
            Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Pickup);

            if (Managers.OnboardingManager.IsPlaying)
            {
                // Stop
                Managers.OnboardingManager.Stop();
            }
        }
    }

    /// <summary>
    /// On drag update.
    /// </summary>
    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        // If not dragging actively return
        if (CurrentState != LettersState.SpellWord || _dragLetter == null)
        {
            return;
        }

        position.z = 7f;
        Vector3 worldPos = EnvCamera.ScreenToWorldPoint(position);
        worldPos.z = DropLettersGrp.position.z;
        _dragLetter.transform.position = worldPos;
        _dragLetter.transform.rotation = Quaternion.Euler(0f, 0f, delta.x * -0.5f);
    }

    /// <summary>
    /// On drag end.
    /// </summary>
    public void OnDragEnd(Vector3 position)
    {
        // If not dragging actively return
        if (CurrentState != LettersState.SpellWord || _dragLetter == null)
        {
            return;
        }

        _dragLetter.transform.rotation = Quaternion.identity;
        bool mustDrop = true;

        // If we didn't drop over a drop slot before, check if we are ending over a drop
        // slot now, such as if the overlap is on screen but not on the object
        LettersDropSlot dropSlot = CheckRay2D<LettersDropSlot>(position);
        if (dropSlot)
        {
            // Check if correct
            if (dropSlot.Letter.Equals(_dragLetter.Letter))
            {
                // Correct letter
                mustDrop = false;
                dropSlot.OnDropLetter();
                _dragLetter.OnCorrectDropped();
                StartCoroutine(OnDropCorrectLetter(_dragLetter, dropSlot));
            }
            else
            {
                // Drop incorrect letter
                mustDrop = true;
                OnDropIncorrectLetter();
                _dragLetter.OnDropped();
            }
        }
        else
        {
            mustDrop = true;
        }

        // Don't drop it
        if (mustDrop)
        {
            // Turn on drag collider, so it can be dragged again
            _dragLetter.DragCollider.enabled = true;
            _dragLetter.OnDropped();

            // Animate back to original pick letter position
            OnDroppedPickLetter(_dragLetter);

            DelayWigglePickLetterAnswer();
        }

        _dragLetter = null;
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Checks the ray.
    /// </summary>
    private T CheckRay<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 150f))
        {
            T obj = hit.transform.gameObject.GetComponent<T>();
            return obj;
        }
        return default(T);
    }

    /// <summary>
    /// Checks the ray 2D.
    /// </summary>
    private T CheckRay2D<T>(Vector3 pos, bool inParent = false)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 150);
        if (hit.collider != null)
        {
            T obj = inParent ? hit.collider.GetComponentInParent<T>() : hit.collider.GetComponent<T>();
            return obj;
        }

        return default(T);
    }

    /// <summary>
    /// Checks the ray 2D all.
    /// </summary>
    private T[] CheckRay2DAll<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction, 150f);
        if (hits != null && hits.Length > 0)
        {
            T[] objs = new T[hits.Length];
            for (int i = 0; i < hits.Length; i++)
            {
                objs[i] = hits[i].collider.GetComponent<T>();
            }

            return objs;
        }

        return null;
    }

    /// <summary>
    /// Raises the application focus event.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            Drop();
        }
    }

    /// <summary>
    /// Raises the application pause event.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Drop();
        }
    }

    /// <summary>
    /// Drop ths instance.
    /// </summary>
    private void Drop()
    {
        // Using InputManager gets messy because of priority APIs and on pause state, so manually get finger pos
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

    /// <summary>
    /// Load assets.
    /// </summary>
    private IEnumerator Load()
    {
        // Load colors
        // -------------------------------------------------------------------
        if (_colors == null || _colors.Length <= 0)
        {
            ColorsData colorsData = Managers.DataHub.GetData<ColorsData>();
            _colors = new Color[colorsData.LettersColors.Count];
            Color outColor;
            int colorsIndex;
            for (int i = 0; i < colorsData.LettersColors.Count; i++)
            {
                colorsIndex = int.Parse(colorsData.LettersColors[i]);
                ColorUtility.TryParseHtmlString($"#{colorsData.Colors[colorsIndex].Color}", out outColor);
                _colors[i] = outColor;
            }
        }

        // Letter Sounds
        // -------------------------------------------------------------------
        _letterSounds = new SoundId[] {
            SoundId.Letters_Alphabet_A,
            SoundId.Letters_Alphabet_B,
            SoundId.Letters_Alphabet_C,
            SoundId.Letters_Alphabet_D,
            SoundId.Letters_Alphabet_E,
            SoundId.Letters_Alphabet_F,
            SoundId.Letters_Alphabet_G,
            SoundId.Letters_Alphabet_H,
            SoundId.Letters_Alphabet_I,
            SoundId.Letters_Alphabet_J,
            SoundId.Letters_Alphabet_K,
            SoundId.Letters_Alphabet_L,
            SoundId.Letters_Alphabet_M,
            SoundId.Letters_Alphabet_N,
            SoundId.Letters_Alphabet_O,
            SoundId.Letters_Alphabet_P,
            SoundId.Letters_Alphabet_Q,
            SoundId.Letters_Alphabet_R,
            SoundId.Letters_Alphabet_S,
            SoundId.Letters_Alphabet_T,
            SoundId.Letters_Alphabet_U,
            SoundId.Letters_Alphabet_V,
            SoundId.Letters_Alphabet_W,
            SoundId.Letters_Alphabet_X,
            SoundId.Letters_Alphabet_Y,
            SoundId.Letters_Alphabet_Z
        };

        // Adjust SurfaceBaseWidth because EditLetterScale is applied afterwards
        // -------------------------------------------------------------------
        SurfaceMgr.SurfaceBaseWidth *= EditLetterScale;
        SurfaceMgr.SurfaceBaseHeight *= EditLetterScale;

        // Cache PullDown position and scale
        // -------------------------------------------------------------------
        _pullDownScale = PullDown.localScale.x;
        _pullDownStartPos = PullDown.localPosition;

        // Load letters data
        // -------------------------------------------------------------------
        LettersData lettersData = Managers.DataHub.GetData<LettersData>();

        if (lettersData == null)
        {
            Debug.LogError("Could not load letter data!");
            yield break;
        }

        _words = new List<LetterWordData>(lettersData.Words);
        _wordFillCombosList = new List<string>(_wordFillCombos.Split(new string[] { "," }, StringSplitOptions.None));

        // Create other managers
        // -------------------------------------------------------------------
        _effectsSpawnPool = new SpawnPool();

        // Check if h-phone screen ratio, move character
        // -------------------------------------------------------------------
        if (EnvCamera.aspect > 2f)
        {
            CrayonCharacter.transform.localPosition += new Vector3(100f, 0f, 0f);
        }
    }

    /// <summary>
    /// Destroy
    /// </summary>
    private void Unload()
    {
        // Kill all animations
        KillAllAnimations();

        // Destroy draw letters
        DestroyDrawLetters();

        // Destroy any drop slots there are
        DestroyDropSlots();

        // Destroy any pick letters there are
        DestroyPickLetters();

        // Destroy character FX
        DestroyAllEffects();

        // Stop drawing word
        StopDrawingWord();

        // Stop any SFX
        ToggleSpraySFX(false);

        // Stop coroutines
        StopCoroutine(RevealDrawing());
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    private void OnDestroy()
    {
        if (_rainbowBrush != null)
        {
            _rainbowBrush.Stop();
        }
    }

    /// <summary>
    /// Kills all existing animations
    /// </summary>
    private void KillAllAnimations()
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

    /// <summary>
    /// Ons the dialog loaded.
    /// </summary>
    private void OnDialogLoaded(Letters_Ctrl dialog)
    {
        // Cache
        if (_dialog == null)
        {
            _dialog = dialog;
            _dialog.Setup(this, _colors);
        }

        // Start spelling the word
        StartSpellingWord();
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        CheckForDownInput();

        if (Application.isEditor && EditorShuffleLetters && CurrentState == LettersState.SpellWord)
        {
            EditorShuffleLetters = false;
            ReShuffleLetters();
        }
    }

    /// <summary>
    /// Gets the letter prefab.
    /// </summary>
    private LettersObject GetLetterPrefab(string letter)
    {
        for (int i = 0; i < Letters.Length; i++)
        {
            if (Letters[i].Letter.ToUpper().Equals(letter.ToUpper()))
            {
                return Letters[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the letter sound.
    /// </summary>
    private SoundId GetLetterSound(string letter)
    {
        int index = _alphabet.IndexOf(letter, StringComparison.OrdinalIgnoreCase);
        return index >= 0 ? _letterSounds[index] : SoundId.Unkknown;
    }

    /// <summary>
    /// Setups the round.
    /// </summary>
    private void SetupRound()
    {
        LettersRound round = RoundSettings[_rounds];
        FillCompletionPercent = round.FillCompletionPercent;
        MinMaxLetters = round.MinMaxLetters;
    }

    /// <summary>
    /// Starts spelling the word.
    /// </summary>
    private void StartSpellingWord()
    {
        // Reset draw letters grp
        if (CurrentState != LettersState.DrawWord)
        {
            DrawLettersGrp.SetActive(false);
        }

        // Set State
        CurrentState = LettersState.SpellWord;

        // Stop drawing word SFX
        StopDrawingWord();

        // Reset dialog
        _dialog.DrawBlockers.SetActive(false);
        UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, false, true);

        // Resset spell grp
        SpellWordGrp.SetActive(true);

        // Check for round settings
        SetupRound();

        // Pick new random word
        if (Application.isEditor && EditorUseTestWord)
        {
            _currentWord = new LetterWordData();
            _currentWord.Word = EditorTestWord;
        }
        else
        {
            _currentWord = PickRandomWord();
        }

        // Upper case the word
        _currentWord.Word = _currentWord.Word.ToUpper();
        Debug.LogFormat("Picked word {0}", _currentWord.Word);

        if (Application.isEditor && EditorSkipSpelling)
        {
            // Skip to the drawing step
            StartDrawingWord();
        }
        else
        {
            // Reset spell letter index
            _spellLetterIndex = 0;

            // Spawn pick letters
            SpawnPickLetters();

            // Load drop slots
            SpawnDropSlots();

            // Character idle
            CrayonCharacter.AnimationController.GoToState("idle");

            // Player dialog (optional)
            StartCoroutine(NextLetterSlot(1.5f));

            // Onboarding (optional)
            if (_rounds == 0)
            {
                // Show onboarding if testing it in editor
                // or it hasn't been completed yet
                if ((Application.isEditor && EditorTestOnboarding) ||
                    Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DragDrop.ToString()))
                {
                    // Delay long enough for match to appear
                    const float delayTime = 5f;
                    StartCoroutine(ShowOnboardingStep(LettersOnboardingStep.DragDrop, delayTime));
                }
            }
        }
    }

    /// <summary>
    /// Stops spelling the word.
    /// </summary>
    private void StopSpellingWord()
    {
        DestroyPickLetters();
        DestroyDropSlots();
    }

    /// <summary>
    /// Plays the character reaction.
    /// </summary>
    private void PlayCharacterReaction(bool correct, int reactionIndex)
    {
        Animator characterAnimator = CrayonCharacter.AnimationController.GetAnimator();
        if (characterAnimator)
        {
            // Params
            characterAnimator.SetInteger("CorrectReaction", reactionIndex);
            characterAnimator.SetTrigger(correct ? "Correct" : "Incorrect");
        }
    }

    /// <summary>
    /// Spawns the pick letters.
    /// </summary>
    private void SpawnPickLetters()
    {
        DestroyPickLetters();

        // Shuffle letters
        string shuffledWord = ShuffleWord(_currentWord.Word);

        // Spawn
        LettersObject letterObj;
        string letter = string.Empty;
        for (int i = 0; i < PickLetterCount; i++)
        {
            letter = shuffledWord.Substring(i, 1);
            letterObj = SpawnPickLetter(letter);
            _pickLetters.Add(letterObj);
        }

        // Position pick letters
        Vector3 pickLetterPos = Vector3.zero;
        int breakPoint = Mathf.RoundToInt(_pickLetters.Count * 0.5f) - 1;
        for (int i = 0; i < _pickLetters.Count; i++)
        {
            if (_pickLetters[i])
            {
                _pickLetters[i].transform.localPosition = pickLetterPos;
                _pickLetters[i].transform.localRotation =
                    Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-PickLetterZRotation, PickLetterZRotation));
                _pickLetters[i].transform.localScale = Vector3.one * PickLetterScale;
                _pickLetters[i].GhostCard.transform.SetParent(null, true);

                // Increment pos
                pickLetterPos.x += PickLetterSpacing;

                // Move to next row
                if (i == breakPoint)
                {
                    pickLetterPos.x = 0f;
                    pickLetterPos.y -= PickLetterSpacing;
                }
            }
        }
    }

    /// <summary>
    /// Res the shuffle letters.
    /// </summary>
    private void ReShuffleLetters()
    {
        if (_currentWord != null)
        {
            _spellLetterIndex = 0;
            DestroyPickLetters();
            DestroyDropSlots();
            SpawnPickLetters();
            SpawnDropSlots();
            StartCoroutine(NextLetterSlot(0f));
        }
    }

    /// <summary>
    /// Shuffles the word.
    /// </summary>
    private string ShuffleWord(string word)
    {
        List<string> letters = new List<string>();
        for (int i = 0; i < word.Length; i++)
        {
            // Create list of letters to use for the word
            letters.Add(word.Substring(i, 1));
        }

        // Fill other slots with letters that don't complete words
        string pad = string.Empty;
        int padStep = PickLetterCount - letters.Count;
        for (int i = 0; i < padStep; i++)
        {
            letters.Add(pad);
        }

        // Randomize list two different ways
        letters = letters.OrderBy(letter => Guid.NewGuid()).ToList();
        letters.Shuffle();

        // Assign combo letters to empties
        for (int i = 0; i < letters.Count; i++)
        {
            if (letters[i].Equals(string.Empty))
            {
                if (i < (letters.Count - 1))
                {
                    if (!letters[i + 1].Equals(string.Empty))
                    {
                        letters[i] = GetComboLetterMatch(letters[i + 1], false, letters);
                    }
                    else if (letters[i + 1].Equals(string.Empty))
                    {
                        // Create combo and skip
                        string combo =
                            _wordFillCombosList[UnityEngine.Random.Range(0, _wordFillCombosList.Count)].ToUpper();
                        string first = combo.Substring(0, 1);
                        string second = combo.Substring(1, 1);
                        while (letters.Contains(first) || letters.Contains(second))
                        {
                            combo = _wordFillCombosList[UnityEngine.Random.Range(0, _wordFillCombosList.Count)].ToUpper();
                            first = combo.Substring(0, 1);
                            second = combo.Substring(1, 1);
                        }
                        letters[i] = first;
                        letters[i + 1] = second;
                        i++;
                    }
                }
                else
                {
                    // Last letter, make sure the combo it is a part of the first
                    letters[i] = GetComboLetterMatch(letters[i - 1], true, letters);
                }
            }
        }

        // Make new word string format
        string preFinal = string.Empty;
        for (int i = 0; i < letters.Count; i++)
        {
            preFinal += letters[i];
        }
        return preFinal;
    }

    /// <summary>
    /// Gets the combo letter match.
    /// </summary>
    private string GetComboLetterMatch(string letter, bool checkFirst, List<string> ignore)
    {
        string compare = string.Empty;
        string other = string.Empty;
        List<string> matching = new List<string>();
        for (int i = 0; i < _wordFillCombosList.Count; i++)
        {
            compare = _wordFillCombosList[i].Substring(checkFirst ? 0 : 1, 1).ToUpper();
            other = _wordFillCombosList[i].Substring(!checkFirst ? 0 : 1, 1).ToUpper();
            if (compare.Equals(letter) && !compare.Contains(other) && !ignore.Contains(other))
            {
                matching.Add(other);
            }
        }

        if (matching.Count > 0)
        {
            return matching[UnityEngine.Random.Range(0, matching.Count)];
        }
        else
        {
            // Hail-Mary: random letter
            string combo = _wordFillCombosList[UnityEngine.Random.Range(0, _wordFillCombosList.Count)];
            return combo.Substring(MathUtils.RandomChance(50) ? 0 : 1, 1).ToUpper();
        }
    }

    /// <summary>
    /// Spawn letter at positions
    /// </summary>
    private LettersObject SpawnPickLetter(string letter)
    {
        LettersObject letterObj = null;
        LettersObject letterPrefab = GetLetterPrefab(letter);
        if (letterPrefab != null)
        {
            letterObj = Instantiate(letterPrefab);
            letterObj.transform.SetParent(PickLettersGrp, false);
            letterObj.Card.sortingOrder = PickLetterSortOrder;
            letterObj.GhostCard = Instantiate(letterObj.Card);
            letterObj.GhostCard.transform.SetParent(letterObj.Card.transform, false);
            letterObj.GhostCard.sortingOrder = PickLetterSortOrder - 1;
            letterObj.GhostCard.color = SetColorAlpha(Color.black, 0.1f);
            letterObj.GhostCard.gameObject.SetActive(false);

            // Letter's fullsize
            BoxCollider2D col = letterObj.gameObject.AddComponent<BoxCollider2D>();
            col.size = new Vector2(1000f, 1000f);
            letterObj.DragCollider = col;
        }

        return letterObj;
    }

    /// <summary>
    /// Sets the color of the alpha.
    /// </summary>
    private Color SetColorAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    /// <summary>
    /// Destroies the pick letters.
    /// </summary>
    private void DestroyPickLetters()
    {
        for (int i = 0; i < _pickLetters.Count; i++)
        {
            if (_pickLetters[i] != null)
            {
                Destroy(_pickLetters[i].gameObject);
            }
        }
        _pickLetters.Clear();
    }

    /// <summary>
    /// Spawns the drop slots.
    /// </summary>
    private void SpawnDropSlots()
    {
        LettersDropSlot dropSlot;
        string letter = string.Empty;
        Vector3 slotPos = Vector3.zero;
        slotPos.x = _currentWord.Word.Length * 0.5f * -DropSlotSpacing;
        slotPos.x += DropSlotSpacing * 0.5f;
        for (int i = 0; i < _currentWord.Word.Length; i++)
        {
            dropSlot = Instantiate(DropSlotPrefab);
            if (dropSlot)
            {
                dropSlot.transform.SetParent(DropLettersGrp, false);
                dropSlot.transform.localPosition = slotPos;
                letter = _currentWord.Word.Substring(i, 1);
                dropSlot.Setup(letter, GetLetterPrefab(letter).LetterImage);
                dropSlot.ToggleActive(false);

                // Increment position
                slotPos.x += DropSlotSpacing;

                // Add to list
                _dropSlots.Add(dropSlot);
            }
        }

        // Scale drop letters grp if word lenth is greater than 5
        // so all can inlay within the user's inner peripheral vision
        float modifier = _currentWord.Word.Length > 5 ? 1f - ((_currentWord.Word.Length - 5) * 0.15f) : 1f;
        DropLettersGrp.localScale = Vector3.one * modifier;
    }

    /// <summary>
    /// Destroies the drop slots.
    /// </summary>
    private void DestroyDropSlots()
    {
        for (int i = 0; i < _dropSlots.Count; i++)
        {
            if (_dropSlots[i] != null)
            {
                Destroy(_dropSlots[i].gameObject);
            }
        }
        _dropSlots.Clear();
    }

    /// <summary>
    /// Delays the wiggle pick letter answer.
    /// </summary>
    private void DelayWigglePickLetterAnswer()
    {
        // Stop coroutine, delay it
        StopWigglePickLetterAnswer();
        _wigglePickLetterAnswer = WigglePickLetterAnswer();
        StartCoroutine(_wigglePickLetterAnswer);
    }

    /// <summary>
    /// Wiggles the pick letter answer.
    /// </summary>
    private IEnumerator WigglePickLetterAnswer()
    {
        // Note: Because user can drag multiple objects, better get object at the time this plays
        // it's possible to lose track of the wrong drag letter
        yield return new WaitForSeconds(6f);
        LettersObject lettersObj = GetCurrentLetterAnswer();
        if (lettersObj)
        {
            lettersObj.Wiggle();
        }
    }

    /// <summary>
    /// Stops the wiggle pick letter answer.
    /// </summary>
    private void StopWigglePickLetterAnswer()
    {
        if (_wigglePickLetterAnswer != null)
        {
            StopCoroutine(_wigglePickLetterAnswer);
        }
    }

    /// <summary>
    /// Gets the current letter answer.
    /// </summary>
    private LettersObject GetCurrentLetterAnswer()
    {
        if (_spellLetterIndex < _dropSlots.Count && _dragLetter == null)
        {
            for (int i = 0; i < _pickLetters.Count; i++)
            {
                if (_pickLetters[i] && _pickLetters[i].Letter.Equals(_dropSlots[_spellLetterIndex].Letter))
                {
                    return _pickLetters[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Nexts the drop letter.
    /// </summary>
    private IEnumerator NextLetterSlot(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        if (_spellLetterIndex < _dropSlots.Count)
        {
            _allowDragLetter = true;
            _dropSlots[_spellLetterIndex].ToggleActive(true);
            SpawnEffect(NewLetterFX, _dropSlots[_spellLetterIndex].transform.position);
            Managers.SoundManager.PlaySound(SoundId.Letters_Spell_RequestSpawn);
            DelayWigglePickLetterAnswer();
        }
    }

    /// <summary>
    /// Ons the correct letter animation complete.
    /// </summary>
    private void OnTapCorrectLetter(LettersObject letterObj, LettersDropSlot slot)
    {
        if (Managers.OnboardingManager.IsPlaying)
        {
            // Stop
            Managers.OnboardingManager.Stop();
        }

        // Check step
        if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DragDrop.ToString()))
        {
            Managers.OnboardingManager.CompleteStep(LettersOnboardingStep.DragDrop.ToString());
        }

        // Don't allow drag
        _allowDragLetter = false;

        // Scale letter up
        letterObj.transform.localScale = Vector3.one * DragLetterScale;
        letterObj.transform.localRotation = Quaternion.identity;
        letterObj.Card.sortingOrder = DragPickLetterSortOrder;
        letterObj.OnDragged();
        StopWigglePickLetterAnswer();
        Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Pickup);

        // Animate letter to drop position
        RedTween.Set animateLetter = RedTween.CreateSet("AnimateLetter");
        animateLetter.Track(0).AddMoveTo(letterObj.gameObject, slot.transform.position, 0.5f, EaseType.EaseInQuad, () =>
        {
            slot.OnDropLetter();
            letterObj.OnCorrectDropped();
            StartCoroutine(OnDropCorrectLetter(letterObj, slot));
        });
        animateLetter.Track(1).AddScaleTo(letterObj.gameObject, DropLetterScale, 0.5f, EaseType.EaseInQuad);
        animateLetter.Play();
        _animations.Add(animateLetter);
    }

    /// <summary>
    /// Ons dropped correct letter animation complete.
    /// </summary>
    private IEnumerator OnDropCorrectLetter(LettersObject letterObj, LettersDropSlot slot)
    {
        // Increment index
        _spellLetterIndex++;

        if (Managers.OnboardingManager.IsPlaying)
        {
            // Stop
            Managers.OnboardingManager.Stop();
        }

        // Check step
        if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DragDrop.ToString()))
        {
            Managers.OnboardingManager.CompleteStep(LettersOnboardingStep.DragDrop.ToString());
        }

        _allowDragLetter = false;

        // Reparent, & adjust local position, scale, etc.
        letterObj.transform.SetParent(slot.transform, false);
        letterObj.transform.localRotation = Quaternion.identity;
        letterObj.transform.localPosition = Vector3.zero;
        letterObj.transform.localScale = Vector3.one * DropLetterScale;
        letterObj.DragCollider.enabled = false;
        letterObj.Card.sortingOrder = DropPickLetterSortOrder;

        // spawn correct FX
        SpawnEffect(DropLetterCorrectFX, slot.transform.position);

        // Play spell letter
        Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Drop);

        // Play correct spelling FX
        Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Correct);

        // Stop wiggle
        StopWigglePickLetterAnswer();

        // Play letter sound
        Managers.SoundManager.PlaySound(GetLetterSound(letterObj.Letter));

        // If final letter, do character dance
        if (_spellLetterIndex >= _currentWord.Word.Length)
        {
            Debug.Log("Spelling complete");

            // Play SFX
            Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Complete);

            yield return new WaitForSeconds(1.25f);

            // Play word
            int wordSoundId = int.Parse(_currentWord.SoundId);
            if (wordSoundId >= 0)
            {
                List<SoundId> ss = new List<SoundId>();
                string letter = string.Empty;
                for (int i = 0; i < _currentWord.Word.Length; i++)
                {
                    letter = _currentWord.Word.Substring(i, 1);
                    ss.Add(GetLetterSound(letter));
                }
                ss.Add(SoundId.Letters_Spell_YouSpelled);    // You spelled
                ss.Add((SoundId)wordSoundId);               // The word
                ss.Add(SoundId.Letters_Spell_Encourage);   // Excellent
                Managers.SoundManager.PlaySoundSequence(ss, () =>
                {
                    StartCoroutine(SpellWordComplete());    // start drawing
                });
            }
            else
            {
                // Start drawing state
                StartCoroutine(SpellWordComplete());
            }

            // Reaction
            PlayCharacterReaction(true, 1);

            // Make sure we can't tap other letters
            for (int i = 0; i < _pickLetters.Count; i++)
            {
                if (_pickLetters[i])
                {
                    _pickLetters[i].DragCollider.enabled = false;
                }
            }
        }
        else
        {
            // Reaction
            PlayCharacterReaction(true, 0);

            // Spawn next letter
            StartCoroutine(NextLetterSlot(1f));
        }

        yield return null;
    }

    /// <summary>
    /// Spells the word is complete.
    /// </summary>
    private IEnumerator SpellWordComplete()
    {
        // Transition
        _dialog.PlayTransition(true);

        yield return new WaitForSeconds(_dialog.TransitionBG.FadeTime);

        StartDrawingWord();

        yield return new WaitForEndOfFrame();

        _dialog.TransitionBG.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ons the dropped incorrect letter animation complete.
    /// </summary>
    private void OnDropIncorrectLetter()
    {
        // Play incorrect dropoffs
        PlayCharacterReaction(false, 0);
        Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Incorrect);

        // Stop current onboarding
        if (Managers.OnboardingManager.IsPlaying)
        {
            // Stop
            Managers.OnboardingManager.Stop();
        }

        // Stop onboarding audio sfx
        Managers.SoundManager.StopSounds(SoundId.Letters_Spell_Instruction_Drag);

        List<SoundId> ss = new List<SoundId>();
        // Oops
        ss.Add(SoundId.Letters_Spell_Oops);
        // Drag the right letter
        ss.Add(GetLetterSound(_currentWord.Word.Substring(_spellLetterIndex, 1)));
        Managers.SoundManager.PlaySoundSequence(ss);
    }

    /// <summary>
    /// On dropped a pick letter (rejected or not used).
    /// </summary>
    private void OnDroppedPickLetter(LettersObject letterObj)
    {
        RedTween.Set animatePickLetter = RedTween.CreateSet("AnimatePickLetter");

        // Animate letter back home
        animatePickLetter.Track(0).AddMoveTo(
            letterObj.gameObject,
            letterObj.GhostCard.transform.position,
            DropLetterAnimateTime,
            DropLetterAnimateEase, () =>
            {
                letterObj.GhostCard.gameObject.SetActive(false);
            }
        );
        animatePickLetter.Track(1).AddScaleTo(letterObj.gameObject, PickLetterScale, DropLetterAnimateTime,
            DropLetterAnimateEase);
        animatePickLetter.Track(2).AddStepFunction((val) =>
        {
            AnimateRotation(val, letterObj.transform, letterObj.transform.localRotation,
                letterObj.GhostCard.transform.localRotation);
        }, DropLetterAnimateTime, DropLetterAnimateEase);
        animatePickLetter.Play();
        _animations.Add(animatePickLetter);
    }

    /// <summary>
    /// Animates the rotation.
    /// </summary>
    private void AnimateRotation(float val, Transform obj, Quaternion startRotation, Quaternion targetRotation)
    {
        obj.localRotation = Quaternion.Slerp(startRotation, targetRotation, val);
    }

    /// <summary>
    /// Gets the random letter but making sure it's not an ignore letter.
    /// </summary>
    private string GetRandomLetter(List<string> ignoreLetters)
    {
        string letter = _alphabet.Substring(UnityEngine.Random.Range(0, _alphabet.Length), 1);
        while (ignoreLetters.Contains(letter.ToUpper()))
        {
            letter = _alphabet.Substring(UnityEngine.Random.Range(0, _alphabet.Length), 1);
        }

        return letter.ToUpper();
    }

    /// <summary>
    /// Selects a random word based on the letter count and 3rd. grade restraints.
    /// </summary>
    private LetterWordData PickRandomWord()
    {
        LetterWordData word = null;

        // First word
        if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DragDrop.ToString()))
        {
            // Find the first word to use
            for (int i = 0; i < _words.Count; i++)
            {
                if (_words[i].Word.ToUpper().Equals(FirstWord.ToUpper()))
                {
                    // Return here, don't cache first word
                    return _words[i];
                }
            }
        }

        // Subsequent words
        List<LetterWordData> tempWords = new List<LetterWordData>();
        for (int i = 0; i < _words.Count; i++)
        {
            // Filter out those in the used words list
            if (_words[i].Word.Length >= MinMaxLetters.x && _words[i].Word.Length <= MinMaxLetters.y &&
                !_usedWords.Contains(_words[i].Word))
            {
                tempWords.Add(_words[i]);
            }
        }

        // If temp words contains some, pick random
        if (tempWords.Count > 0)
        {
            tempWords.Shuffle();
            word = tempWords[UnityEngine.Random.Range(0, tempWords.Count)];
        }
        else
        {
            // If we ran out of words, reset the list
            string lastUsed = _usedWords[_usedWords.Count - 1];
            _usedWords.Clear();
            _usedWords.Add(lastUsed);
            return PickRandomWord();
        }

        // Cache as used
        _usedWords.Add(word.Word);
        return word;
    }

    /// <summary>
    /// Starts the drawing word.
    /// </summary>
    private void StartDrawingWord()
    {
        // Set State
        CurrentState = LettersState.DrawWord;

        // Spell UI / Destroy pick letters and drop slots
        StopSpellingWord();

        // Stop any animation (if onboarding skips to draw state)
        KillAllAnimations();

        // UI
        SpellWordGrp.SetActive(false);
        UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, true, true);
        _dialog.ShowHideBottles(true);
        _dialog.DrawBlockers.SetActive(true);

        // Animate Drawing GRP
        DrawLettersGrp.SetActive(true);
        DrawLettersGrp.transform.localPosition = Vector3.right * 1500f;
        DrawLettersGrp.transform.localScale = Vector3.one;

        // Setup and position word for drawing
        SetupWordForDrawing();

        // Animate word into the scene
        RedTween.Set animateDrawingGrp = RedTween.LocalMoveTo(DrawLettersGrp, Vector3.zero, 0.5f,
            EaseType.EaseInOutBack, () =>
            {
                // Setup the drawing
                SetupDrawing();

                // Start drawing the first letter
                StartCoroutine(DrawNextLetter());
            }
        );
        _animations.Add(animateDrawingGrp);

        // Move pull down out of the group
        PullDown.transform.SetParent(null, true);
        PullDown.transform.localPosition = _pullDownStartPos;
        PullDown.transform.localScale = Vector3.one * _pullDownScale;
    }

    /// <summary>
    /// Stops the drawing word.
    /// </summary>
    private void StopDrawingWord()
    {
        // Stop drawing SFX / Unload it
        SurfaceMgr.CleanUp();

        // Stop rainbow brush
        if (_rainbowBrush != null)
        {
            _rainbowBrush.Stop();
        }
    }

    /// <summary>
    /// Setups the drawing.
    /// </summary>
    private void SetupDrawing()
    {
        // Coloring Surface        
        SurfaceMgr.Initialize();
        SurfaceMgr.AllowPinch(false);
        SurfaceMgr.EnableColoringSurface(true);

        // Set brush
        DrawSurface.HandleBrushChange("16");
        DrawSurface.SetBrushSize(BrushSize);
        DrawSurface.SetBrushSpacing(0.045f);

        // Rainbow brush (optional)
        _rainbowBrush = new RainbowBrush(this, DrawSurface, RainbowBrushDisPerColor);

        // Background bottle - pick random bottle except rainbow (last in bottle list) for now
        int maxBottleCount = _colors.Length;
        int colorIndex = UnityEngine.Random.Range(0, maxBottleCount);
        if (colorIndex == _colors.Length)
        {
            _dialog.SelectBottle(Color.white, true);
        }
        else
        {
            _dialog.SelectBottle(_colors[colorIndex]);
        }

        // Help drawing the letter FX (optional)
        if (_rounds == 0)
        {
            // Show onboarding if testing it in editor
            // or it hasn't been completed yet
            if ((Application.isEditor && EditorTestOnboarding) ||
                Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DrawLetter.ToString()))
            {
                // Delay long enough for letters to appear
                _promptDrawLetter = true;
                const float delayTime = 6f;
                StartCoroutine(ShowOnboardingStep(LettersOnboardingStep.DrawLetter, delayTime));
            }
        }
    }

    /// <summary>
    /// Setups the word for drawing.
    /// </summary>
    private void SetupWordForDrawing()
    {
        DestroyDrawLetters();

        LettersDrawing.transform.localPosition = EditLettersGrpPos;
        LettersGrp.transform.localPosition = EditLettersGrpPos;
        LettersGrp.transform.localScale = Vector3.one;

        _currentDrawLetterIndex = -1;
        _drawLetters = new List<LettersObject>();
        Vector3 letterPos = Vector3.zero;
        LettersObject letterObj;
        for (int i = 0; i < _currentWord.Word.Length; i++)
        {
            letterObj = SpawnDrawLetter(_currentWord.Word.Substring(i, 1), (i > 0));
            letterObj.transform.localScale = Vector3.one * EditLetterScale;
            letterObj.transform.localPosition = letterPos;
            letterPos.x += EditLetterSpacing;
            _drawLetters.Add(letterObj);
        }
    }

    /// <summary>
    /// Sets the color of the brush.
    /// </summary>
    public void SetBrushColor(Color color, bool isRainbow = false)
    {
        DrawSurface.SetBrushColor(color);
        SetRainbowBrush(isRainbow);
    }

    /// <summary>
    /// Sets the rainbow brush.
    /// </summary>
    private void SetRainbowBrush(bool on)
    {
        _brushIsRainbow = on;
        if (_rainbowBrush != null)
        {
            if (on)
            {
                _rainbowBrush.Play();
            }
            else
            {
                _rainbowBrush.Stop();
            }
        }
    }

    /// <summary>
    /// Destroies the draw letters.
    /// </summary>
    private void DestroyDrawLetters()
    {
        if (_drawLetters != null)
        {
            for (int i = 0; i < _drawLetters.Count; i++)
            {
                if (_drawLetters[i])
                {
                    _drawLetters[i].OnComplete -= this.OnDrawLetterComplete;
                    Destroy(_drawLetters[i].gameObject);
                }
            }
            _drawLetters.Clear();
        }

        if (_letterImages != null)
        {
            for (int i = 0; i < _letterImages.Count; i++)
            {
                if (_letterImages[i])
                {
                    Destroy(_letterImages[i]);
                    _letterImages[i] = null;
                }
            }
            _letterImages.Clear();
        }
    }

    /// <summary>
    /// Spawn letter at positions
    /// </summary>
    private LettersObject SpawnDrawLetter(string letter, bool fadeOut = true)
    {
        LettersObject letterObj = null;
        LettersObject letterPrefab = GetLetterPrefab(letter);
        if (letterPrefab != null)
        {
            letterObj = Instantiate(letterPrefab);
            letterObj.transform.SetParent(LettersGrp, false);
            if (fadeOut)
            {
                letterObj.Fade(false, true);
            }

            LettersDrawLayers drawLayers = Instantiate(LettersDrawLayersPrefab);
            if (drawLayers)
            {
                drawLayers.transform.SetParent(letterObj.transform, false);
                letterObj.DrawLayers = drawLayers;
            }
        }

        return letterObj;
    }

    /// <summary>
    /// Fades the last letter (usually centered because focused onto), animates everything to the left,
    /// then draws next letter
    /// </summary>
    public void NextDrawLetter()
    {
        if (_currentDrawLetterIndex < _drawLetters.Count)
        {
            // Save letter image
            SaveLetterImage();

            // Draw next
            StartCoroutine(DrawNextLetter());

            // Check onboarding just in case
            _promptDrawLetter = false;
            if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DrawLetter.ToString()))
            {
                Managers.OnboardingManager.CompleteStep(LettersOnboardingStep.DrawLetter.ToString());
            }
        }
    }

    /// <summary>
    /// Saves the letter image.
    /// </summary>
    private void SaveLetterImage()
    {
        RenderTexture rt = SurfaceMgr.Coloring.BrushCamera.targetTexture;

        // Create Texture2D from RenderTexture to use later (when we know the image size)
        Texture2D image = new Texture2D(rt.width, rt.height);
        RenderTexture.active = rt;
        image.ReadPixels(new Rect(0f, 0f, rt.width, rt.height), 0, 0);
        image.Apply();

        // Cache
        _letterImages.Add(image);

        // Set pixels to the last drawn letter so it persdists in the background (edges and all)
        LettersObject letterObj = _drawLetters[_currentDrawLetterIndex];
        letterObj.SetTexture(image);
        letterObj.IsDrawing = false;
    }

    /// <summary>
    /// Draws the next letter.
    /// </summary>
    private IEnumerator DrawNextLetter()
    {
        // Increment index
        _currentDrawLetterIndex++;

        // Draw next or finish state
        if (_currentDrawLetterIndex < _drawLetters.Count)
        {
            // Set current letter
            LettersObject letterObj = _drawLetters[_currentDrawLetterIndex];
            if (letterObj != null)
            {
                Debug.LogFormat("Drawing letter {0}", letterObj.Letter);

                // Clear surface, reset letter drawing
                DrawSurface.RefreshColoringPage();

                // Clear shader, reassign new texture to material
                RenderTexture drawTexture = SurfaceMgr.Coloring.BrushCamera.targetTexture;
                LettersDrawMesh.material.SetTexture("_MainTex", drawTexture);

                // Disable next button
                _dialog.ToggleNextButton(false);
                _dialog.DrawBlockers.SetActive(true);

                // Continue
                Managers.SoundManager.PlaySound(SoundId.Letters_Spray_Continue);

                // Fade letter out
                letterObj.Fade(true, false);

                // Animate letters to the left
                Vector3 animateTo = EditLettersGrpPos;
                animateTo.x = -EditLetterSpacing * _currentDrawLetterIndex;
                if (_currentDrawLetterIndex > 0)
                {
                    // Only animate the following letters
                    RedTween.Set animateLetters = RedTween.LocalMoveTo(LettersGrp.gameObject, animateTo,
                        EditLetterAnimateTime, EditLetterAnimateEase);
                    _animations.Add(animateLetters);
                    yield return new WaitForSeconds(EditLetterAnimateTime);
                }
                else
                {
                    // First
                    LettersGrp.transform.localPosition = animateTo;
                }

                // Set letter up
                letterObj.Setup(drawTexture, PathDisplayStyle);
                letterObj.FillCompletionPercent = Mathf.Clamp(FillCompletionPercent, 0f, 1f);
                letterObj.OnComplete += this.OnDrawLetterComplete;
                letterObj.IsDrawing = true;

                // Use a slight delay to make animate look better
                const float delay = 0.5f;
                yield return new WaitForSeconds(delay);

                List<SoundId> ss = new List<SoundId>();
                ss.Add(SoundId.Letters_Spray_Trace);
                ss.Add(GetLetterSound(letterObj.Letter));
                Managers.SoundManager.PlaySoundSequence(ss);
            }
        }
        else
        {
            Debug.Log("finished drawing letters");
            StartCoroutine(RevealDrawing());
        }
    }

    /// <summary>
    /// Ons the draw letter complete.
    /// </summary>
    private void OnDrawLetterComplete(LettersObject letterObj)
    {
        // Enable next button
        _dialog.ToggleNextButton(true);

        // Play a continue SFX (kinda like a prompt SFX) if it's the first letter
        if (_currentDrawLetterIndex == 0)
        {
            Managers.SoundManager.PlaySound(SoundId.Letters_Spray_Instruction_Next);
        }
    }

    /// <summary>
    /// Captures the drawing.
    /// </summary>
    private IEnumerator CaptureDrawing()
    {
        // Turn draw letters, capture letter grp and image position to the capture layer
        SetLettersLayer(CaptureLayer);
        DoodlesReveal.gameObject.layer = LayerMask.NameToLayer(CaptureLayer);
        PullDown.gameObject.layer = LayerMask.NameToLayer(CaptureLayer);

        // Adjust position (may be dependent on device)
        Vector3 captureCamPos = CaptureCamera.transform.localPosition;
        captureCamPos.y = -EditLettersGrpPos.y;
        CaptureCamera.transform.localPosition = captureCamPos;

        // Moved to only capture when in camera position
        CaptureCamera.enabled = true;

        // Wait an extra frame
        yield return new WaitForEndOfFrame();

        // Render
        RenderTexture rt = new RenderTexture((int)CaptureSize.x, (int)CaptureSize.y, 24, RenderTextureFormat.ARGB32);
        rt.antiAliasing = 4;
        CaptureCamera.targetTexture = rt;

        CaptureCamera.Render();

        // Create Texture2D from RenderTexture to use later (when we know the image size)
        Texture2D image = new Texture2D((int)CaptureSize.x, (int)CaptureSize.y, TextureFormat.ARGB32, false);
        RenderTexture.active = rt;
        image.ReadPixels(new Rect(0, 0, (int)CaptureSize.x, (int)CaptureSize.y), 0, 0, false);

        // Convert to bytes
        byte[] bytes = image.EncodeToPNG();
        string filename = "TestLetterDrawing.png";
        string fullPath = System.IO.Path.Combine(Application.persistentDataPath, filename);

        // Write to file
        System.IO.File.WriteAllBytes(fullPath, bytes);

        // Clean up
        RenderTexture.active = null;
        CaptureCamera.targetTexture = null;
        CaptureCamera.enabled = false;
        rt.DiscardContents();
        Destroy(image);

        // Return drawing to normal layer
        SetLettersLayer("Default");
        DoodlesReveal.gameObject.layer = LayerMask.NameToLayer("Default");
        PullDown.gameObject.layer = LayerMask.NameToLayer("Default");
    }

    /// <summary>
    /// Sets the letters layer.
    /// </summary>
    private void SetLettersLayer(string layerName)
    {
        for (int i = 0; i < _drawLetters.Count; i++)
        {
            if (_drawLetters[i])
            {
                _drawLetters[i].DrawLayers.EdgeDrawMesh.gameObject.layer = LayerMask.NameToLayer(layerName);
                _drawLetters[i].DrawLayers.InsideDrawMesh.gameObject.layer = LayerMask.NameToLayer(layerName);
            }
        }
    }

    /// <summary>
    /// Toggles the spray SF.
    /// </summary>

    private void ToggleSpraySFX(bool play)
    {
        if (play && !_playingSpraySFX)
        {
            _playingSpraySFX = true;
            Managers.SoundManager.PlaySound(SoundId.Letters_Spray_PaintLoop);
        }
        else if (!play && _playingSpraySFX)
        {
            _playingSpraySFX = false;
            Managers.SoundManager.StopSounds(SoundId.Letters_Spray_PaintLoop);
        }
    }

    /// <summary>
    /// Reveals the drawing.
    /// </summary>
    private IEnumerator RevealDrawing()
    {
        // Play sfx
        Managers.SoundManager.PlaySound(SoundId.Letters_Spray_NewWord_Complete);   // Wonderful

        // Play the word recognized audio
        int wordSoundId = int.Parse(_currentWord.SoundId);
        if (wordSoundId >= 0)
        {
            List<SoundId> ss = new List<SoundId>();
            string letter = string.Empty;
            for (int i = 0; i < _currentWord.Word.Length; i++)
            {
                letter = _currentWord.Word.Substring(i, 1);
                ss.Add(GetLetterSound(letter));     // letter
            }
            ss.Add(SoundId.Letters_Spray_YouWrote);      // You wrote
            ss.Add((SoundId)wordSoundId);               // the word        
            ss.Add(SoundId.Letters_Spray_Encourage); // Let's see the creativity

            Managers.SoundManager.PlaySoundSequence(ss);
        }

        // Drawing complete, disable DrawBlockers
        _dialog.DrawBlockers.SetActive(false);

        // Hide the color selection UI
        _dialog.ShowHideBottles(false);
        _dialog.ToggleNextButton(false);

        // Adjust all letters back to center
        Vector3 lastLetterPos = _drawLetters[_drawLetters.Count - 1].transform.localPosition;
        Vector3 letterPos = new Vector3((_drawLetters.Count - 1) * 0.5f * -EditLetterSpacing, 0f, 0f);
        for (int i = 0; i < _drawLetters.Count; i++)
        {
            if (_drawLetters[i])
            {
                _drawLetters[i].transform.localPosition = letterPos;
                letterPos.x += EditLetterSpacing;
                _drawLetters[i].HitArea.enabled = false;
            }
        }

        // Adjust position to have the last letter centered and move to the center of the screen
        lastLetterPos = EditLettersGrpPos;
        lastLetterPos.x = (_drawLetters.Count - 1) * 0.5f * -EditLetterSpacing;
        LettersGrp.localPosition = lastLetterPos;

        // Determine the scale vlaue to fit in the current screen
        float screenWidth = Screen.width;
        Canvas standardCanvas = Managers.DialogManager.GetCanvasType("Standard");
        if (standardCanvas)
        {
            CanvasScaler scaler = standardCanvas.GetComponent<CanvasScaler>();
            if (scaler)
            {
                screenWidth = scaler.referenceResolution.x;
            }
        }

        float wordWidth = (_drawLetters.Count + 2) * EditLetterSpacing;
        float scaleTo = screenWidth / wordWidth;

        // Animate the letter to the center of the scene letter space
        Vector3 animateTo = Vector3.zero;
        RedTween.Set animateWord = RedTween.CreateSet("AnimateWord");
        animateWord.Track(0).AddScaleTo(LettersGrp.gameObject, scaleTo, RevealWordCenterTime, RevealWordCenterEase);
        animateWord.Track(1).AddLocalMoveTo(LettersGrp.gameObject, animateTo, RevealWordCenterTime, RevealWordCenterEase);
        animateWord.Play();
        _animations.Add(animateWord);

        yield return new WaitForSeconds(RevealWordCenterTime + 0.5f);

        // Reveal all letters
        float delay = 0f;
        for (int i = 0; i < _drawLetters.Count; i++)
        {
            if (_drawLetters[i])
            {
                _drawLetters[i].RevealLetter();
                yield return new WaitForSeconds(delay);
                delay += 0.1f;
            }
        }

        // Animate the letters getting closer together
        animateTo = Vector3.zero;
        float halfWidth = 0f;
        float nextHalfWidth = 0f;
        for (int i = 0; i < _drawLetters.Count; i++)
        {
            if (_drawLetters[i])
            {
                // Animate letter
                RedTween.Set animateLetter = RedTween.LocalMoveTo(_drawLetters[i].gameObject, animateTo,
                    RevealWordKerningTime, RevealWordKerningEase);
                _animations.Add(animateLetter);

                // Determine the distance between letters
                if (i < _drawLetters.Count - 1)
                {
                    // Get the current letter width plus the next letter width and divide both in half,
                    // then add it to the kerning
                    halfWidth = _drawLetters[i].Width * 0.5f;
                    nextHalfWidth = _drawLetters[i + 1].Width * 0.5f;
                    animateTo.x += halfWidth + nextHalfWidth + RevealWordSpacing;
                }
            }
        }

        // Move drawing word center (again), get the full kerned width, and move half the full kerned width to the left
        animateTo.x *= LettersGrp.transform.lossyScale.x * -0.5f;
        RedTween.Set animateWordGrp = RedTween.CreateSet("AnimateWord");
        animateWordGrp.Track(0).AddLocalMoveTo(LettersGrp.gameObject, animateTo, RevealWordKerningTime, RevealWordKerningEase);
        animateWordGrp.Play();
        _animations.Add(animateWordGrp);

        // Scale up the drawing as we kern to slightly overlap the letters into the edges of screen
        RedTween.Set animateDrawingGrp = RedTween.CreateSet("AnimateDrawingGrp");
        animateDrawingGrp.Track(0).AddScaleTo(DrawLettersGrp, 1.33f, RevealWordKerningTime, RevealWordKerningEase);
        animateDrawingGrp.Play();
        _animations.Add(animateDrawingGrp);

        // Reveal the doodles
        DoodlesReveal.material.SetFloat("_FadeAmount", 0f);
        DoodlesReveal.gameObject.SetActive(true);
        RedTween.Set animateDoodles = RedTween.StepFunction((float val) =>
        {
            DoodlesReveal.material.SetFloat("_FadeAmount", val * 1.15f);
        }, RevealWordKerningTime, EaseType.Linear);
        _animations.Add(animateDoodles);

        yield return new WaitForSeconds(RevealWordKerningTime);

        // Spawn confetti
        SpawnEffect(ConfettiFX, ConfettiFX.transform.position);
        Managers.SoundManager.PlaySound(SoundId.Letters_Spray_CompleteConfetti);  // Confetti sfx

        yield return new WaitForSeconds(2f);

        // Give reward
        GiveReward();

        // Re-enable SpellWord grp, reparent the pull down into the Drawing grp, move it down & scale down and animate to the pull-down position
        SpellWordGrp.SetActive(true);
        PullDown.transform.SetParent(DrawLettersGrp.transform, true);
        animateTo = DrawLettersGrp.transform.localPosition;
        animateTo.y += 100f;
        animateDrawingGrp = RedTween.CreateSet("AnimateDrawingGrp");
        animateDrawingGrp.Track(0).AddMoveTo(DrawLettersGrp, animateTo, RevealWordKerningTime, RevealWordKerningEase);
        animateDrawingGrp.Track(1).AddScaleTo(DrawLettersGrp, 0.85f, RevealWordKerningTime, RevealWordKerningEase);
        animateDrawingGrp.Play();
        _animations.Add(animateDrawingGrp);

        yield return new WaitForSeconds(RevealWordKerningTime + 0.5f);

        // Animate the Drawing group into the pull-down
        animateTo = DrawLettersGrp.transform.localPosition;
        animateTo.y += 1300f;
        animateDrawingGrp = RedTween.CreateSet("AnimateDrawingGrp");
        animateDrawingGrp.Track(0).AddMoveTo(DrawLettersGrp, animateTo, 1f, EaseType.EaseInOutBack);
        animateDrawingGrp.Play();
        _animations.Add(animateDrawingGrp);

        // Increment rounds
        _rounds++;
        _rounds = (_rounds >= RoundSettings.Length) ? RoundSettings.Length - 1 : _rounds;

        // Start spelling next word
        StartSpellingWord();

        yield return new WaitForSeconds(1f);

        DoodlesReveal.gameObject.SetActive(false);

        // Set Draw grp to Off
        DrawLettersGrp.SetActive(false);
        DestroyDrawLetters();
    }

    /// <summary>
    /// Spawns the effects.
    /// </summary>
    private SimpleEffect SpawnEffect(SimpleEffect effectPrefab, Vector3 position)
    {
        SimpleEffect newEffect = null;
        if (effectPrefab != null)
        {
            GameObject effectObj = _effectsSpawnPool.Spawn(effectPrefab.gameObject);
            if (effectObj)
            {
                newEffect = effectObj.GetComponent<SimpleEffect>();
                if (newEffect)
                {
                    newEffect.transform.position = position;
                    newEffect.Setup(_effectsSpawnPool);
                }
            }
        }
        return newEffect;
    }

    /// <summary>
    /// Despawns the effect.
    /// </summary>
    private void DespawnEffect(SimpleEffect effect)
    {
        if (effect != null)
        {
            _effectsSpawnPool.Despawn(effect.gameObject);
        }
    }

    /// <summary>
    /// Destroies all effects.
    /// </summary>
    private void DestroyAllEffects()
    {
        if (_effectsSpawnPool != null)
        {
            _effectsSpawnPool.DestroyAll();
        }
    }

    /// <summary>
    /// Gives the reward.
    /// </summary>
    private IEnumerator DelayGiveReward(float delay)
    {
        yield return new WaitForSeconds(delay);
        GiveReward();
    }

    /// <summary>
    /// Gives the reward.
    /// </summary>
    private void GiveReward()
    {
        _givenReward = false;
        Managers.RewardManager.AddCreativityDust(RewardSize, OnGiveRewardComplete);
    }

    /// <summary>
    /// Ons the give reward complete.
    /// </summary>
    private void OnGiveRewardComplete(CreativityFillReturnType type)
    {
        _givenReward = true;
    }

    /// <summary>
    /// Shows the onboarding step.
    /// </summary>
    private IEnumerator ShowOnboardingStep(LettersOnboardingStep step, float delay = 0f)
    {
        // Wait before checking
        yield return new WaitForSeconds(delay);

        // Determine which step index to complete
        switch (step)
        {
            case LettersOnboardingStep.DragDrop:
                // Check if we can play the first tutorial step
                if (_spellLetterIndex < _dropSlots.Count)
                {
                    // Get the object we need to drag towards, the current letter answer
                    if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DragDrop.ToString()))
                    {
                        LettersObject lettersObj = GetCurrentLetterAnswer();
                        if (lettersObj)
                        {
                            // Play SFX VO Instructions, "Drag the letter into the blank"
                            Managers.SoundManager.PlaySound(SoundId.Letters_Spell_Instruction_Drag);

                            // Play onboarding and override the default parent which is this location controller
                            Managers.OnboardingManager.Play(EnvCamera,
                                new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] {
                                    lettersObj.transform.position,
                                    _dropSlots[_spellLetterIndex].transform.position },
                                    1.2f, 0.5f, null));
                        }
                    }
                }

                break;
            case LettersOnboardingStep.DrawLetter:
                // Intro for the letter
                LettersObject letterObj = _drawLetters[_currentDrawLetterIndex];
                if (letterObj)
                {
                    // Check step
                    if (Managers.OnboardingManager.CheckStep(LettersOnboardingStep.DrawLetter.ToString()))
                    {
                        // Play SFX VO Instructions to trace the letter
                        Managers.SoundManager.PlaySound(SoundId.Letters_Spray_Instruction_Trace);

                        OnboardingGesturePrompt[] ss = new OnboardingGesturePrompt[letterObj.StepPaths.Length];

                        // Play onboarding and override the default parent which is this location controller
                        for (int i = 0; i < letterObj.StepPaths.Length; i++)
                        {
                            ss[i] = new OnboardingGesturePrompt(OnboardingGesture.DRAG,
                                new Vector3[] {
                                    letterObj.StepPaths[i].PathGrps[0].Points[0].transform.position,
                                    letterObj.StepPaths[i].PathGrps[0].Points[3].transform.position
                                },
                                0.75f, 0.25f, null);
                        }

                        Managers.OnboardingManager.Play(EnvCamera, ss);
                    }
                }
                break;
        }
    }

    #endregion
}
