using System;
using UnityEngine;
using UnityEngine.UI;
using InputInterfaces;

// Manages the interactive canvases that allow users to draw.
// Methods in this class are typically a pass through to other specific input handling classes.
public class SurfaceManager : MonoBehaviour, IDownListener, IUpListener, IUpdateListener, IDragListener, IPinchListener
{
    public float                SurfaceBaseWidth            = 800;              // The base size of the canvases in this surface.
    public float                SurfaceBaseHeight           = 600;              // The base size of the canvases in this surface.
    public float                StartingCameraViewScale     = 1f;

    public ColoringSurface      Coloring;                                       // The coloring surface canvas handler.
    public StickerSurface       Stickers;                                       // The stickers surface canvas handler.
    public ColoringPageLinesSurface     Lines;                                  // The lines surface canvas.  This handle is needed during serialization.
    public EffectSurface        Effects;
    public GameObject           ColoringCanvas;                                 // The coloring surface canvas.
    public GameObject           StickerCanvas;                                  // The sticker surface canvas.
    public Camera               MainCamera;                                     // The camera that displays final output of coloring surface.
    public Camera               CaptureCamera;                                  // The camera that does offscreen rendering for the various canvases.
    public bool                 SkipMainCameraAlign         = false;            // Should the main camera be align to surface?

    public UndoManager          UndoManager;

    protected  float                    _baseZoomSize;                                  // The starting zoom size of the camera.
    protected  float                    _tweenStartZoomFactor;
    protected  float                    _tweenEndZoomFactor;
    protected  Vector3                  _tweenStartPanPos;
    protected  Vector3                  _tweenEndPanPos;

    protected  RectTransform            _rectTransform;

    private bool                _pointerDown;                                       // Is the pointer currently down?
    private bool                _gestureActive;                                     // Is a gesture currently being recognized?

    private Vector3             _pinch1                     = Vector3.zero;         // The start point of the first input pinch point.
    private Vector3             _pinch2                     = Vector3.zero;         // The start point of the second input pinch point.

    //camera variables used during pinch zoom/pan gesture
    private Matrix4x4           _pinchScreenToWorld;                                // The screen space to world space conversion for the pinch
    private Vector3             _startCameraPanPosition;                            // The camera position at the start of a pinch zoom gesture
    private float               _startPinchZoomFactor;                              // The zoom factor when the pinch gesture started
    public float               MinZoomFactor;                                      // How far out you can zoom out in a pinch gesture
    private float               _maxZoomFactor              =  3f;				   // How far in you can zoom in in a pinch gesture
    private float               _panLimitX                  =  0.35f;			   // How far off to the left and right can you pan during a pinch zoom
    private float               _panLimitY                  =  0.4f;			   // How far up and down you can pan during a pinch zoom

    [SerializeField]
    private float               _pinchStartTimeThreshold    = 0.25f;             // The time in seconds it takes to start a pinch input

    private float               _pointerDownTime;

    private bool                _pinchAllowed = true;                               // can the surface be pinch/zoomed
    private bool                _pinchDisabled;                                     // can the surface be pinch/zoomed

    private UndoSticker         _tempStickerUndo            = null;                 // mostly used for placing a sticker.

    private string              _coloringSavePageId;                                // Usually GUID to get or store Serialization with.
    private bool                _needsDeserialization;                              // Is the file loaded from disk yet?

    // used to scale the rectTransform's rect to adjust to the actual screen resolution.
    public RectTransform SurfaceRectTransform
    {
        get { return _rectTransform; }
    }

    public bool UndoAvailable
    {
        get{ return UndoManager.UndoAvailable(); }
    }

    public bool RedoAvailable
    {
        get{ return UndoManager.RedoAvailable(); }
    }

    #region Startup

    /// <summary>
    /// Creates the undo history before Initialize runs, so the UndoAvailable and RedoAvailable
    /// properties and the signal handlers never see a null manager.
    /// </summary>
    void Awake()
    {
        UndoManager = new UndoManager();

        return;
    }

