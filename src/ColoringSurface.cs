using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Red;

/// <summary>
/// The main class which controls the coloring aspects for the surface.
/// </summary>
public class ColoringSurface : BaseSurface, IStrokeHandler
{
    /// <summary>
    /// Input handler whose stroke callbacks are routed to this surface in SurfaceSetup.
    /// </summary>
    public ColoringInputHandler ColoringInputHandler;

    /// <summary>
    ///   Current brush context.
    /// </summary>
    public BrushContext CurrentBrushContext;

    /// <summary>
    ///   Default brush.
    /// </summary>
    public BrushItem DefaultBrush;

    /// <summary>
    ///   Mask texture for this surface.
    /// </summary>
    public Texture SurfaceMask;

    /// <summary>
    /// Colour the paint texture is cleared to on setup, refresh and full redraws.
    /// </summary>
    public Color ClearColor = Color.clear;
    /// <summary>
    /// Copied into both the live and the undo brush context so replayed patterns scale the same as
    /// live ones.
    /// </summary>
    public float PatternScaleAdjustment = 1.0f;

    /// <summary>
    ///   Camera used to render dabs to the surface.
    /// </summary>
    public Camera BrushCamera;

    /// <summary>
    ///   RawImage used to display the surface.
    /// </summary>
    public RawImage ColoringSurfaceImage;

    /// <summary>
    ///   RawImage used to display the current stroke.
    /// </summary>
    public RawImage StrokeImage;

    /// <summary>
    ///   Stroke point builder for managing the current stroke.
    /// </summary>
    public StrokeBuilder StrokeBuilder;

    /// <summary>
    ///   Mesh used for rendering textures to the surface
    /// </summary>
    public Mesh StrokeMesh;

    /// <summary>
    /// Material used when blitting a snapshot texture back onto the paint texture.
    /// </summary>
    public Material DefaultBlitMaterial;

    /// <summary>
    ///   Render texture that holds the current surface paint.
    /// </summary>
    private RenderTexture _paintRenderTexture;

    /// <summary>
    ///   Render texture that holds the current stroke.
    /// </summary>
    private RenderTexture _strokeRenderTexture;

    /// <summary>
    ///   Color used to clear the stroke render texture.
    /// </summary>
    public Color StrokeClearColor = Color.clear;

    /// <summary>
    ///   Layer to use when drawing dabs.
    /// </summary>
    private int _brushMeshLayer;


    /// <summary>
    ///    List of stroke data for going back/forwards
    /// </summary>
    private List<StrokeData> _strokeDataList;

    // data for redrawing undos
    private BrushContext _undoBrushContext;

    // index of current stroke
    private int _currStrokeIndex = -1;

    /// <summary>
    /// Saved paint textures keyed by stroke index, so undo can start from the nearest one instead
    /// of replaying every stroke.
    /// </summary>
    private Snapshots _snapshots;

    // dabs to draw before we save a snapshot
    [SerializeField]
    private long SnapshotDabThreshold = 20000;


    /// <summary>
    /// Both contexts must exist before SetBrush, which writes into CurrentBrushContext; listeners
    /// are added last so no signal arrives before the contexts are ready.
    /// </summary>
    public override void Initialize(SurfaceManager manager)
    {
        base.Initialize(manager);

        CurrentBrushContext = new BrushContext();
        CurrentBrushContext.PatternScaleAdjustment = PatternScaleAdjustment;
        // Separate context used while replaying strokes, so a redraw does not disturb the live
        // brush settings.
        _undoBrushContext = new BrushContext();
        _undoBrushContext.PatternScaleAdjustment = PatternScaleAdjustment;
        StrokeBuilder = new StrokeBuilder();

        _strokeDataList = new List<StrokeData>();
        _currStrokeIndex = -1;

        _snapshots = new Snapshots();

        SetBrush(DefaultBrush);

        Signal.AddListener<string>(SignalType.SelectBrush, HandleBrushChange, true);
        Signal.AddListener<SwatchData>(SignalType.SelectColor, HandleColorChange, true);
        Signal.AddListener<SwatchData>(SignalType.SelectStampColor, HandleColorChange, true);
        Signal.AddListener<StampItem>(SignalType.SelectStamp, HandleSetStamp, true);
    }

