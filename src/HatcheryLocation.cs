/*
 * Runs the egg-hatching scene. On initialization it registers input handlers, builds a state
 * machine over States and starts at StartingArea. It then loads several inventory types and the
 * coloring audio in parallel, and plays a camera bounce whose end calls Advance. Advance moves the
 * camera and egg platform to the next HatchArea and, when the tween ends, adopts that area's
 * State. HatchEgg saves a new pet built from the egg color and the user texture, and reveals it.
 * After that, a tap sends the player to habitat selection, and Terminate captures a portrait of
 * the pet before unloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GameTools;
using UnityEngine;

public class HatcheryLocation : LocationController, InputInterfaces.IDownListener, InputInterfaces.IUpListener, InputInterfaces.IDragListener, InputInterfaces.ITapListener, ISurfaceManagerReference
{
    public delegate void ColorToolsOpenedEvent();

    public enum States
    {
        Start,
        BaseColor,
        Drawing,
        Drying,
        Hatching,
        Hatched,
        Locaiton,
        Transitioning
    }
    public delegate void OnTappedEvent();

    public string DefaultHabitatId = "HabitatBeach";


    public HatchArea StartingArea;

    public Camera Cam;
    public GameObject EggPlatform;
    public PetEgg Egg;

    public GameObject HabitationRoom;
    public GameObject PetContainer;
    public SurfaceManager Surface;
    public Camera PetCamera;

    /// <summary>
    /// Current phase of the hatchery. The input handlers read it to decide whether a tap reaches
    /// the current area. Only BaseColor, Drawing and Drying have enter or exit callbacks.
    /// </summary>
    EnumStates<States> _hatchState;

    HatchArea _currentArea;
    /// <summary>
    /// Holds whichever camera tween set is running: first the bounce from InitializeAsync, then the
    /// slide from Advance. Advance's end action sets it back to null, and Exit kills it if it is
    /// still set.
    /// </summary>
    Red.RedTween.Set _camAnim;
    Red.RedTween.Set _revealPetAnim;
    Color _eggBaseColor;

    /// <summary>
    /// Source file for the pet texture, set through SetUserTexturePath. CreatePetDefinition copies
    /// this file and takes its extension, so it must be set before HatchEgg runs.
    /// </summary>
    string _userTexturePath;
    string _petId;
    /// <summary>
    /// Set only by HatchEgg. While it is still false, Exit calls OnQuitEarly.
    /// </summary>
    bool _hatched = false;
    Character _pet;

    public event ColorToolsOpenedEvent OnColorToolsOpened;
    public SurfaceManager SurfaceManager { get { return Surface; } }

    public event OnTappedEvent OnTapped;


    #region LocationControler
    protected override void Initialize()
    {
        ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(new InputPosition(OnDown));
        ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(new InputPosition(OnUp));
        ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(new InputPosition(OnTap));
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);

        // Must run before Begin below, because _hatchState is created inside InitializeStates.
        InitializeStates();

        _currentArea = StartingArea;
        _hatchState.Begin(_currentArea.State);

        // The egg starts white, so a pet hatched without picking a color gets BaseColor "FFFFFF".
        SetBaseColor(Color.white);

        // Clears the two values that GoToHabitatSelect later fills with the new pet's id and true.
        Managers.LocationManager.SetDestinationData("PetId", string.Empty);
        Managers.LocationManager.SetDestinationData("ChooseHome", false);

        StartCoroutine(InitializeAsync());
    }

    #region Async Initialization
    protected override IEnumerator InitializeAsync()
    {
        float prevTime = Time.time;
        Debug.Log("==>* HatcheryLocation: START  " + Time.time);

        // All subtasks run at once; the WaitForAll below resumes only after every one of them has
        // finished.
        CoroutineJoin initJoin = new CoroutineJoin(this);
        initJoin.StartSubtask(Managers.Inventory.LoadType(InvType.Color));
        initJoin.StartSubtask(Managers.Inventory.LoadType(InvType.Tool));
        initJoin.StartSubtask(Managers.Inventory.LoadType(InvType.Brush));
        initJoin.StartSubtask(Managers.Inventory.LoadType(InvType.Pattern));
        initJoin.StartSubtask(Managers.Inventory.LoadType(InvType.Stamp));
        initJoin.StartSubtask(Managers.Inventory.LoadType(InvType.PetPart));

        // Load Audio
        initJoin.StartSubtask(Managers.SoundManager.LoadAudioBundle("audio/coloring"));

        Signal.AddListener(SignalType.ColoringToolsOpened, FireOnColoringDrawerOpened, true);

        yield return initJoin.WaitForAll();

        Debug.Log("==>* HatcheryLocation: END  Time: " + Time.time + "  Delta: " + (Time.time - prevTime));
        InitComplete(true);

        // The end action calls Advance, so the move to the first area that follows StartingArea
        // happens on its own once the bounce finishes.
        _camAnim = Red.RedTween.CreateSet("bounceCam");
        _camAnim.Track(0, true).AddWait(1.5f, () =>
        {
            Managers.SoundManager.PlaySound(SoundId.PetHatch_Intro);
            Managers.SoundManager.PlaySound(SoundId.Hatchery_Elevator, 0);
        });
        _camAnim.Track(0, true).AddMoveBy(EggPlatform, new Vector3(0, -20, 0), 0.5f, Red.EaseType.EaseInOutQuad);
        _camAnim.SetEndAction(Advance);
        _camAnim.Play();
    }
    #endregion

    private void FireOnColoringDrawerOpened()
    {
        if(OnColorToolsOpened != null)
        {
            OnColorToolsOpened();
        }
    }

    private void FireOnTappedEvent()
    {
        if (OnTapped != null)
        {
            OnTapped();
        }
    }

    protected override void Enter()
    {
        _currentArea.Activate();

        Entered(true);
    }

    protected override void Exit(bool back)
    {
        // Removes the same four handlers that Initialize added.
        ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(new InputPosition(OnTap));
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(new InputPosition(OnDown));
        ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(new InputPosition(OnUp));
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);

        Red.RedTween.KillTweensWithTag("DryEgg");

        if (_camAnim != null)
        {
            _camAnim.Kill();
        }

        if (_revealPetAnim != null)
        {
            _revealPetAnim.Kill();
            _revealPetAnim = null;
        }

        if (_currentArea != null)
        {
            // Passes true here, while Advance passes false when it moves on to the next area.
            _currentArea.ExitArea(true);
        }

        if(_hatched == false)
        {
            OnQuitEarly();
        }

        Managers.DialogManager.Remove("HatcheryConfirmDialog");
        Managers.DialogManager.Remove("ColorPickerDialog");

        Managers.SoundManager.StopAllSounds();

        Exited(true);
    }

    private void OnQuitEarly()
    {
    }
    
    public override void Terminate()
    {
        // The screenshot coroutine is started first so it can still read _petId and _pet; it calls
        // base.Terminate when it finishes, so the scene is unloaded only after the portrait is
        // taken.
        StartCoroutine(SnapScreenshot(base.Terminate));

        // Runs right away, while the screenshot coroutine is still going.
        Signal.RemoveListener(SignalType.ColoringToolsOpened, FireOnColoringDrawerOpened);
    }

    public override string Parent
    {
        get
        {
            return "PetsMap";
        }
    }
    #endregion

    void Start()
    {
    }

    void Update()
    {
    }

    public void SetState(States state)
    {
        _hatchState.SetState(state);
    }

    /// <summary>
    /// Requires _currentArea.NextArea to be non-null. The state stays Transitioning until the end
    /// action runs, and during that time OnTap ignores taps. The camera takes 1s, the platform
    /// 1.25s, and the next area's EnterArea fires after 0.35s.
    /// </summary>
    public void Advance()
    {
        SetState(States.Transitioning);

        _currentArea.ExitArea(false);
        _currentArea.NextArea.Activate();

        _camAnim = Red.RedTween.CreateSet("slideCam");
        _camAnim.Track(0, true).AddMoveTo(Cam.gameObject, _currentArea.NextArea.Target.position, 1f, Red.EaseType.EaseInOutCubic);
        _camAnim.Track(2, true).AddMoveTo(EggPlatform, _currentArea.NextArea.PlatformTarget.position, 1.25f, Red.EaseType.EaseInOutQuad);
        _camAnim.Track(1, true).AddWait(0.35f, () =>
        {
            _currentArea.NextArea.EnterArea();
        });
        // The new area's State value is what drives the enter and exit callbacks, so an area's
        // State decides which dialogs appear.
        _camAnim.SetEndAction(() =>
        {
            _currentArea.Deactivate();
            _currentArea = _currentArea.NextArea;
            SetState(_currentArea.State);

            _camAnim = null;
        }
        );
        _camAnim.Play();
    }

    public void GoBack()
    {
    }

    public void GoToHabitatSelect()
    {
        Managers.LocationManager.SetDestinationData("PetId", _petId);
        Managers.LocationManager.SetDestinationData("ChooseHome", true);
        Managers.LocationManager.GoTo("PetsMap");
    }

    /// <summary>
    /// RevealPet runs at once, but the Hatched state is set only after a 1s wait. Until then, a tap
    /// is still handled by the current area instead of going to habitat selection.
    /// </summary>
    public void HatchEgg()
    {
        _hatched = true;

        Managers.RewardManager.UseEgg();

        Managers.DialogManager.Remove("NavigationDialog");

        Red.RedTween.Wait(1f, () =>
        {
            Managers.LocationManager.GetCurrentLocation<HatcheryLocation>().SetState(States.Hatched);
        }, string.Empty);

        RevealPet();

        // let everyone know we're done minigaming
        Signal.Send(SignalType.MiniGameRoundFinished, true);
    }

    /// <summary>
    /// Creates one state for every States value. Only three of them get callbacks; the rest just
    /// record the phase.
    /// </summary>
    void InitializeStates()
    {
        _hatchState = new EnumStates<States>("Hatchery States");

        _hatchState.CreateStates(EnumUtils.GetEnumArray<States>());

        _hatchState.GetState(States.BaseColor).OnEnter = EnterStateBaseColor;
        _hatchState.GetState(States.BaseColor).OnExit = ExitStateBaseColor;

        _hatchState.GetState(States.Drawing).OnEnter = EnterStateDrawing;
        _hatchState.GetState(States.Drawing).OnExit = ExitStateDrawing;

        _hatchState.GetState(States.Drying).OnEnter = EnterStateDrying;
        _hatchState.GetState(States.Drying).OnExit = ExitStateDrying;
    }

    public void EnterStateBaseColor()
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("HatcheryConfirmDialog", "Standard"));
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("ColorPickerDialog", "Standard"));
    }

    public void ExitStateBaseColor()
    {
        Managers.DialogManager.Remove("HatcheryConfirmDialog");
        Managers.DialogManager.Remove("ColorPickerDialog");
    }

    public void EnterStateDrawing()
    {
    }

    public void ExitStateDrawing()
    {
        Managers.DialogManager.Remove("HatcheryConfirmDialog");
    }

    public void EnterStateDrying()
    {
    }

    public void ExitStateDrying()
    {
    }

    /// <summary>
    /// The color is stored for CreatePetDefinition, which keeps only RGB. Opaque or transparent
    /// white both become "FFFFFF".
    /// </summary>
    public void SetBaseColor(Color color)
    {
        _eggBaseColor = color;
        Egg.ChangeEggColor(color);
    }

    public void SetUserTexturePath(string userTexturePath)
    {
        _userTexturePath = userTexturePath;
    }

    /// <summary>
    /// The view switches to PetCamera only when one is assigned; otherwise Cam stays active.
    /// </summary>
    public void RevealPet()
    {
        if (PetCamera != null)
        {
            PetCamera.gameObject.SetActive(true);
            Cam.gameObject.SetActive(false);
        }

        PetDefinition petDef = CreatePetDefinition();
        GameObject petGO = InstantiatePet(petDef);
        // The pet starts at quarter scale, one unit above the container's origin. It tweens to
        // full scale and to the origin over 0.25s, and the reveal sound plays after 2.5s.
        petGO.transform.localScale = Vector3.one * 0.25f;
        petGO.transform.localPosition = new Vector3(0, 1, 0);

        _revealPetAnim = Red.RedTween.CreateSet("RevealPet");
        _revealPetAnim.Track(0, true).AddScaleTo(petGO, Vector3.one, 0.25f, Red.EaseType.EaseOutQuad);
        _revealPetAnim.Track(1, true).AddLocalMoveTo(petGO, Vector3.zero, 0.25f, Red.EaseType.EaseInQuad);
        _revealPetAnim.Track(1, true).AddWait(2.5f, () =>
        {
            Managers.SoundManager.PlaySound(SoundId.PetHatch_Reveal);
        });
        _revealPetAnim.Play();

        // If the prefab has no Character, _pet stays null.
        Character characterComp = petGO.GetComponent<Character>();
        if (characterComp != null)
        {
            characterComp.SetBehaviorEnabled(false);
            characterComp.AnimationController.GoToState(AnimNames.PET_Happy);

        }

        // Setting _petId here is what makes SnapScreenshot take a portrait later. Without it,
        // SnapScreenshot only runs its callback.
        _petId = petDef.Id;
        _pet = characterComp;

        // Stop Onboarding for ColorToolBox
        Managers.OnboardingManager.Stop();
    }

    /// <summary>
    /// Generates a random pet, then stores the egg color and a copy of the user texture. For
    /// example, an Id of "Pet7" and a source file "drawing.png" give the file name "Pet7_Tex.png"
    /// inside UserPetsTexturePath. Only that file name is kept in TexturePath. The pet is
    /// registered and assigned to DefaultHabitatId.
    /// </summary>
    public PetDefinition CreatePetDefinition()
    {
        PetDefinition petDef = Managers.PetBuilder.GenerateRandomPet();

        petDef.BaseColor = ColorUtility.ToHtmlStringRGB(_eggBaseColor);

        string pathAndFile = petDef.Id + "_Tex" + Path.GetExtension(_userTexturePath);
        string fullPath = Path.Combine(Managers.PetBuilder.UserPetsTexturePath, pathAndFile);


        // Makes sure the texture folder exists before copying. The copy overwrites any existing
        // file of the same name.
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
        File.Copy(_userTexturePath, fullPath, true);

        petDef.TexturePath = pathAndFile;

        Debug.LogWarning("Creating New Pet: " + petDef.Id);

        Managers.PetBuilder.AddUserPet(petDef);

        Managers.PetBuilder.SetHabitatAssignment(petDef.Id, DefaultHabitatId);

        return petDef;
    }

    public GameObject InstantiatePet(PetDefinition petDef)
    {
        // With no PetContainer, a null parent is passed to PetBuilder.
        Transform container = null;
        if (PetContainer != null)
        {
            container = PetContainer.transform;
        }

        GameObject petGO = Managers.PetBuilder.InstantiatePet(petDef, container);

        return petGO;
    }
    
    /// <summary>
    /// An empty _petId means no pet was hatched, so the callback runs at once and no image is
    /// saved.
    /// </summary>
    public IEnumerator SnapScreenshot(Action onComplete)
    {
        if(string.IsNullOrEmpty(_petId))
        {
            if(onComplete != null)
            {
                onComplete();
            }
            yield break;
        }

        // Narrows the view and snaps the pet straight into the Happy pose. The 0.01s wait gives
        // the pose time to apply before the render.
        PetCamera.fieldOfView = 32f;
        _pet.AnimationController.GetAnimator().CrossFade("Base Layer.Actions.Happy", 0);

        yield return new WaitForSeconds(0.01f);

        // Capture screenshot at a particular camera
        string outputPath = Path.Combine(Data.PDP_PATH, "PetPortraits/" + _petId + ".png");

        PetCamera.Render();
        ImageCapturer.CapturePNG(PetCamera, 960, 720, outputPath);
        
        Debug.Log("Captured  Pet Image: " + _petId);

        // must have been shot by end of frame, so yield
        yield return null;
        
        if(onComplete != null)
        {
            onComplete();
        }
    }

    public void OnUp(Vector3 position)
    {
        if (_hatchState.CurrentState == States.Drawing)
        {
            return;
        }
    }

    public void OnDown(Vector3 position)
    {
        // OnTapped is raised on every press, before the state check.
        FireOnTappedEvent();

        if (_hatchState.CurrentState == States.Drawing)
        {
            return;
        }
    }

    /// <summary>
    /// Checks run in order: once Hatched, a tap goes to habitat selection; during Drawing or
    /// Transitioning it is ignored; otherwise the current area handles it.
    /// </summary>
    public void OnTap(Vector3 position)
    {
        FireOnTappedEvent();

        if (_hatchState.CurrentState == States.Hatched)
        {
            GoToHabitatSelect();
            return;
        }
        else if (_hatchState.CurrentState == States.Drawing || _hatchState.Is(States.Transitioning))
        {
            return;
        }

        _currentArea.HandleTap(position);
    }

    public void OnDragStart(Vector3 position)
    {
        if (_hatchState.CurrentState == States.Drawing || _hatchState.Is(States.Transitioning))
        {
            return;
        }
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if (_hatchState.CurrentState == States.Drawing)
        {
            return;
        }
    }

    public void OnDragEnd(Vector3 position)
    {
        if (_hatchState.CurrentState == States.Drawing)
        {
            return;
        }
    }
}