    // Establish details about the surface,
    // Set the default state,
    // and then hook-up to all the related game events.
    public void Initialize()
    {
        // Setup each of the surfaces.
        Coloring.Initialize(this);
        Stickers.Initialize(this);
        Lines.Initialize(this);
        Effects.Initialize(this);

        // Register ourselves.
        Managers.Game.RegisterSurfaceManager(this);

        // The rect transform must be fetched before InitializeSurfaceSize and the camera
        // alignment, since both of them read _rectTransform.
        _rectTransform = GetComponent<RectTransform>();

        // Calculate the size of the canvases that make up this artwork surface.
        InitializeSurfaceSize();

        if (SkipMainCameraAlign == false)
        {
            // Position the cameras so that they view the full surface area.
            AlignMainCamera();
            MainCamera.orthographicSize *= StartingCameraViewScale;
        }

        // Captured after the alignment and the starting scale, so a zoom factor of 1 always means
        // the initial view. SetZoomFactor and GetZoomFactor are both relative to this value.
        _baseZoomSize = MainCamera.orthographicSize;

        // The capture camera is always aligned to the exact surface, even when the main camera
        // alignment is skipped.
        AlignCameraToSurface(CaptureCamera);

        // Setup the surfaces.
        Coloring.SurfaceSetup();
        Stickers.SurfaceSetup();
        Lines.SurfaceSetup();
        Effects.SurfaceSetup();

        // Register for game events.
        RegisterForEvents();
    }

    void Start()
    {
        return;
    }

    void OnDestroy()
    {
        return;
    }

    // Called when the surface is being destroyed, this performs any final cleanup.
    public void CleanUp()
    {
        UnregisterForEvents();

        Coloring.Terminate();
        Stickers.Terminate();
        Lines.Terminate();
        Effects.Terminate();
    }

    private void RegisterForEvents()
    {
        // Register for generic input events.
        if (Managers.InputManager != null)
        {
            Managers.InputManager.AddDownListener(OnDown);
            Managers.InputManager.AddUpListener(OnUp);
            Managers.InputManager.AddUpdateListener(OnUpdate);
            Managers.InputManager.AddDragListener(this);
            Managers.InputManager.AddPinchListener(this);
        }

        // Hookup to needed game events.
        Signal.AddListener<ToolType>(SignalType.SelectColoringTool, HandleToolChanged);
        Signal.AddListener(SignalType.RefreshColoringPage, HandleRefreshColoringPage);
        Signal.AddListener(SignalType.Undo, HandleUndo);
        Signal.AddListener(SignalType.Redo, HandleRedo);
        Signal.AddListener<Sticker>(SignalType.PlacedSticker, HandlePlacedSticker);
        Signal.AddListener<Sticker>(SignalType.TransformStickerEnd, HandleTransformStickerEnd);
        Signal.AddListener<Sticker>(SignalType.DrawSticker, HandleFinalizeSticker);
    }

    private void UnregisterForEvents()
    {
        // Unregister for generic input events.
        if (Managers.InputManager != null)
        {
            // The input listeners are removed in the same form they were added: OnDown, OnUp and
            // OnUpdate as delegates, and drag and pinch as this object.
            Managers.InputManager.RemoveDownListener(OnDown);
            Managers.InputManager.RemoveUpListener(OnUp);
            Managers.InputManager.RemoveUpdateListener(OnUpdate);
            Managers.InputManager.RemovePinchListener(this);
            Managers.InputManager.RemoveDragListener(this);
        }

        // Unhook from game events.
        Signal.RemoveListener<ToolType>(SignalType.SelectColoringTool, HandleToolChanged);
        Signal.RemoveListener(SignalType.RefreshColoringPage, HandleRefreshColoringPage);
        Signal.RemoveListener(SignalType.Undo, HandleUndo);
        Signal.RemoveListener(SignalType.Redo, HandleRedo);
        Signal.RemoveListener<Sticker>(SignalType.PlacedSticker, HandlePlacedSticker);
        Signal.RemoveListener<Sticker>(SignalType.TransformStickerEnd, HandleTransformStickerEnd);
        Signal.RemoveListener<Sticker>(SignalType.DrawSticker, HandleFinalizeSticker);
    }
    #endregion