    /// <summary>
    /// Order matters: the camera is aligned before its matrices are read, and the render textures
    /// must exist before they are cleared or given to the images.
    /// </summary>
    public override void SurfaceSetup()
    {
        base.SurfaceSetup();
        ColoringInputHandler.StrokeHandler = this;
        SurfaceInputHandler = ColoringInputHandler;

        AlignBrushCamera();
        InitializeRenderTextures();
        ClearRenderTexture(_paintRenderTexture, ClearColor);

        SetSurfaceMask(SurfaceMask);

        // Packs size and reciprocal size, e.g. 1024x768 gives (1024, 768, 1/1024, 1/768), so
        // shaders can multiply instead of divide.
        Vector4 surfaceParams = new Vector4(_manager.SurfaceBaseWidth, _manager.SurfaceBaseHeight, 1.0f / _manager.SurfaceBaseWidth, 1.0f / _manager.SurfaceBaseHeight);
        Shader.SetGlobalVector("_SurfaceSizeParams", surfaceParams);

        // View-projection matrix of the brush camera, published so shaders can map world positions
        // onto the surface.
        Matrix4x4 surfaceVPM = BrushCamera.projectionMatrix * BrushCamera.worldToCameraMatrix;
        Shader.SetGlobalMatrix("_SurfaceVPMatrix", surfaceVPM);

        _brushMeshLayer = LayerMask.NameToLayer("BrushLayer");
    }

    /// <summary>
    /// Listeners are removed with the same handlers that were added, otherwise signals would keep
    /// calling into a terminated surface.
    /// </summary>
    public override void Terminate()
    {
        ReleaseRenderTextures();

        // cleanup texture snapshots
        if (_snapshots != null)
        {
            _snapshots.ClearAll();
        }

        Signal.RemoveListener<string>(SignalType.SelectBrush, HandleBrushChange);
        Signal.RemoveListener<SwatchData>(SignalType.SelectColor, HandleColorChange);
        Signal.RemoveListener<SwatchData>(SignalType.SelectStampColor, HandleColorChange);
        Signal.RemoveListener<StampItem>(SignalType.SelectStamp, HandleSetStamp);
    }

    public override void Activate()
    {
        ColoringInputHandler.EnableColoringInput(true);
        base.Activate();
    }

    public override void Deactivate()
    {
        ColoringInputHandler.EnableColoringInput(false);
        base.Deactivate();
    }

    /// <summary>
    /// Stroke points are consumed once per frame, so painting keeps pace with input gathered
    /// between frames.
    /// </summary>
    private void Update()
    {
        UpdateStroke();
    }

    /// <summary>
    /// A stroke that needs finalizing is finalized instead of painted; its remaining points are not
    /// painted in that frame.
    /// </summary>
    private void UpdateStroke()
    {
        if (!StrokeBuilder.StrokeActive())
        {
            return;
        }

        if (StrokeBuilder.StrokeNeedsFinalizing())
        {
            FinalizeStroke();
        }
        else
        {
            CurrentBrushContext.StrokeSegmentPoints.Clear();
            StrokeBuilder.GetAvailableStrokePoints(CurrentBrushContext.StrokeSegmentPoints);

            if (CurrentBrushContext.StrokeSegmentPoints.Count > 0)
            {
                PaintStrokeSegment(CurrentBrushContext.StrokeSegmentPoints);
            }
        }
    }

    #region RenderTexture Methods

    /// <summary>
    /// Fits the screen to the surface's base aspect ratio by shrinking one side, e.g. a 1080x1920
    /// screen with ratio 0.75 keeps width 1080 and height 1440.
    /// </summary>
    public void CalculateRenderTextureSize(out int width, out int height)
    {
        // get dimensions 
        float aspectRatio = _manager.GetBaseAspectRatio();
        width = Screen.width;
        height = Screen.height;
        float screenAspect = (float)Screen.width / (float)Screen.height;

        // A smaller screen ratio means the screen is relatively taller, so width is kept and
        // height is derived.
        if (screenAspect < aspectRatio)
        {
            // screen is taller than target
            height = (int)(width / aspectRatio);
        }
        else
        {
            // screen is wider than target
            width = (int)(height * aspectRatio);
        }
    }

