/*
 * Drives the create-a-page screen: a device-camera photo is captured, optionally adjusted, placed
 * as the page image on the sticker surface, and saved as a user-created coloring page. A named
 * state machine over State (Loading, Camera, Processing, Designing, Finishing) sequences shutter
 * animations, dialogs and surfaces, and the public UI handlers move it through
 * ChangeCreateStateTo. Enter relies on _createState, which SetUpsStates builds near the end of
 * InitializeAsync, so initialization must finish first. Onboarding hints run as delayed coroutines
 * kept in one field per step so each can be cancelled on its own, and stopping the slider hint
 * chains into the camera hint.
 */
using System.Collections;
using GameTools;
using Red;
using UnityEngine;

public class CreateAPageLocation : LocationController, InputInterfaces.IDownListener, ISurfaceManagerReference
{
    public SurfaceManager SurfaceMgr;
    public PhotoSurface PhotoMgr;
    public GameObject PaperImageObject;
    public GameObject DesignCanvas;
    public GameObject PhotoCanvas;
    public ShutterControl Shutter;
    public Camera EnvCamera;

    /// <summary>
    /// Screen flow state machine; its enter and exit handlers are wired in SetUpsStates, and Enter
    /// restarts it in Loading.
    /// </summary>
    EnumStates<State> _createState;

    /// <summary>
    /// Set by the first slider drag that comes from input and never reset here; it keeps the slider
    /// hint from playing afterwards.
    /// </summary>
    bool _sliderPressed = false;

    /// <summary>
    /// Latches on the first non-forced stop of the slider hint, so the camera hint is scheduled at
    /// most once per instance.
    /// </summary>
    bool _checkForCameraPrompt = false;
    bool _checkForSavePrompt = false;

    /// <summary>
    /// Pending hint coroutines, one per step, kept so StopOnboardingPrompt can stop the right one;
    /// null when none is pending.
    /// </summary>
    IEnumerator _promptSlider;
    IEnumerator _promptCamera;
    IEnumerator _promptSave;

    public enum State { Loading, Camera, Processing, Designing, Finishing }

    public SurfaceManager SurfaceManager { get { return SurfaceMgr; } }

    /// <summary>
    /// Only starts the coroutine; readiness is reported by InitComplete at the end of
    /// InitializeAsync.
    /// </summary>
    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    protected override IEnumerator InitializeAsync()
    {
        // Tool, brush and line-art inventories load one after another, each awaited, before any
        // surface is initialized.
        yield return StartCoroutine(Managers.Inventory.LoadType(InvType.Tool));
        yield return StartCoroutine(Managers.Inventory.LoadType(InvType.Brush));
        yield return StartCoroutine(Managers.Inventory.LoadType(InvType.LineArt));

        // The coloring audio bundle is loaded only in the editor and is not awaited, so setup
        // continues while it loads.
        if (Application.isEditor)
        {
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/coloring"));
        }

        // Any press now reaches OnDown, which cancels the tap-camera hint.
        ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(new InputPosition(OnDown));

        SurfaceMgr.Initialize();
        PhotoMgr.Initialize();

        // States are created only after both surface managers are initialized; InitComplete(true)
        // then reports the location ready.
        SetUpsStates();

        InitComplete(true);
    }

    void SetUpsStates()
    {
        _createState = new EnumStates<State>("CreateAPageState");

        _createState.CreateStates(EnumUtils.GetEnumArray<State>());

        _createState.GetState(State.Loading).OnEnter = OnEnterLoading;
        _createState.GetState(State.Camera).OnEnter = OnEnterCamera;
        _createState.GetState(State.Camera).OnExit = OnExitCamera;
        _createState.GetState(State.Processing).OnEnter = OnEnterProcessing;
        _createState.GetState(State.Designing).OnEnter = OnEnterDesigning;
        _createState.GetState(State.Designing).OnExit = OnExitDesigning;
        _createState.GetState(State.Finishing).OnEnter = OnEnterFinishing;
    }