    #region Surface State

    // Enables the coloring surface for editing
    public void EnableColoringSurface(bool exclusive)
    {
        if (exclusive == true)
        {
            DisableStickerSurface();
            DisableEffectSurface();
        }

        ColoringCanvas.SetActive(true);
        Coloring.Activate();
    }

    // Enables the sticker surface for editing.
    public void EnableStickerSurface(bool exclusive)
    {
        if (exclusive == true)
        {
            DisableColoringSurface();
            DisableEffectSurface();
        }

        StickerCanvas.SetActive(true);
        Stickers.Activate();
    }

    public void EnableEffectSurface(bool exclusive)
    {
        if(exclusive == true)
        {
            DisableColoringSurface();
            DisableStickerSurface();
        }
        
        Effects.Activate();
    }

    private void DisableStickerSurface()
    {
        if (Stickers.isActiveAndEnabled == true)
        {
            // Hide the canvas, and disable interaction.
            StickerCanvas.SetActive(false);
            Stickers.Deactivate();
        }
    }

    private void DisableColoringSurface()
    {
        // The canvas is hidden only while the coloring surface is active, but Deactivate runs in
        // both cases.
        if (Coloring.isActiveAndEnabled == true)
        {
            // Hide the canvas, and disable interaction.
            ColoringCanvas.SetActive(false);
        }

        Coloring.Deactivate();
    }

    private void DisableEffectSurface()
    {
        Effects.Deactivate();
    }

    // Disable all surfaces.
    public void DisableSurfaces()
    {
        DisableStickerSurface();
        DisableColoringSurface();
        DisableEffectSurface();
    }

    #endregion

    // Disables interaction with the surface.
    public void DisableInputs()
    {
        Stickers.Deactivate();
        Coloring.Deactivate();
        Effects.Deactivate();
    }

    // The size of the surface should match the aspect ratio of the camera,
    // Adjust the size of the surfaces appropriately
    protected void InitializeSurfaceSize()
    {
        float baseAspectRatio = GetBaseAspectRatio();
        Vector2 delta   = _rectTransform.sizeDelta;

        // Make rect transform the correct aspect ratio.
        delta.y = SurfaceBaseHeight;
        // Width follows height times the base aspect ratio. For example, with a height of 600 and
        // a ratio of 800/600, the width is 800.
        delta.x = SurfaceBaseHeight * baseAspectRatio;
        _rectTransform.sizeDelta = delta;
    }

    // The cameras should see most of the entire canvas area. The max width,
    // and max height, or any combination of the two, will be visible.
    protected void AlignMainCamera()
    {
        AlignCameraToSurface(MainCamera);

        float baseAspectRatio = GetBaseAspectRatio();
        // On screens narrower than the surface, the view is enlarged until the full width fits.
        // For example, with a camera aspect of 1.0 and a base ratio of 1.333, the size grows by
        // 1.333 times.
        if (MainCamera.aspect < baseAspectRatio)
        {
            MainCamera.orthographicSize = MainCamera.orthographicSize * (baseAspectRatio / MainCamera.aspect);
        }
    }

    // Give the surface, and the provided camera, align them properly.
    // Convert the three dimensional space, so the coordinates work nicely with the surface rectangle.
    public void AlignCameraToSurface(Camera camera)
    {
        Vector3[] corners = new Vector3[4];
        _rectTransform.GetWorldCorners(corners);

        // The loop averages the four world corners to find the rect centre. Z is then taken from
        // the camera so that its depth is unchanged.
        Vector3 center = Vector2.zero;
        foreach (Vector3 point in corners)
        {
            center += point;
        }
        center /= 4.0f;
        center.z = camera.transform.position.z;
        camera.transform.position = center;

        // GetWorldCorners returns bottom-left and then top-left, so corners 0 and 1 span the
        // height. Half of that height is the orthographic size.
        camera.orthographicSize = (Mathf.Abs(corners[0].y - corners[1].y) / 2.0f);
    }