    /// <summary>
    ///   Setup render textures.
    /// </summary>
    private void InitializeRenderTextures()
    {
        // get dimensions 
        int width = 0;
        // Both textures share one size so the stroke texture can be composited over the paint
        // texture one to one.
        int height = 0;
        CalculateRenderTextureSize(out width, out height);

        // setup paint texture
        int depth = 24;
        RenderTextureFormat rtFormat = RenderTextureFormat.Default;
        _paintRenderTexture = new RenderTexture(width, height, depth, rtFormat);
        if (ColoringSurfaceImage != null)
        {
            ColoringSurfaceImage.texture = _paintRenderTexture;
            ColoringSurfaceImage.enabled = true;
        }
        // By default dabs render straight into the paint texture; brushes with a stroke material
        // redirect to the stroke texture per stroke.
        BrushCamera.targetTexture = _paintRenderTexture;

        // setup stroke texture
        _strokeRenderTexture = new RenderTexture(width, height, depth, rtFormat);
        StrokeImage.texture = _strokeRenderTexture;
        // Hidden until a stroke-material brush starts a stroke.
        StrokeImage.enabled = false;

        // clear the stroke image
        ClearRenderTexture(_strokeRenderTexture, StrokeClearColor);
    }

    /// <summary>
    /// Render textures are released but not destroyed here.
    /// </summary>
    private void ReleaseRenderTextures()
    {
        if (_paintRenderTexture != null)
        {
            _paintRenderTexture.Release();
        }

        if (_strokeRenderTexture != null)
        {
            _strokeRenderTexture.Release();
        }
    }

    #endregion

    private void SetSurfaceMask(Texture mask)
    {
        Shader.SetGlobalTexture("_SurfaceMask", mask);
    }

    private void AlignBrushCamera()
    {
        _manager.AlignCameraToSurface(BrushCamera);
    }

    #region Brush/Color Settings

    /// <summary>
    ///   Set the brush to the given brush item.
    /// </summary>
    public void HandleBrushChange(string brushId)
    {
        // Some brushes are swapped for a replacement on particular graphics APIs; the original id
        // is then lost for this selection.
        var backupBrushId = FindBackupBrush(brushId);
        if (!string.IsNullOrEmpty(backupBrushId))
        {
            brushId = backupBrushId;
        }

        var brush = Managers.Inventory.GetItem<BrushItem>(InvType.Brush, brushId);
        if (brush == null)
        {
            Debug.LogWarning("The selected brush: " + brushId + " cannot be found.");
            return;
        }

        // The placeholder records the id actually applied, which may be the replacement.
        SetBrush(brush);

        // set the placeholder data so that we can save this stroke
        CurrentBrushContext.PlaceholderStrokeData.SetTool(brushId);
    }

    /// <summary>
    /// Returns null when no replacement matches the current graphics device type and brush id.
    /// </summary>
    private string FindBackupBrush(string brushId)
    {
        var graphicsDeviceType = SystemInfo.graphicsDeviceType;
        var gdtString = graphicsDeviceType.ToString();
        var brushesData = Managers.DataHub.GetData<BrushesData>();

        foreach (var bitem in brushesData.ReplacementBrushes)
        {
            if (bitem.GraphicsDeviceType == gdtString && bitem.BrushId == brushId)
            {
                return bitem.ReplacementBrushId;
            }
        }

        return null;
    }