    protected override void Enter()
    {
        DesignCanvas.SetActive(false);

        Managers.Game.Surface.DisableSurfaces();

        // Each entry starts over in Loading, so the camera flow runs again even if a page was
        // designed before.
        _createState.Begin(State.Loading);

        Entered(true);
    }

    protected override void Exit(bool back)
    {
        // The location reports Exited only when the HUD removal completes. Stopping SlideUpDown
        // non-forced can still schedule the camera hint the first time, and the next call cancels
        // it again.
        Managers.DialogManager.Remove("CreateAPageHud", Exited);
        StopOnboardingPrompt(CreateAPageOnboardingStep.SlideUpDown, false);
        StopOnboardingPrompt(CreateAPageOnboardingStep.TapCamera, false);
        StopOnboardingPrompt(CreateAPageOnboardingStep.TapToSave, false);
    }

    public override void Terminate()
    {
        SurfaceMgr.CleanUp();

        ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(new InputPosition(OnDown));

        base.Terminate();
    }

    public override string Parent { get { return "ColoringMap"; } }

    public void ChangeCreateStateTo(State state)
    {
        _createState.SetState(state);
    }

    #region State Functions

    /// <summary>
    /// Starts with the frame at 1.5 scale under the cover, tweens it to 1 over 0.2 s, closes the
    /// shutter over 0.25 s, then removes the cover and activates the camera;
    /// HandleFinishCamperaLoading then picks Camera or Designing.
    /// </summary>
    void OnEnterLoading()
    {
        PhotoMgr.Frame.localScale = Vector3.one * 1.5f;
        PhotoMgr.Cover.gameObject.SetActive(true);
        PhotoCanvas.SetActive(true);

        // While loading or capturing, back goes straight to Designing instead of leaving the
        // location; OnEnterDesigning clears this.
        BackOverride = PhotoCaptureBackOverride;

        Managers.DialogManager.Hide("NavigationDialog", null);

        RedTween.ScaleTo(PhotoMgr.Frame.gameObject, Vector3.one, 0.2f, EaseType.EaseOutQuad, () =>
        {
            Shutter.Close(() =>
            {
                PhotoMgr.Cover.gameObject.SetActive(false);

                // Surfaces are disabled again here only when a game surface exists, since the
                // shutter callback runs later than Enter.
                if (Managers.Game.Surface != null)
                {
                    DesignCanvas.SetActive(false);
                    Managers.Game.Surface.DisableSurfaces();
                }

                PhotoMgr.Activate(HandleFinishCamperaLoading);
            }, 0.25f);
        });
    }