    public float GetBaseAspectRatio()
    {
       // A zero height falls back to a ratio of 1, which avoids dividing by zero.
       return Mathf.Approximately(SurfaceBaseHeight, 0f) ? 1f : (SurfaceBaseWidth / SurfaceBaseHeight);
    }

    public void SetZoomFactor(float zoomFactor)
    {
        // The zoom factor is the inverse of the orthographic size. A factor of 2 halves the size,
        // and a factor of 0 divides by zero.
        MainCamera.orthographicSize = _baseZoomSize / zoomFactor;
    }

    public float GetZoomFactor()
    {
        return _baseZoomSize / MainCamera.orthographicSize;
    }

    public void ResetZoom()
    {
        MainCamera.orthographicSize = _baseZoomSize;
    }

    public void SetPanPosition(Vector3 panPosition) 
    {
        MainCamera.transform.position = panPosition;
    }

    public Vector3 GetPanPosition()
    {
        return MainCamera.transform.position;
    }

    public void ResetPan()
    {
        // This resets to the world origin and not to the aligned centre, so it matches
        // AlignCameraToSurface only when that centre is at the origin.
        MainCamera.transform.position = Vector3.zero;
    }

    public Vector3 ConvertScreenPointToSurfacePoint(Vector3 screenPoint)
    {
        // The return value is ignored. If the ray misses the rect plane, the out point is still
        // used.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransform, screenPoint, MainCamera, out Vector3 surfaceRectPoint);
        // The point is converted to the rect's local space, which is the space that
        // IsPointInsideSurface checks against.
        Vector3 surfacePoint = _rectTransform.InverseTransformPoint(surfaceRectPoint);
		return surfacePoint;
	}

    public bool IsPointInsideSurface(Vector3 surfacePoint)
    {
        return _rectTransform.rect.Contains(surfacePoint);
    }

    #region Game Event Handlers

    public void HandleToolChanged(ToolType tool)
    {
        if (tool == ToolType.Sticker)
        {
            Coloring.Deactivate();
            Effects.Deactivate();
            Stickers.Activate();
        }
        else if (tool == ToolType.Wand)
        {
            Coloring.Deactivate();
            Stickers.Deactivate();
            Effects.Activate();
        }
        else
        {
            Stickers.Deactivate();
            Effects.Deactivate();
            Coloring.Activate();
        }
    }

    public void HandleRefreshColoringPage()
    {
        // Undo history is cleared first, because items from the previous page would refer to
        // stickers and effects that no longer exist.
        UndoManager.Clear();
        Coloring.RefreshColoringPage();
        Stickers.RefreshColoringPage();
        Effects.RefreshColoringPage();
    }

    public void HandleUndo()
    {
        Debug.Log("Undo");
        UndoManager.Undo();
    }

    public void HandleRedo()
    {
        Debug.Log("Redo");
        UndoManager.Redo();
    }

    public void HandlePlacedSticker(Sticker sticker)
    {
        // Add an undo for when sticker is created, will be "finalized" later on.
        bool isRemove = false;
        // This provisional entry is kept in _tempStickerUndo. Transform ends update it in place,
        // and HandleFinalizeSticker replaces it.
        _tempStickerUndo = new UndoSticker(sticker, isRemove);
        UndoManager.AddUndoItem(_tempStickerUndo);
    }

    public void HandleTransformStickerEnd(Sticker sticker)
    {
        // Remove the sticker it is completely off the canvases.
        if (IsStickerOffCanvas(sticker) == true)
        {
            Debug.LogFormat("{0} sticker off canvas, removing...", sticker.StickerItem.Name);

            if (_tempStickerUndo != null)
            {
                // The sticker is moved back to its recorded position before the removal undo is
                // captured, so undoing it recreates the sticker on the canvas and not off it.
                sticker.StickerRect.anchoredPosition = _tempStickerUndo.GetPosition();

                // Add a sticker removal event.
                bool isRemove = true;
                UndoSticker undoItem = new UndoSticker(sticker, isRemove);
                UndoManager.AddUndoItem(undoItem);
            }

            Stickers.DeselectSticker(sticker);
            Stickers.RemoveSticker(sticker);
        }
        else
        {
            // This does nothing when no provisional undo exists, and UpdateStickerInfo ignores a
            // different sticker.
            _tempStickerUndo?.UpdateStickerInfo(sticker);
        }
    }
    