    /// <summary>
    /// Materials are instantiated per selection so per-brush property changes do not alter the
    /// shared assets.
    /// </summary>
    public void SetBrush(BrushItem brush)
    {
        CurrentBrushContext.Brush.ApplyItem(brush);
        if (CurrentBrushContext.BrushMaterialInstance != null)
        {
            UnityEngine.Object.Destroy(CurrentBrushContext.BrushMaterialInstance);
        }
        CurrentBrushContext.BrushMaterialInstance = UnityEngine.Object.Instantiate(brush.BrushMaterial);

        if (CurrentBrushContext.StrokeMaterialInstance != null)
        {
            UnityEngine.Object.Destroy(CurrentBrushContext.StrokeMaterialInstance);
        }

        if (brush.StrokeMaterial != null)
        {
            CurrentBrushContext.StrokeMaterialInstance = UnityEngine.Object.Instantiate(brush.StrokeMaterial);
            StrokeImage.material = CurrentBrushContext.StrokeMaterialInstance;
        }
        else
        {
            CurrentBrushContext.StrokeMaterialInstance = null;
            // Without a stroke material, dabs must go straight to the paint texture.
            BrushCamera.targetTexture = _paintRenderTexture;
        }

        // Color is reapplied because the new material instance does not yet carry the current
        // colour.
        CurrentBrushContext.ApplyBrush(CurrentBrushContext.Brush);
        CurrentBrushContext.ApplyBrushColor(CurrentBrushContext.Color);
    }

    public void SetBrushSize(float size)
    {
        CurrentBrushContext.Brush.Size = size;
    }

    public void SetBrushSpacing(float spacing)
    {
        CurrentBrushContext.Brush.Spacing = spacing;
    }

    public void SetBrushTip(Texture tip)
    {
        CurrentBrushContext.Brush.Tip = tip;
        CurrentBrushContext.ApplyBrush(CurrentBrushContext.Brush);
    }

    public void SetBrushColor(Color color)
    {
        CurrentBrushContext.ApplyBrushColor(color);

        // set the placeholder data so that we can save this stroke
        CurrentBrushContext.PlaceholderStrokeData.StrokeColor = color;
    }

    /// <summary>
    /// Swatch colours are stored without the leading '#'; if parsing fails the colour stays at its
    /// default value.
    /// </summary>
    public void HandleColorChange(SwatchData swatch)
    {
        Color color;
        ColorUtility.TryParseHtmlString("#" + swatch.Color, out color);
        SetBrushColor(color);
    }

    public void SetBrushTapering(float taperLength, EaseType taperEaseType)
    {
        CurrentBrushContext.Brush.TaperLength = taperLength;
        CurrentBrushContext.Brush.TaperEaseType = taperEaseType;
    }

    /// <summary>
    /// SetBrush runs first because it resets the brush; the pattern fields are set after it so they
    /// are not overwritten.
    /// </summary>
    public void HandleSetPattern(PatternItem pattern)
    {
        Debug.Log("Setting Pattern to: \n" + pattern.ToString());
        BrushItem brush = Managers.Inventory.GetItem<BrushItem>(InvType.Brush, pattern.BrushId);

        if (brush == null)
        {
            Debug.LogWarningFormat("For the selected pattern: {0}, no brush can be found with id: {1}.", pattern.Id, pattern.BrushId);
            return;
        }

        SetBrush(brush);
        CurrentBrushContext.Brush.Pattern = pattern.TemplateImage;
        CurrentBrushContext.Brush.ExtraImage = pattern.GradientImage;
        CurrentBrushContext.Brush.PatternScale = pattern.PatternScale;

        // set the placeholder data so that we can save this stroke
        CurrentBrushContext.PlaceholderStrokeData.PatternId = pattern.Id;
    }

    /// <summary>
    /// Only the tip changes; the brush itself is left as it is.
    /// </summary>
    public void HandleSetStamp(StampItem stamp)
    {
        Debug.Log("Coloring Surface - Setting Stamp to: " + stamp.Name);
        CurrentBrushContext.Brush.Tip = stamp.Stamp.texture;

        // set the placeholder data so that we can save this stroke
        CurrentBrushContext.PlaceholderStrokeData.StampId = stamp.Id;
    }

    #endregion

    #region StrokeBuilder Methods

    public bool StrokeStarted()
    {
        return StrokeBuilder.StrokeActive();
    }