    /// <summary>
    /// Both dialogs are started without waiting; the shutter opens at once to show the live feed.
    /// </summary>
    void OnEnterCamera()
    {
        Debug.Log("Open Camera Shutter.");
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("PhotoCaptureDialog"));
        Shutter.Open(null);
    }

    /// <summary>
    /// The capture dialog exists only while in Camera, so hints that look it up later skip their
    /// gesture once it is gone.
    /// </summary>
    void OnExitCamera()
    {
        Managers.DialogManager.Remove("PhotoCaptureDialog", null);
    }

    /// <summary>
    /// The capture itself is started by SelectCaptureImage; this state only closes the shutter over
    /// 0.1 s and then hides the feed.
    /// </summary>
    void OnEnterProcessing()
    {
        Shutter.Close(() =>
        {
            PhotoMgr.HideCameraFeed();
        }, 0.1f);
    }

    /// <summary>
    /// Reached after a capture, after a cancel via back, or when the camera fails to open; the
    /// photo becomes the page image only when CaptureSuccess, otherwise just a warning is logged.
    /// </summary>
    void OnEnterDesigning()
    {
        BackOverride = null;

        SurfaceMgr.EnableStickerSurface(true);
        SurfaceMgr.SetZoomFactor(0.8f);

        if (PhotoMgr.CaptureSuccess)
        {
            SurfaceMgr.Stickers.SetPageImage(PhotoMgr.FinalTexture);
        }
        else
        {
            Debug.LogWarning("Photo Capture was either canceled or failed.");
        }

        StopOnboardingPrompt(CreateAPageOnboardingStep.SlideUpDown, false);
        StopOnboardingPrompt(CreateAPageOnboardingStep.TapCamera, false);
       
        // The save hint plays only if the user stays 60 s in this state; Exit and HandleSave's
        // state change do not stop it, only Exit's explicit stop does.
        StartOnboardingDelayPrompt(60f, CreateAPageOnboardingStep.TapToSave);

        // Shutter opens over 0.5 s, then the frame grows to 1.5 over 0.25 s before the photo
        // canvas is hidden and the HUD is shown.
        Shutter.Open(() =>
        {
            RedTween.ScaleTo(PhotoMgr.Frame.gameObject, 1.5f, 0.25f, EaseType.EaseInQuad, () =>
            {
                PhotoCanvas.SetActive(false);

                StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
                StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("CreateAPageHud"));

                Managers.SoundManager.PlaySound(SoundId.CreateAPage_WantToDecorate,null);
                
            });
        }, 0.5f);
    }

    /// <summary>
    /// The HUD is only hidden here; Exit removes it.
    /// </summary>
    void OnExitDesigning()
    {
        Managers.DialogManager.Hide("CreateAPageHud", null);
    }

    /// <summary>
    /// Finishing has no actions; HandleSave uses it as a guard against saving twice.
    /// </summary>
    void OnEnterFinishing()
    {

    }

    #endregion


    #region - PhotoCapture Functions -

    /// <summary>
    /// Serves both as the back handler during capture and as the fallback when the camera does not
    /// open.
    /// </summary>
    void PhotoCaptureBackOverride()
    {
        PhotoMgr.HideCameraFeed();
        ChangeCreateStateTo(State.Designing);
    }

    void HandleFinishCamperaLoading()
    {
        // An open device camera leads to Camera with voice and slider hint; otherwise the flow
        // skips to Designing without a photo.
        if (PhotoMgr.DeviceCam.isOpen)
        {
            Managers.SoundManager.PlaySound(SoundId.CreateAPage_LetsTakeAPhoto, null);
            // The slider hint shows after 10 s; stopping it later schedules the camera hint
            // another 10 s on.
            StartOnboardingDelayPrompt(10f, CreateAPageOnboardingStep.SlideUpDown);
            ChangeCreateStateTo(State.Camera);
        }
        else
        {
            PhotoCaptureBackOverride();
        }
    }

    /// <summary>
    /// Live processing stops before the state change; HandleCapture's callback enters Designing,
    /// which reads CaptureSuccess and FinalTexture.
    /// </summary>
    public void SelectCaptureImage()
    {
        PhotoMgr.StopImageProcess();

        ChangeCreateStateTo(State.Processing);

        PhotoMgr.HandleCapture(() =>
        {
            ChangeCreateStateTo(State.Designing);
        });
    }

    /// <summary>
    /// The shutter closes with zero duration, the camera switches, and the shutter reopens only
    /// from the switch callback.
    /// </summary>
    public void SwitchCamera()
    {
        Shutter.Close(()=>
        {
            PhotoMgr.SwitchCamera(()=>
            {
                Shutter.Open(null);
            });
        },0);
    }

    /// <summary>
    /// Going back to Loading reruns the whole camera opening sequence.
    /// </summary>
    public void SelectActivatePhoto()
    {
        ChangeCreateStateTo(State.Loading);
    }

    #endregion

    #region - Modify Photo Functions -

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// The capture dialog is shown again only after the modify dialog is removed; the camera
    /// reactivates with no callback, so _createState does not change here.
    /// </summary>
    public void GoBackToPhotoFromModify()
    {
        SurfaceMgr.DisableSurfaces();
        Managers.DialogManager.Remove("PhotoModifyDialog", (success) =>
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("PhotoCaptureDialog"));
        });

        PhotoMgr.gameObject.SetActive(true);
        PhotoMgr.Activate(null);
    }

    /// <summary>
    /// Leaves capture without touching _createState, using zoom 0.9 and the sticker surface of the
    /// game's surface manager.
    /// </summary>
    public void ExitCaptureMode()
    {
        Managers.DialogManager.Remove("PhotoCaptureDialog", null);
        PhotoMgr.gameObject.SetActive(false);

        SurfaceMgr.SetZoomFactor(0.9f);
        Managers.Game.Surface.EnableStickerSurface(true);
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("CreateAPageHud"));
    }

    /// <summary>
    /// Draws the texture onto the coloring surface and slides it in from above: with a surface
    /// height of 1000 it starts at y = 1200 and moves by -1200 over 1 s, ending at y = 0.
    /// </summary>
    public void TransitionToPhotoModify(Texture2D texture)
    {
        Debug.LogWarning("Modify Photo!");

        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("PhotoModifyDialog"));
        PhotoMgr.gameObject.SetActive(false);

        SurfaceMgr.EnableColoringSurface(true);
        SurfaceMgr.Coloring.DrawFullscreenTextureToSurface(texture);

        RectTransform colorSurfaceRectTrans = SurfaceMgr.Coloring.gameObject.GetComponent<RectTransform>();
        float y = colorSurfaceRectTrans.sizeDelta.y + 200.0f;
        SurfaceMgr.SetZoomFactor(0.7f);

        colorSurfaceRectTrans.anchoredPosition = new Vector2(0.0f, y);
        RedTween.UIMoveBy(colorSurfaceRectTrans, new Vector3(0, -y, 0), 1.0f, EaseType.EaseOutQuint);
    }

    /// <summary>
    /// Snapshots the capture camera at the coloring render size into a centre-pivot sprite at 100
    /// pixels per unit, and wraps it as drag-out sticker "p_1" for the sticker surface.
    /// </summary>
    public void LeavePhotoModify()
    {
        Debug.Log("Start Photo Modification");

        StickerData data = new StickerData("Photo");
        data.Id = "p_1";

        int width = 0;
        int height = 0;
        SurfaceMgr.Coloring.CalculateRenderTextureSize(out width, out height);

        Texture2D snapshot = ImageCapturer.CaptureImage(SurfaceMgr.CaptureCamera, width, height);
        Sprite sprite = Sprite.Create(snapshot, new Rect(Vector2.zero, new Vector2(snapshot.width, snapshot.height)), new Vector2(0.5f, 0.5f), 100);

        if (sprite == null)
        {
            Debug.LogError("Cannot find template sticker.");
            return;
        }

        StickerItem sticker = new StickerItem(data, sprite, null);
        sticker.DragOut = true;

        // Everything after the snapshot waits for the modify dialog removal, then restores the
        // sticker surface at zoom 1.
        Managers.DialogManager.Remove("PhotoModifyDialog", (success) =>
        {
            SurfaceMgr.EnableStickerSurface(true);
            SurfaceMgr.SetZoomFactor(1f);
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
            // SelectSticker is sent only from the HUD's show callback, at screen centre, for
            // example (960, 540) on a 1920 by 1080 screen.
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("CreateAPageHud", "Standard", null, (suc) =>
            {
                Vector2 pos = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                Signal.Send(SignalType.SelectSticker, sticker, pos);
            }));
        });
    }

    /// <summary>
    /// Every value goes to the photo filter, but only the first input-driven change stops the
    /// slider hint, which can then schedule the camera hint.
    /// </summary>
    public void SetFilterValue(float val, bool fromInput=false)
    {
        PhotoMgr.SetFilterValue(val);

        if (!_sliderPressed && fromInput)
        {
            _sliderPressed = true;
            StopOnboardingPrompt(CreateAPageOnboardingStep.SlideUpDown, false);
        }
    }
    #endregion

    #region - Save and Next Functions -

    public void HandleSave()
    {
        // Entering Finishing before saving makes repeated taps save only once, since later calls
        // return here.
        if (_createState.CurrentState == State.Finishing)
        {
            return;
        }

        ChangeCreateStateTo(State.Finishing);

        // The page is saved before the reward runs, so it stays saved even when the reward returns
        // RewardCancel and no navigation follows.
        string pageId = SaveNewPage();

        Managers.RewardManager.AddCreativityDust(CreativityRewardSize.Small, (type) =>
        {
            if (type != CreativityFillReturnType.RewardCancel)
            {
                // Any result other than RewardCancel opens BookBrowser on the new page in book
                // "1".
                Managers.LocationManager.SetDestinationData("SelectedPage", pageId);
                Managers.LocationManager.SetDestinationData("SelectedBook", "1");
                Managers.LocationManager.GoTo("BookBrowser");
            }
        });
    }

    /// <summary>
    /// Generates a new id and its page and thumbnail paths, writes both files, registers them with
    /// ArtOrganizer and returns the id for navigation.
    /// </summary>
    string SaveNewPage()
    {
        string id = ColoringSerialization.GenerateUserCreatedPageId();
        string fullPath = ColoringSerialization.GetUserCreatedPagePath(id);
        string fullThumbPath = ColoringSerialization.GetUserCreatedPageThumbnailPath(id);

        // No sticker stays selected during capture, and the paper image is left out of the saved
        // JPG at quality 100.
        SurfaceMgr.Stickers.DeselectSticker();
        PaperImageObject.SetActive(false);

        int width = 0;
        int height = 0;

        SurfaceMgr.Coloring.CalculateRenderTextureSize(out width, out height);
        ImageCapturer.CaptureJPG(SurfaceMgr.CaptureCamera, width, height, fullPath, 100);

        // The paper image is back on before the thumbnail is taken, so the thumbnail shows it
        // while the full page does not.
        PaperImageObject.SetActive(true);

        ColoringSerialization.CaptureThumbnail(SurfaceMgr.CaptureCamera, fullThumbPath);
        Managers.ArtOrganizer.SaveUserColoringPage(id, "userPage", fullPath, fullThumbPath);

        return id;
    }

    #endregion


    #region - Onboarding Functions -

    enum CreateAPageOnboardingStep { SlideUpDown, TapCamera, TapToSave }

    /// <summary>
    /// Any press cancels the tap-camera hint and, through StopOnboardingPrompt, also stops whatever
    /// onboarding gesture is playing.
    /// </summary>
    public void OnDown(Vector3 position)
    {
        StopOnboardingPrompt(CreateAPageOnboardingStep.TapCamera, false);
    }

    /// <summary>
    /// Force-stops the same step first so at most one coroutine per step runs; forcing keeps a
    /// slider restart from scheduling the camera hint.
    /// </summary>
    void StartOnboardingDelayPrompt(float time, CreateAPageOnboardingStep step)
    {
        StopOnboardingPrompt(step, true);

        if (step == CreateAPageOnboardingStep.SlideUpDown)
        {
            _promptSlider = ShowOnboardingStep(step, time);
            StartCoroutine(_promptSlider);
        }
        else if (step == CreateAPageOnboardingStep.TapCamera)
        {
            _promptCamera = ShowOnboardingStep(step, time);
            StartCoroutine(_promptCamera);
        }
        else if (step == CreateAPageOnboardingStep.TapToSave)
        {
            _promptSave = ShowOnboardingStep(step, time);
            StartCoroutine(_promptSave);
        }
    }

    /// <summary>
    /// OnboardingManager.Stop runs on every call, even when no coroutine for the step was pending.
    /// </summary>
    void StopOnboardingPrompt(CreateAPageOnboardingStep step, bool forceStop = false)
    {
        if (step == CreateAPageOnboardingStep.SlideUpDown)
        {
            if (_promptSlider != null)
            {
                StopCoroutine(_promptSlider);
                _promptSlider = null;
            }

            // Only a non-forced stop of the slider hint, once per instance, schedules the camera
            // hint 10 s later.
            if (!forceStop && !_checkForCameraPrompt)
            {
                _checkForCameraPrompt = true;
                StartOnboardingDelayPrompt(10f, CreateAPageOnboardingStep.TapCamera);
            }
        }
        else if (step == CreateAPageOnboardingStep.TapCamera)
        {
            if (_promptCamera != null)
            {
                StopCoroutine(_promptCamera);
                _promptCamera = null;
            }
        }
        else if (step == CreateAPageOnboardingStep.TapToSave)
        {
            if (_promptSave != null)
            {
                StopCoroutine(_promptSave);
                _promptSave = null;
            }
        }

        Managers.OnboardingManager.Stop();
    }

    /// <summary>
    /// Dialogs are looked up only after the delay; when a dialog or the Standard canvas is missing,
    /// the voice line still plays but no gesture is shown.
    /// </summary>
    IEnumerator ShowOnboardingStep(CreateAPageOnboardingStep step, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        var photoCaptureDialog = Managers.DialogManager.GetDialog<PhotoCapture_Ctrl>("PhotoCaptureDialog");
        var createAPageDialog = Managers.DialogManager.GetDialog<CreateAPageHUD_Ctrl>("CreateAPageHud");
        var standardCanvas = Managers.DialogManager.GetCanvasType("Standard");

        if (step == CreateAPageOnboardingStep.SlideUpDown)
        {
            if (!_sliderPressed)
            {
                Managers.SoundManager.PlaySound(SoundId.CreateAPage_SlideUpOrDown, null);

                if (photoCaptureDialog != null && standardCanvas != null)
                {
                    Vector3 currCursorPos = photoCaptureDialog.SliderHandle.position;

                    //hard coding the position difference between the handle and the cursor in world space
                    currCursorPos.x += 30;
                    // The cursor drags 75 units above and below the shifted handle: a handle at
                    // (100, 200, 0) gives (130, 275, 0) and (130, 125, 0).
                    Vector3 slideUpCursorPos = currCursorPos + (Vector3.up * 75);
                    Vector3 slideDownCursorPos = currCursorPos + (Vector3.down * 75);

                    // Two drag prompts of 0.75 s each play in turn, up to down after a 1 s delay,
                    // then back up.
                    Managers.OnboardingManager.Play(standardCanvas.worldCamera,
                        new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { slideUpCursorPos, slideDownCursorPos }, time: 0.75f, delay: 1f),
                        new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { slideDownCursorPos, slideUpCursorPos }, time: 0.75f, delay: 0f)
                        );
                }
            }

        }
        else if (step == CreateAPageOnboardingStep.TapCamera)
        {
            Managers.SoundManager.PlaySound(SoundId.CreateAPage_SmileTapCamera, null);

            if (photoCaptureDialog != null && standardCanvas != null)
            {
                Vector3 currCameraTrans = photoCaptureDialog.CaptureButton.position;
                Managers.OnboardingManager.Play(standardCanvas.worldCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { currCameraTrans }, time: 0.75f, delay: 1.5f));
            }
        }
        else if (step == CreateAPageOnboardingStep.TapToSave)
        {
            Managers.SoundManager.PlaySound(SoundId.CreateAPage_TapToSave, null);

            if (createAPageDialog != null && standardCanvas != null)
            {
                Vector3 saveButtonCursorPos = createAPageDialog.SaveButton.position;
                Managers.OnboardingManager.Play(standardCanvas.worldCamera, new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { saveButtonCursorPos }, time: 0.75f, delay: 1.5f));
            }
        }
    }

    #endregion
}