    private bool IsStickerOffCanvas(Sticker sticker)
    {
        Stickers.GetStickerTransform(sticker, out Vector2 pos, out Vector3 eulerAngles, out Vector2 scale);

        // Both axes are shrunk by half the x scale. For example, a scale of (100,80) becomes
        // (50,30). A sticker therefore counts as off the canvas before its full bounds leave the
        // surface.
        float halfDelta = scale.x * -0.5f;
        scale.x += halfDelta;
        scale.y += halfDelta;

        Rect rect = new Rect(pos.x - scale.x * 0.5f, pos.y - scale.y * 0.5f, scale.x, scale.y);
        // The surface rect is centred on the local origin, using the base size rather than the
        // resized sizeDelta width.
        Rect surfaceRect = new Rect(-SurfaceBaseWidth * 0.5f, -SurfaceBaseHeight * 0.5f, SurfaceBaseWidth, SurfaceBaseHeight);

        return !rect.Overlaps(surfaceRect);
    }

    public void HandleFinalizeSticker(Sticker sticker)
    {
        if (_tempStickerUndo != null)
        {
            // The provisional entry is removed only while it is still on top. If later items were
            // pushed above it, it stays in history.
            if (UndoManager.PeekLastUndo() == _tempStickerUndo)
            {
                UndoManager.CancelLastUndo();
            }

            _tempStickerUndo = null;
        }

        bool isRemove = false;
        UndoSticker undoItem = new UndoSticker(sticker, isRemove);
        UndoManager.AddUndoItem(undoItem);
    }

    #endregion

    public void SetColoringLines(ColoringPage page)
    {
        Lines.SetColoringPage(page.Asset, page.Vector, page.RegionsAsset, page.Vector);
    }

    public void DisablePinch()
    {
        _pinchDisabled = true;
    }

    public void EnablePinch()
    {
        _pinchDisabled = false;
    }

    public void AllowPinch(bool allow)
    {
        _pinchAllowed = allow;
    }

    public bool CanPinch ()
    {
        return _pinchAllowed && !_pinchDisabled;
    }

    #region Input Listeners

    //These are generic listeners, they will pass the events on to the specific input handlers.

    public void OnDown(Vector3 position)
    {
        if (_gestureActive)
        {
            // Do no other input if a gesture is active.
            return;
        }

        _pointerDown = true;
        // The press time is measured by OnUpdate against _pinchStartTimeThreshold.
        _pointerDownTime = Time.time;

        Coloring.SurfaceInputHandler.OnDown(position);
        Stickers.SurfaceInputHandler.OnDown(position);
        Effects.SurfaceInputHandler.OnDown(position);
    }

    public void OnUp(Vector3 position)
    {
        _pointerDown = false;
        // Lifting the pointer always allows multi-touch again, because OnUpdate may have turned it
        // off during a long press.
        Managers.InputManager.SetMultiTouchActive(true);

        Coloring.SurfaceInputHandler.OnUp(position);
        Stickers.SurfaceInputHandler.OnUp(position);
        Effects.SurfaceInputHandler.OnUp(position);
    }

    public void OnUpdate(Vector3 position)
    {
        if (_gestureActive)
        {
            // Do no other input if a gesture is active.
            return;
        }

        if (!_pointerDown)
        {
            return;
        }

        float currentTime = Time.time;
        if (currentTime - _pointerDownTime > _pinchStartTimeThreshold)
        {
            // Once a press is held longer than the threshold (0.25 s by default), it is treated as
            // a single touch, so a second finger no longer starts a pinch.
            Managers.InputManager.SetMultiTouchActive(false);
        }

        Coloring.SurfaceInputHandler.OnUpdate(position);
        Stickers.SurfaceInputHandler.OnUpdate(position);
        Effects.SurfaceInputHandler.OnUpdate(position);
    }