    /// <summary>
    /// Any stroke still active is flushed and, if still active, finalized and saved before a new
    /// one begins.
    /// </summary>
    public void StartStroke(Vector3 surfacePoint)
    {
        // if existing stroke, needs to be finalized
        if (StrokeBuilder.StrokeActive())
        {
            UpdateStroke();
            if (StrokeBuilder.StrokeActive())
            {
                // check again to see if all points were used
                FinalizeStroke();
            }
        }

        // start the real stroke 
        StrokeBuilder.StartStroke(surfacePoint);

        // do special setup if needed
        if (CurrentBrushContext.Brush.StrokeMaterial != null)
        {
            // The stroke texture starts empty each stroke, and the stroke is shown live through
            // StrokeImage until finalized.
            ClearRenderTexture(_strokeRenderTexture, StrokeClearColor);
            BrushCamera.targetTexture = _strokeRenderTexture;
            StrokeImage.enabled = true;
        }

        // Depth is cleared on the camera's current target, which is whichever texture this stroke
        // renders into.
        CurrentBrushContext.StartStroke();

        // clear depth of paint render texture
        ClearRenderTextureDepth(BrushCamera.targetTexture);

        // restart region change
        _manager.Lines.ApplyColoringRegions(surfacePoint);
    }

    public void AddToStroke(Vector3 surfacePoint)
    {
        StrokeBuilder.AddToStroke(surfacePoint);
    }

    public void EndingStroke(Vector3 surfacePoint)
    {
        StrokeBuilder.EndingStroke(surfacePoint);
        CurrentBrushContext.EndStroke(surfacePoint);
    }

    /// <summary>
    /// Renders pending dabs, then discards the stroke without saving it.
    /// </summary>
    public void CancelStroke()
    {
        if (!StrokeBuilder.StrokeActive())
        {
            return;
        }

        // render the stuff we have right now
        BrushCamera.Render();

        // cleanup
        StrokeBuilder.FinalizeStroke();
        CurrentBrushContext.FinalizeStroke();

        // clear the stroke image
        if (CurrentBrushContext.Brush.StrokeMaterial != null)
        {
            StrokeImage.enabled = false;
            BrushCamera.targetTexture = _paintRenderTexture;
        }
        else
        {
            // Direct-to-paint strokes are already baked into the paint texture, so the surface is
            // rebuilt from the current stroke index to remove them.
            var force = true;
            RestoreToStroke(_currStrokeIndex, force);
        }
    }

    public void FinalizeStroke()
    {
        var saveStroke = true;
        FinalizeStrokeInternal(saveStroke);
    }

    /// <summary>
    /// Strokes with a stroke material are composited onto the paint texture in one fullscreen draw
    /// after the target is switched back.
    /// </summary>
    private void FinalizeStrokeInternal(bool saveStroke)
    {
        // cleanup
        StrokeBuilder.FinalizeStroke();
        CurrentBrushContext.FinalizeStroke();

        // apply the stroke to the paint texture if necessary
        if (CurrentBrushContext.Brush.StrokeMaterial != null)
        {
            StrokeImage.enabled = false;
            BrushCamera.targetTexture = _paintRenderTexture;

            DrawFullscreenQuad(_strokeRenderTexture, CurrentBrushContext.StrokeMaterialInstance);
        }

        // Replays pass false so redrawing history does not record the strokes again.
        if (saveStroke)
        {
            SaveStroke();
        }
    }

    /// <summary>
    /// A new stroke after undos drops every later stroke and its snapshots, so redo history is
    /// lost.
    /// </summary>
    private void SaveStroke()
    {
        // Point list comes from the builder's recorded input points, not the dab positions.
        StrokeData sd = new StrokeData(CurrentBrushContext.PlaceholderStrokeData);
        StrokeBuilder.GetStrokeInputPoints(sd.StrokePoints);

        // remove stuff if we need to ( for undo -> new stroke)
        if (_currStrokeIndex < _strokeDataList.Count - 1)
        {
            int iStart = _currStrokeIndex + 1;
            int nRemove = _strokeDataList.Count - iStart;
            _strokeDataList.RemoveRange(iStart, nRemove);

            // remove snapshots
            _snapshots.ClearSnapshotsLaterThan(_currStrokeIndex);
        }

        _strokeDataList.Add(sd);
        _currStrokeIndex = _strokeDataList.Count - 1;

        // add undo
        UndoStroke undo = new UndoStroke(_currStrokeIndex);
        if (_manager.UndoManager != null)
        {
            _manager.UndoManager.AddUndoItem(undo);
        }

        // snapshot?
        if (CurrentBrushContext.DabCount > SnapshotDabThreshold)
        {
            StartCoroutine(SnapshotCoroutine(_paintRenderTexture, _currStrokeIndex));
            CurrentBrushContext.DabCount = 0;
        }
    }

    /// <summary>
    /// Waits for the end of the frame so the queued dab draws are rendered into the texture before
    /// it is copied.
    /// </summary>
    private IEnumerator SnapshotCoroutine(RenderTexture renderTexture, int currStrokeIndex)
    {
        yield return new WaitForEndOfFrame();
        _snapshots.SaveSnapshot(renderTexture, currStrokeIndex);
    }

    public void PaintStrokeSegment(List<Vector2> strokePoints, BrushContext brushContext = null)
    {
        if (brushContext == null)
        {
            brushContext = CurrentBrushContext;
        }

        // calculate dabs positions
        List<DabInfo> dabPoints = new List<DabInfo>();
        ColoringUtils.CalculateDabs(strokePoints, dabPoints, brushContext);

        // add them to the texture
        PaintDabs(dabPoints, brushContext);

        brushContext.DabCount += dabPoints.Count;
    }

    /// <summary>
    /// Dabs are queued for the brush camera on the brush layer and appear only when that camera
    /// renders.
    /// </summary>
    public void PaintDabs(List<DabInfo> dabPoints, BrushContext brushContext)
    {
        // use full brush size
        foreach (var dp in dabPoints)
        {
            var matrix = Matrix4x4.identity;
            // Scale is relative to brush size, so tapered dabs come out smaller.
            var dabSize = brushContext.Brush.Size * dp.Scale;
            matrix.SetTRS(dp.Pos, Quaternion.Euler(0f, 0f, dp.Rot), new Vector3(dabSize, dabSize, dabSize));

            // transform to world space
            matrix = _manager.transform.localToWorldMatrix * matrix;

            Graphics.DrawMesh(brushContext.Brush.BrushMesh, matrix, brushContext.BrushMaterialInstance, _brushMeshLayer, BrushCamera);
        }
    }

    public void DrawFullscreenQuad(Texture texture, Material material)
    {
        Matrix4x4 matrix = Matrix4x4.identity;
        Vector3 surfaceScale = new Vector3(_manager.SurfaceBaseWidth, _manager.SurfaceBaseHeight, 1.0f);
        matrix.SetTRS(Vector3.zero, Quaternion.identity, surfaceScale);

        // transform to world object
        matrix = _manager.transform.localToWorldMatrix * matrix;

        if (texture != null)
        {
            material.SetTexture("_MainTex", texture);
        }

        Graphics.DrawMesh(StrokeMesh, matrix, material, _brushMeshLayer, BrushCamera);
        // Renders immediately so the quad lands in the target before the caller changes it.
        BrushCamera.Render();
    }