    public void OnDragStart(Vector3 position)
    {
        Coloring.SurfaceInputHandler.OnDragStart(position);
        Stickers.SurfaceInputHandler.OnDragStart(position);
        Effects.SurfaceInputHandler.OnDragStart(position);
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        Coloring.SurfaceInputHandler.OnDragUpdate(position, delta);
        Stickers.SurfaceInputHandler.OnDragUpdate(position, delta);
        Effects.SurfaceInputHandler.OnDragUpdate(position, delta);
    }

    public void OnDragEnd(Vector3 position)
    {
        Coloring.SurfaceInputHandler.OnDragEnd(position);
        Stickers.SurfaceInputHandler.OnDragEnd(position);
        Effects.SurfaceInputHandler.OnDragEnd(position);
    }

    public void OnPinchStart(Vector3 firstPosition, Vector3 secondPosition)
    {
        if (CanPinch() == false)
        {
            return;
        }
        
        // The start points are copied here, because every pinch update measures scale and pan
        // against these fixed starting positions.
        _pinch1             = new Vector3(firstPosition.x, firstPosition.y, firstPosition.z);
        _pinch2             = new Vector3(secondPosition.x, secondPosition.y, secondPosition.z);

        // While a sticker is being manipulated, the pinch transforms the sticker and leaves the
        // camera alone.
        if (Stickers.SurfaceState != StickerSurface.State.Rest)
        {
            Stickers.SurfaceInputHandler.OnPinchStart(firstPosition, secondPosition);
        }
        else
        {
            // The screen-to-world matrix is fixed at the pinch start. That way, the later pan
            // maths uses the start view and not the camera it is moving.
            _pinchScreenToWorld = CalculateScreenToWorldMatrix( MainCamera );

            _startCameraPanPosition = GetPanPosition();
            _startPinchZoomFactor = GetZoomFactor();

            Coloring.SurfaceInputHandler.OnPinchStart(firstPosition, secondPosition);
            Effects.SurfaceInputHandler.OnPinchStart(firstPosition, secondPosition);
        }
    }

    //new algorithm making use of our screen to world code.
    public void OnPinchUpdate(Vector3 firstPosition, Vector3 secondPosition)
    {
        if (CanPinch() == false)
        {
            return;
        }

        if (Stickers.SurfaceState != StickerSurface.State.Rest)
        {
            Stickers.SurfaceInputHandler.OnPinchUpdate(firstPosition, secondPosition);
            return;
        }

        Vector3 d = _pinch2 - _pinch1;
        Vector3 d2 = (secondPosition - firstPosition);

        // Scale is the ratio of the current finger spread to the starting spread. A zero starting
        // spread divides by zero.
        float scale = d2.magnitude / d.magnitude;
        float newZoomFactor = _startPinchZoomFactor * scale;
        // This recomputes the same ratio from the zoom factors, so it is the relative zoom since
        // the pinch started.
        scale = newZoomFactor / _startPinchZoomFactor;

        SetZoomFactor( newZoomFactor );

        CalculateCanvasPan( firstPosition, secondPosition, scale );

        Coloring.SurfaceInputHandler.OnPinchUpdate(firstPosition, secondPosition);
        Effects.SurfaceInputHandler.OnPinchUpdate(firstPosition, secondPosition);
    }

    private void CalculateCanvasPan( Vector3 firstPosition, Vector3 secondPosition, float zoomFactor )
    {
        Vector3 originalPinchCenterWorldSpace = 0.5f * (_pinch2 + _pinch1);
        originalPinchCenterWorldSpace = ConvertScreenToWorld( _pinchScreenToWorld, originalPinchCenterWorldSpace);

        Vector3 currentPinchCenterWorldSpace = 0.5f * ( secondPosition + firstPosition );
        currentPinchCenterWorldSpace = ConvertScreenToWorld( _pinchScreenToWorld, currentPinchCenterWorldSpace );

        // The camera is placed so that the world point under the original pinch centre stays under
        // the current centre. Its offset from the start camera is divided by the relative zoom.
        Vector3 newCameraPosition = _startCameraPanPosition + ( originalPinchCenterWorldSpace - _startCameraPanPosition ) - 1f / zoomFactor * ( currentPinchCenterWorldSpace - _startCameraPanPosition );
        newCameraPosition.z = _startCameraPanPosition.z;

        SetPanPosition( newCameraPosition );
    }

    public void OnPinchEnd(Vector3 firstPosition, Vector3 secondPosition)
    {
        if (CanPinch() == false)
        {
            return;
        }

        if (_gestureActive)
        {
            _gestureActive = false;
        }

        if (Stickers.SurfaceState != StickerSurface.State.Rest)
        {
            Stickers.SurfaceInputHandler.OnPinchEnd(firstPosition, secondPosition);
        }
        else
        {
            bool shouldTween = false;
            bool shouldTweenFOV = false;

            _tweenStartZoomFactor = GetZoomFactor();
            // fovLerp maps the zoom factor onto 0 at MinZoomFactor and 1 at _maxZoomFactor, then
            // eases it, so the pan limits grow as the view zooms in.
            float fovLerp = (_tweenStartZoomFactor - MinZoomFactor) / (_maxZoomFactor - MinZoomFactor);
            fovLerp = Red.Easing.EaseFunction(Red.EaseType.EaseOutCirc)(0f, 1f, fovLerp);

            if (_tweenStartZoomFactor < MinZoomFactor) {
                _tweenEndZoomFactor = MinZoomFactor;
                // This starts a zoom tween, and shouldTweenFOV starts a second tween on the same
                // callback further below.
                Red.RedTween.StepFunction( TweenToCorrectZoom, 0.5f, Red.EaseType.EaseOutQuint );
                Debug.Log("Pinch End: " + _tweenStartZoomFactor + " , " + MinZoomFactor);

                _tweenStartPanPos = GetPanPosition();
                // When zoomed out past the minimum, the camera recentres on the origin instead of
                // clamping.
                _tweenEndPanPos = new Vector3(0f, 0f, _tweenStartPanPos.z);
                shouldTween = true;
                shouldTweenFOV = true;
            } else
            {
                if (_tweenStartZoomFactor > _maxZoomFactor) {
                    _tweenEndZoomFactor = _maxZoomFactor;
                    fovLerp = 1f;
                    shouldTweenFOV = true;
                }

                _tweenStartPanPos = GetPanPosition();
                // The pan limit is a fraction of the surface, scaled by the eased zoom. For
                // example, 800 × 0.35 × 1 gives 280 at full zoom, and the limit falls to 0 at
                // minimum zoom.
                float desiredSurfaceWidth = SurfaceBaseWidth * _panLimitX * fovLerp;
                float desiredSurfaceHeight = SurfaceBaseHeight * _panLimitY * fovLerp; 

                _tweenEndPanPos = new Vector3(_tweenStartPanPos.x, _tweenStartPanPos.y, _tweenStartPanPos.z);
                if (_tweenStartPanPos.x > desiredSurfaceWidth) {
                    _tweenEndPanPos.x = desiredSurfaceWidth;
                    shouldTween = true;
                } else if (_tweenStartPanPos.x < -desiredSurfaceWidth) {
                    _tweenEndPanPos.x = -desiredSurfaceWidth;
                    shouldTween = true;
                }

                if (_tweenStartPanPos.y > desiredSurfaceHeight) {
                    _tweenEndPanPos.y = desiredSurfaceHeight;
                    shouldTween = true;
                } else if (_tweenStartPanPos.y < -desiredSurfaceHeight) {
                    _tweenEndPanPos.y = -desiredSurfaceHeight;
                    shouldTween = true;
                }
            }

            if (shouldTween) {
                Red.RedTween.StepFunction( TweenToCorrectPan, 0.5f, Red.EaseType.EaseOutQuint );
            }

            if (shouldTweenFOV) {
                Red.RedTween.StepFunction( TweenToCorrectZoom, 0.5f, Red.EaseType.EaseOutQuint );
            }

            Coloring.SurfaceInputHandler.OnPinchEnd(firstPosition, secondPosition);
            Effects.SurfaceInputHandler.OnPinchEnd(firstPosition, secondPosition);
        }
    }