    public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material)
    {
        if (mesh == null || material == null)
        {
            return;
        }

        Graphics.DrawMesh(mesh, matrix, material, _brushMeshLayer, BrushCamera);
        BrushCamera.Render();
    }

    public void DrawFullscreenTextureToSurface(Texture texture)
    {
        Graphics.Blit(texture, _paintRenderTexture, DefaultBlitMaterial);
    }

    /// <summary>
    /// Out-of-range start or end does nothing; the clamps after the check never change the values.
    /// </summary>
    private void RedrawStrokes(List<StrokeData> strokes, int start, int end, bool recreateSnapshots)
    {
        if (strokes.Count == 0)
        {
            return;
        }

        if (start < 0 || start >= strokes.Count || end < 0 || end >= strokes.Count)
        {
            return;
        }

        start = Mathf.Clamp(start, 0, strokes.Count - 1);
        end = Mathf.Clamp(end, 0, strokes.Count - 1);

        // swap in an alt context?
        BrushContext tmpContext = CurrentBrushContext;
        // Replay runs in the undo context, so the live brush, colour, pattern and stamp are
        // restored afterwards by ReapplyAll.
        CurrentBrushContext = _undoBrushContext;
        CurrentBrushContext.DabCount = 0;

        // When moving forward the live dab count carries on, so snapshot spacing matches what live
        // drawing would have produced.
        if (end > _currStrokeIndex)
        {
            // if we are restoring something, keep track of all the dabs we have done
            CurrentBrushContext.DabCount = tmpContext.DabCount;
        }

        for (int i = start; i <= end; i++)
        {
            StrokeData sd = strokes[i];
            RedrawStroke(sd);

            // Snapshots here are saved synchronously because each replayed stroke has already been
            // rendered.
            if (recreateSnapshots && CurrentBrushContext.DabCount > SnapshotDabThreshold)
            {
                int strokeIndex = i;
                _snapshots.SaveSnapshot(_paintRenderTexture, strokeIndex);
                CurrentBrushContext.DabCount = 0;
            }
        }

        // apply other stuff now
        CurrentBrushContext = tmpContext;
        CurrentBrushContext.ReapplyAll();
        // The live context takes over the dab count left by the replay.
        CurrentBrushContext.DabCount = _undoBrushContext.DabCount;
    }

    /// <summary>
    /// Replays a saved stroke through the same live path: all but the last point, a paint and
    /// render, then the last point as the ending so the end taper applies.
    /// </summary>
    private void RedrawStroke(StrokeData strokeData)
    {
        if (strokeData.StrokePoints.Count <= 0)
        {
            return;
        }

        // apply the brush 
        HandleBrushChange(strokeData.ToolId);
        SetBrushColor(strokeData.StrokeColor);

        if (!string.IsNullOrEmpty(strokeData.PatternId))
        {
            PatternItem pattern = Managers.Inventory.GetItem<PatternItem>(InvType.Pattern, strokeData.PatternId);
            // Pattern and stamp are applied after the brush and colour because HandleSetPattern
            // calls SetBrush again.
            HandleSetPattern(pattern);
        }

        if (!string.IsNullOrEmpty(strokeData.StampId))
        {
            StampItem stamp = Managers.Inventory.GetItem<StampItem>(InvType.Stamp, strokeData.StampId);
            HandleSetStamp(stamp);
        }

        // start the stroke
        StartStroke(strokeData.StrokePoints[0]);

        int numPoints = strokeData.StrokePoints.Count;
        // add the rest of the points
        for (int i = numPoints - 1, j = 0; j < i; ++j)
        {
            AddToStroke(strokeData.StrokePoints[j]);
        }

        // update it once
        CurrentBrushContext.StrokeSegmentPoints.Clear();
        StrokeBuilder.GetAvailableStrokePoints(CurrentBrushContext.StrokeSegmentPoints);
        if (CurrentBrushContext.StrokeSegmentPoints.Count > 0)
        {
            PaintStrokeSegment(CurrentBrushContext.StrokeSegmentPoints);
        }

        BrushCamera.Render();

        // add the last point
        AddToStroke(strokeData.StrokePoints[numPoints - 1]);
        EndingStroke(strokeData.StrokePoints[numPoints - 1]);

        // update it twice 
        CurrentBrushContext.StrokeSegmentPoints.Clear();
        StrokeBuilder.GetAvailableStrokePoints(CurrentBrushContext.StrokeSegmentPoints);
        if (CurrentBrushContext.StrokeSegmentPoints.Count > 0)
        {
            PaintStrokeSegment(CurrentBrushContext.StrokeSegmentPoints);
        }

        BrushCamera.Render();

        var saveStroke = false;
        FinalizeStrokeInternal(saveStroke);
    }

    #endregion

    #region Render Texture Methods

    /// <summary>
    ///   Clear the given render texture.
    /// </summary>
    private void ClearRenderTexture(RenderTexture texture, Color clearColor)
    {
        Graphics.SetRenderTarget(texture);
        GL.Clear(true, true, clearColor);
        Graphics.SetRenderTarget(null);
    }

    /// <summary>
    ///   Clear only the depth of the given render texture.
    /// </summary>
    private void ClearRenderTextureDepth(RenderTexture texture)
    {
        Graphics.SetRenderTarget(texture);
        GL.Clear(true, false, Color.black, 1.0f);
        Graphics.SetRenderTarget(null);
    }

    #endregion

    /// <summary>
    /// Clears paint and all history, including snapshots; undo items already handed to the undo
    /// manager are not removed here.
    /// </summary>
    public void RefreshColoringPage()
    {
        Debug.Log("Clearing Coloring Canvas.");

        ClearRenderTexture(_paintRenderTexture, ClearColor);

        _strokeDataList.Clear();
        _currStrokeIndex = -1;
        _snapshots.ClearAll();
    }

    /// <summary>
    ///   Set the current stroke index
    /// </summary>
    // try getting a snapshot that is close to the restore location
    // restore that snapshot
    // play back stroke(s) after snapshot
    public void RestoreToStroke(int strokeIndex, bool force = false)
    {
        // Constant true, compared against restore when deciding whether to recreate snapshots.
        const bool _ = true;

        if (!force && strokeIndex == _currStrokeIndex)
        {
            // already there! Do nothing!
            return;
        }

        bool clearPaintTexture = true;
        int iStart = 0; // following stroke to start drawing on
        bool restore = false;

        // are we restoring or moving forwards?
        if (strokeIndex > _currStrokeIndex)
        {
            restore = true;
            iStart = _currStrokeIndex + 1;
            clearPaintTexture = false;
        }

        int iEnd = strokeIndex;


        // snapshot to restore, if found
        bool restoredSnapshot = false;
        Snapshot snapshot = _snapshots.GetNearestSnapshot(strokeIndex);
        // Snapshots are only used when going back; a forward move keeps the current paint.
        if (snapshot != null && snapshot.StrokeIndex >= iStart && !restore)
        {
            // apply
            restoredSnapshot = true;

            // always use the snapshot if it is available
            iStart = snapshot.StrokeIndex + 1;
            clearPaintTexture = true;
        }

        // clear screen if we are doing a full redraw
        if (clearPaintTexture)
        {
            Graphics.SetRenderTarget(_paintRenderTexture);
            GL.Clear(true, true, ClearColor);
            Graphics.SetRenderTarget(null);
        }

        // draw up to snapshot
        if (restoredSnapshot)
        {
            DrawFullscreenTextureToSurface(snapshot.Texture);
        }


        // draw strokes after snapshot to index at full alpha
        bool recreateSnapshots = (snapshot == null || restore == _);
        // Snapshots are rebuilt when none was found or when moving forward.
        RedrawStrokes(_strokeDataList, iStart, iEnd, recreateSnapshots);

        // set the current stroke index
        _currStrokeIndex = strokeIndex;
    }

    #region Persistence Methods

    public IEnumerator Serialize(ColoringSaveData data)
    {
        // only save up to the current index
        data.Strokes = _strokeDataList.GetRange(0, _currStrokeIndex + 1);

        yield return null;
    }

    /// <summary>
    /// Replaces history with the loaded strokes and rebuilds the paint from scratch without
    /// snapshots.
    /// </summary>
    public IEnumerator Deserialize(ColoringSaveData data)
    {
        _strokeDataList = data.Strokes;
        _currStrokeIndex = data.Strokes.Count - 1;

        ClearRenderTexture(_paintRenderTexture, ClearColor);

        bool recreateSnapshots = false;
        RedrawStrokes(_strokeDataList, 0, _currStrokeIndex, recreateSnapshots);

        yield return null;
    }

#endregion
}