    /// <summary>
    /// This is the step callback for the zoom tween. It is driven with values from 0 to 1 between
    /// the start and end factors captured at pinch end.
    /// </summary>
    public void TweenToCorrectZoom ( float val ) {
        float newZoomFactor = Mathf.Lerp( _tweenStartZoomFactor, _tweenEndZoomFactor, val );
        SetZoomFactor( newZoomFactor ); 
    }

    public void TweenToCorrectPan ( float val ) {
        Vector3 tweenPos = Vector3.Lerp(_tweenStartPanPos, _tweenEndPanPos, val);
        SetPanPosition( tweenPos );
    }

    //return a 4x4 matrix that transforms from screen space to world space in our orthographic projection
    private Matrix4x4 CalculateScreenToWorldMatrix( Camera cam )
    {
        Rect r = cam.pixelRect;
        Matrix4x4 ortho2d = Matrix4x4.Ortho( r.xMin, r.xMax, r.yMin, r.yMax, -1.0f, 1.0f );
        // The ortho matrix maps pixels to clip space, and the inverse view-projection maps clip
        // space to world space. Together they take a screen pixel to a world point.
        Matrix4x4 screenToWorld = ( cam.projectionMatrix * cam.worldToCameraMatrix ).inverse * ortho2d;
        return screenToWorld;
    }

    //Takes a point in screen space and transforms it to world space using a pre-calculated matrix
    private Vector3 ConvertScreenToWorld( Matrix4x4 screenToWorldMatrix, Vector3 point )
    {
        return screenToWorldMatrix.MultiplyPoint( point );
    }

    #endregion

    // Sets the GUID string identifier, and the flag that indicates if the related file should be loaded as part of a call to Deserialize.
    public void SetColoringSavePageId(string pageId, bool needsLoad)
    {
        _coloringSavePageId = pageId;
        _needsDeserialization = needsLoad;
    }

    // Save the coloring surface out to a file.
    public void Serialize(Action<bool> finishedCallback)
    {
        // Without a page id there is no file to save to, so the callback reports failure. Note
        // that it is called directly, so the callback must not be null here.
        if(string.IsNullOrEmpty(_coloringSavePageId))
        {
            Debug.LogError("SurfaceManager.Serialize - ColoringSaveId is not set!  Not Saving!");
            finishedCallback(false);
            return;
        }

        // Deselect any selected sticker before serializing.
        Stickers.DeselectSticker();

        ColoringSerialization.Serialize(this, _coloringSavePageId, (bool success, string savePath, string thumbnailPath) =>
        {
            // The save history is updated even when success is false.
            Managers.ArtOrganizer.AddToArtWorkSaveHistory(_coloringSavePageId, savePath, thumbnailPath);
            finishedCallback?.Invoke(success);            
        });
    }

    // Load the coloring surface out from a file.
    public void Deserialize(Action<bool> finishedCallback)
    {
        if(!_needsDeserialization)
        {
            // If no load was requested, this counts as success with nothing to load.
            finishedCallback?.Invoke(true);
            return;
        }

        if (string.IsNullOrEmpty(_coloringSavePageId))
        {
            finishedCallback?.Invoke(false);
            return;
        }

        ColoringSerialization.Deserialize(this, _coloringSavePageId, finishedCallback);
    }
    public static void DeleteColoringSave(string coloringSavePageId)
    {
        // The files are deleted first, and then the history entry is removed.
        ColoringSerialization.DeleteColoringFiles(coloringSavePageId);
        Managers.ArtOrganizer.RemoveFromArtWorkSaveHistory(coloringSavePageId);
    }
}
