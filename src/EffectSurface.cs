using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages a Surface that is meant to contain and draw registered Effects by themselves
/// </summary>
public class EffectSurface : BaseSurface, IStrokeHandler
{
    /// <summary>
    /// A handle to the input handler. Handles all user interactions on the surface.
    /// </summary>
    public ColoringInputHandler ColoringInputHandler;

    /// <summary>
    /// A container which houses all of the active non-spawning effects
    /// </summary>
    public GameObject FollowEffectContainer;

    /// <summary>
    /// A container which parents all spawned effects
    /// </summary>
    public GameObject SpawnEffectsContainer;

    /// <summary>
    /// The size of the grid cells for finding nearby effects.
    /// Grid size should be a factor of 960, so [2, 4, 5, 8, 10, 12, 15, 20, 24, 30, 32, 40, 48, 60, 75, 80, 96, 120, 160, 192]
    /// </summary>
    public float GridCellSize;

    // Holds the current effect
    private EffectItem _currentEffect;

    // Holds the instantiated follow effect
    private GameObject _followEffectGameObject;

    // Holds the grid size of the effect grid
    private int _gridSizeX;
    /// <summary>
    /// Grid width and height in cells, set once in SurfaceSetup from the surface base size divided
    /// by GridCellSize and floored.
    /// </summary>
    private int _gridSizeY;
    /// <summary>
    /// Half the surface size. Adding it moves a centre-origin surface point into the grid's 0-based
    /// range, so a point at -width/2 falls in column 0.
    /// </summary>
    private Vector3 _gridOffset;

    // Holds the grid of spawned effects
    private SortedDictionary<int, EffectInstance> _spawnEffectGrid;

    // Currently an undo step that this class is generating
    private UndoEffect _undoEffectItem;

    /// <summary>
    /// The conext state of the brush.
    /// </summary>
    public BrushContext CurrentBrushContext = new BrushContext();

    /// <summary>
    /// The input handler for all stroke operations.
    /// </summary>
    public StrokeBuilder StrokeBuilder = new StrokeBuilder();

    // Holds the previously calculated grid index
    // Used to speed up grid calculations
    private int _prevGridDabIndex = -1;

    /// <summary>
    /// The width of the effect grid
    /// </summary>
    public int GridSizeX
    {
        // Read by spawn effects such as ParticleSpawnEffect so they can scale draw order by one
        // grid row.
        get { return _gridSizeX; }
    }

    /// <summary>
    /// The height of the effect grid
    /// </summary>
    public int GridSizeY
    {
        get { return _gridSizeY; }
    }

    /// <summary>
    /// Initializes the effect surface, adding listeners for the select effect event
    /// </summary>
    /// <param name="manager">The handle to the surface manager</param>
    public override void Initialize(SurfaceManager manager)
    {
        base.Initialize(manager);
        // Every SelectEffect signal replaces _currentEffect and the brush. Terminate removes this
        // same handler.
        Signal.AddListener<EffectItem>(SignalType.SelectEffect, HandleEffectChange, true);
    }

    /// <summary>
    /// Terminates the effect surface, removing the select effect listener
    /// </summary>
    public override void Terminate()
    {
        base.Terminate();
        Signal.RemoveListener<EffectItem>(SignalType.SelectEffect, HandleEffectChange);
    }

    /// <summary>
    /// Performs the surface setup, assigning the stroke handler and input handler, as well as initializing the grid
    /// </summary>
    public override void SurfaceSetup()
    {
        base.SurfaceSetup();

        // The input handler sends its stroke callbacks back to this surface. Set it before
        // InitGrid so input arriving after setup has a handler.
        ColoringInputHandler.StrokeHandler = this;
        SurfaceInputHandler = ColoringInputHandler;

        // The grid must exist before any spawn, serialize or refresh, because _spawnEffectGrid
        // stays null until this runs.
        InitGrid(GridCellSize, _manager.SurfaceBaseWidth, _manager.SurfaceBaseHeight);
    }

    /// <summary>
    /// Enables coloring input and activates the surface
    /// </summary>
    public override void Activate()
    {
        ColoringInputHandler.EnableColoringInput(true);
        base.Activate();
    }

    /// <summary>
    /// Disables coloring input and deactivates the surface
    /// </summary>
    public override void Deactivate()
    {
        ColoringInputHandler.EnableColoringInput(false);
        base.Deactivate();
    }

    /// <summary>
    /// Dabs are produced once per frame from whatever stroke points have built up since the last
    /// frame.
    /// </summary>
    private void Update()
    {
        UpdateStroke();
    }

    private void UpdateStroke()
    {
        // Bail-out
        if (!StrokeBuilder.StrokeActive())
        {
            // Finalizing takes priority, so a finished stroke makes its undo step instead of
            // drawing more points.
            return;
        }

        // Finalize Stroke
        if (StrokeBuilder.StrokeNeedsFinalizing())
        {
            FinalizeStroke();
            return;
        }

        // Update Last Stroke
        CurrentBrushContext.StrokeSegmentPoints.Clear();
        // The segment list is shared and cleared first, so each frame holds only the points that
        // are new this frame.
        StrokeBuilder.GetAvailableStrokePoints(CurrentBrushContext.StrokeSegmentPoints);

        if (CurrentBrushContext.StrokeSegmentPoints.Count > 0)
        {
            DoStrokeSegment(CurrentBrushContext.StrokeSegmentPoints);
        }
    }

    /// <summary>
    /// Spawns the followEffect of the input effect at the input point
    /// </summary>
    /// <param name="effect"></param>
    /// <param name="surfacePoint"></param>
    public void StartFollowEffect(EffectItem effect, Vector3 surfacePoint)
    {
        if (effect == null || effect.FollowEffect == null)
        {
            return;
        }

        FollowEffectContainer.SetActive(true);
        FollowEffectContainer.transform.position = surfacePoint;
        // Only one follow effect is tracked. A second start without an end leaves the earlier
        // instance orphaned in the container.
        _followEffectGameObject = Instantiate(effect.FollowEffect, FollowEffectContainer.transform);
    }

    /// <summary>
    /// Update the position of the current followEffect.
    /// Only one applicable for now.
    /// </summary>
    /// <param name="surfacePoint"></param>
    public void UpdateFollowEffect(Vector3 surfacePoint)
    {
        FollowEffectContainer.transform.position = surfacePoint;
    }

    /// <summary>
    /// When done, kill the current followEffect
    /// </summary>
    /// <param name="effect"></param>
    /// <param name="surfacePoint"></param>
    public void EndFollowEffect(EffectItem effect, Vector3 surfacePoint)
    {
        if (_followEffectGameObject != null && _currentEffect != null)
        {
            // Moving it under the spawn container detaches it from the moving follow container, so
            // it stays in place while the kill delay runs. The world position is kept.
            _followEffectGameObject.transform.SetParent(SpawnEffectsContainer.transform, true);
            // Uses _currentEffect's delay, not the effect parameter, so the delay belongs to
            // whichever effect is selected when the stroke ends.
            StartCoroutine(KillFollowEffect(_currentEffect, _followEffectGameObject));
            _followEffectGameObject = null;
        }
    }

    /// <summary>
    /// A co-routine for removing the followEffect after "KillDelay" time
    /// </summary>
    /// <param name="effect"></param>
    /// <param name="effectGameObject"></param>
    /// <returns></returns>
    private IEnumerator KillFollowEffect(EffectItem effect, GameObject effectGameObject)
    {
        yield return new WaitForSeconds(effect.FollowEffectKillDelay);
        Destroy(effectGameObject);
    }

    /// <summary>
    /// Spawns an effect at the input position, and adds it to the tracking grid
    /// </summary>
    /// <param name="effect">The sdpawn effect to display</param>
    /// <param name="surfacePoint">The positional point the effect will be displayed at</param>
    public void AddSpawnEffect(EffectItem effect, Vector3 surfacePoint)
    {
        // Points off the grid are dropped with no undo entry. This also applies to loaded save
        // data that falls outside the grid.
        if (!InsideGrid(surfacePoint))
        {
            return;
        }

        // Remove pre-existing spawn effect (if exists)
        EffectInstance existingEffect = FindEffectInstanceOnGrid(surfacePoint);

        // Create effect instance
        EffectInstance instance = null;

        // A null effect or an effect with no SpawnEffect still removes the existing instance
        // below, so it works as an erase for that cell.
        if (effect != null && effect.SpawnEffect != null)
        {
            GameObject spawnEffect = Instantiate(effect.SpawnEffect, SpawnEffectsContainer.transform);
            // Local position is used because GetPos reads localPosition back to find the grid cell
            // for removal and saving.
            spawnEffect.transform.localPosition = surfacePoint;

            // Calculate Sort Order
            BaseSpawnEffect baseSpawnEffect = spawnEffect.GetComponent<BaseSpawnEffect>();
            if (baseSpawnEffect != null)
            {
                int drawOrder = CalcDrawOrder(surfacePoint);
                baseSpawnEffect.Init(surfacePoint, drawOrder);
            }

            instance = new EffectInstance(effect, spawnEffect);
        }

        // Add Create Undo Step
        if (_undoEffectItem != null)
        {
            // The undo step records both the new instance and the one it replaces, before the old
            // one is destroyed below.
            _undoEffectItem.AddEffectSpawn(instance, existingEffect, surfacePoint);
        }

        // Remove Old Instance
        if (existingEffect != null)
        {
            // Removal goes through the old instance's own position. That position is in the same
            // cell, so the new instance added next is not affected.
            RemoveSpawnEffect(existingEffect);
        }

        // Add New Instance
        if (instance != null)
        {
            AddEffectInstaceToGrid(instance);
        }
    }

    /// <summary>
    /// Removes the input effect instance from the surface
    /// </summary>
    /// <param name="effectInstance">The effect instance to remove</param>
    public void RemoveSpawnEffect(EffectInstance effectInstance)
    {
        // Destroy is deferred to the end of the frame, but GetPos still reads the transform at
        // this point in the frame.
        Destroy(effectInstance.EffectGameObject);
        RemoveEffectInstanceFromGrid(effectInstance.GetPos());
    }

    /// <summary>
    /// A caller may pass its own context. Otherwise the live stroke context is used, and its
    /// DabCount is advanced.
    /// </summary>
    public void DoStrokeSegment(List<Vector2> strokePoints, BrushContext brushContext = null)
    {
        if (brushContext == null)
        {
            brushContext = CurrentBrushContext;
        }

        // Calc stroke/at dabinfo level
        List<DabInfo> dabPoints = new List<DabInfo>();
        ColoringUtils.CalculateDabs(strokePoints, dabPoints, brushContext);

        // Process dabinfos
        DoDabs(dabPoints, brushContext);

        brushContext.DabCount += dabPoints.Count;
    }

    /// <summary>
    /// Consecutive dabs in the same cell are skipped so one drag doesn't respawn the same cell
    /// every dab. A cell revisited after leaving it is replaced again.
    /// </summary>
    public void DoDabs(List<DabInfo> dabPoints, BrushContext brushContext)
    {
        // Bail-out
        if (_currentEffect == null)
        {
            return;
        }

        // Lets get this show started...
        foreach (DabInfo dabInfo in dabPoints)
        {
            int gridIndex = GetGridIndex(dabInfo.Pos);
            // -1 means off-grid. It is never skipped, and AddSpawnEffect rejects it instead.
            if (gridIndex == _prevGridDabIndex && gridIndex != -1)
            {
                continue;
            }

            AddSpawnEffect(_currentEffect, dabInfo.Pos);

            // Set even for -1, so leaving and coming back into a cell always counts as a new cell.
            _prevGridDabIndex = gridIndex;
        }
    }

    /// <summary>
    /// Removes all spawned effects from the surface, completing the refresh
    /// </summary>
    public void RefreshColoringPage()
    {
        // Only the grid is cleared. Undo steps that already recorded these instances are left as
        // they are.
        foreach (EffectInstance item in _spawnEffectGrid.Values)
        {
            Destroy(item.EffectGameObject);
        }

        _spawnEffectGrid.Clear();
    }

    /// <summary>
    /// Initializes the effects grid
    /// </summary>
    /// <param name="cellSize">The width/height of the effect grid</param>
    /// <param name="surfaceWidth">The width of the surface</param>
    /// <param name="surfaceHeight">The height of the surface</param>
    private void InitGrid(float cellSize, float surfaceWidth, float surfaceHeight)
    {
        // Uses the GridCellSize field, not cellSize. Floor drops any partial cell, for example
        // 970/20 = 48 cells that cover 960 units.
        GetGridCoords(surfaceWidth, surfaceHeight, out _gridSizeX, out _gridSizeY, GridCellSize);

        _gridOffset.x = surfaceWidth * 0.5f;
        _gridOffset.y = surfaceHeight * 0.5f;

        _spawnEffectGrid = new SortedDictionary<int, EffectInstance>();
    }

    /// <summary>
    /// Finds the grid coordinates of the input surface positions
    /// </summary>
    /// <param name="x">The X position on the surface</param>
    /// <param name="y">The Y position on the surface</param>
    /// <param name="gridX">OUT the X position on the effect grid</param>
    /// <param name="gridY">OUT the Y position on the effect grid</param>
    /// <param name="cellSize">The width/height of the effect cell</param>
    private void GetGridCoords(float x, float y, out int gridX, out int gridY, float cellSize)
    {
        gridX = Mathf.FloorToInt(x / cellSize);
        gridY = Mathf.FloorToInt(y / cellSize);
    }

    /// <summary>
    /// Determines if the input surface position is contained in the active grid
    /// </summary>
    /// <param name="surfacePoint">The point to query against the grid</param>
    /// <returns>TRUE if the point is within the grid</returns>
    private bool InsideGrid(Vector3 surfacePoint)
    {
        // Vector3 is a value type, so shifting the parameter does not change the caller's point.
        surfacePoint += _gridOffset;
        int gridX = -1;
        int gridY = -1;

        GetGridCoords(surfacePoint.x, surfacePoint.y, out gridX, out gridY, GridCellSize);

        if (gridX < 0 || gridX >= _gridSizeX || gridY < 0 || gridY >= _gridSizeY)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the grid index of the input surface point
    /// </summary>
    /// <param name="surfacePoint">The point to find the grid index of</param>
    /// <returns>The index of the input point</returns>
    public int GetGridIndex(Vector3 surfacePoint)
    {
        surfacePoint += _gridOffset;
        int gridX = -1;
        int gridY = -1;

        GetGridCoords(surfacePoint.x, surfacePoint.y, out gridX, out gridY, GridCellSize);

        if (gridX < 0 || gridX >= _gridSizeX || gridY < 0 || gridY >= _gridSizeY)
        {
            return -1;
        }

        // Row-major index. With _gridSizeX = 48, cell (3,2) → 3 + 2*48 = 99.
        int index = gridX + gridY * _gridSizeX;
        return index;
    }

    /// <summary>
    /// Finds the effect instance at the input surface point
    /// </summary>
    /// <param name="surfacePoint">The point to query the effect with</param>
    /// <returns>The effect instance at the input point, NULL if not found</returns>
    private EffectInstance FindEffectInstanceOnGrid(Vector3 surfacePoint)
    {
        int index = GetGridIndex(surfacePoint);
        EffectInstance instance = null;
        // An off-grid point looks up key -1. AddSpawnEffect checks InsideGrid first, so -1 is
        // never stored from there.
        bool success = _spawnEffectGrid.TryGetValue(index, out instance);
        return success ? instance : null;
    }

    /// <summary>
    /// Adds the input effect instance to the effect grid
    /// </summary>
    /// <param name="effectInstance">The effect instance to add</param>
    private void AddEffectInstaceToGrid(EffectInstance effectInstance)
    {
        int index = GetGridIndex(effectInstance.GetPos());
        // The indexer overwrites, so each cell holds at most one instance.
        _spawnEffectGrid[index] = effectInstance;
    }

    /// <summary>
    /// Removes the effect instance at the found grid index of the input point from the effect grid
    /// </summary>
    /// <param name="surfacePoint">The surface position of the effect to positionally remove from the grid</param>
    private void RemoveEffectInstanceFromGrid(Vector2 surfacePoint)
    {
        int index = GetGridIndex(surfacePoint);
        _spawnEffectGrid.Remove(index);
    }

    /// <summary>
    /// Finds the draw order of the effect instance at the input point
    /// </summary>
    /// <param name="surfacePoint">The position to get the draw order</param>
    /// <returns>The draw order of the effect, the grid cell count minus the grid index of the point</returns>
    public int CalcDrawOrder(Vector3 surfacePoint)
    {
        int drawOrder = 0;

        int gridIndex = GetGridIndex(surfacePoint);
        // Lower rows and columns get a higher order. With a 48x32 grid, index 0 → 1536 and index
        // 99 → 1437, so effects placed lower draw in front. An off-grid point would give cells +
        // 1.
        drawOrder = _gridSizeX * _gridSizeY - gridIndex;

        return drawOrder;
    }

    /// <summary>
    /// Handles the changing of the effect item.  Sets up the brush based on the "BrushID" pointer in the new effect.
    /// </summary>
    /// <param name="effect">The new effect to set</param>
    public void HandleEffectChange(EffectItem effect)
    {
        _currentEffect = effect;

        // The effect is applied even when the brush lookup fails. Only the brush settings keep
        // their previous values.
        BrushItem eBrush = Managers.Inventory.GetItem<BrushItem>(InvType.Brush, effect.BrushId, false);
        if (eBrush == null)
        {
            Debug.LogWarningFormat("For the selected effect: {0}, no brush can be found with id: {1}.", effect.Id, effect.BrushId);
            return;
        }

        CurrentBrushContext.Brush.ApplyItem(eBrush);

        if (CurrentBrushContext.BrushMaterialInstance != null)
        {
            Destroy(CurrentBrushContext.BrushMaterialInstance);
        }

        // Instantiate New Material Instance.  Needed for proper blending of "Scale" brushes
        CurrentBrushContext.BrushMaterialInstance = eBrush.BrushMaterial != null ? Instantiate(eBrush.BrushMaterial) : null;

        CurrentBrushContext.ApplyBrush(CurrentBrushContext.Brush);
        CurrentBrushContext.ApplyBrushColor(CurrentBrushContext.Color);
    }

    /// <summary>
    /// Determines if a stroke has been started
    /// </summary>
    /// <returns>TRUE if a stroke has begun</returns>
    public bool StrokeStarted()
    {
        return StrokeBuilder.StrokeActive();
    }

    /// <summary>
    /// Starts a stroke at the input location
    /// Overrides the current stroke if one already exists
    /// </summary>
    /// <param name="surfacePoint">The point to begin the stroke at</param>
    public void StartStroke(Vector3 surfacePoint)
    {
        // Override if already stroking
        if (StrokeBuilder.StrokeActive())
        {
            // Before the old stroke is overridden, points still pending are drawn and it is
            // finalized, so its spawns get an undo step.
            UpdateStroke();

            if (StrokeBuilder.StrokeActive())
            {
                FinalizeStroke();
            }
        }

        StrokeBuilder.StartStroke(surfacePoint);
        CurrentBrushContext.StartStroke();
        // Reset so the first dab of the new stroke is never skipped as a repeat of the previous
        // stroke's last cell.
        _prevGridDabIndex = -1;

        StartFollowEffect(_currentEffect, surfacePoint);
        // Made after FinalizeStroke above, so the earlier stroke's undo step is not replaced
        // before it is stored.
        _undoEffectItem = new UndoEffect();
    }

    /// <summary>
    /// Continues a stroke that is in-progress, at the input position
    /// </summary>
    /// <param name="surfacePoint">The point to continue... stroking</param>
    public void AddToStroke(Vector3 surfacePoint)
    {
        StrokeBuilder.AddToStroke(surfacePoint);
        UpdateFollowEffect(surfacePoint);
    }

    /// <summary>
    /// Signals that the stroke is ending at the input position
    /// </summary>
    /// <param name="surfacePoint">The point the stroke is ending at</param>
    public void EndingStroke(Vector3 surfacePoint)
    {
        StrokeBuilder.EndingStroke(surfacePoint);
        CurrentBrushContext.EndStroke(surfacePoint);
        // Does not finalize. UpdateStroke finalizes on a later frame once the builder reports it
        // needs finalizing.
        _prevGridDabIndex = -1;

        EndFollowEffect(_currentEffect, surfacePoint);
    }

    /// <summary>
    /// Cancels the current stroke operation
    /// </summary>
    public void CancelStroke()
    {
        // Bail-out
        if (!StrokeBuilder.StrokeActive())
        {
            return;
        }

        // Cancel
        StrokeBuilder.FinalizeStroke();
        // Cancelling does not store the undo step or undo spawns already made. The undo item stays
        // set until the next StartStroke.
        CurrentBrushContext.FinalizeStroke();
    }

    /// <summary>
    /// Generates an undo step and finalizes the stroke process
    /// </summary>
    public void FinalizeStroke()
    {
        StrokeBuilder.FinalizeStroke();
        CurrentBrushContext.FinalizeStroke();

        // Empty strokes, where no cell changed, add no undo entry.
        if (_undoEffectItem != null && _undoEffectItem.HasEffectSpawns())
        {
            _manager.UndoManager.AddUndoItem(_undoEffectItem);
        }
        _undoEffectItem = null;
    }

    /// <summary>
    /// Serializes the surface, storing the currently spawned effects in an Effects List
    /// </summary>
    /// <param name="data">The object to store data in</param>
    /// <returns>Coroutine object for async operations</returns>
    public IEnumerator Serialize(ColoringSaveData data)
    {
        // SortedDictionary enumerates in ascending cell index, so the saved order is row by row
        // from the grid origin.
        data.Effects = new List<EffectSaveData>(_spawnEffectGrid.Count);

        foreach (KeyValuePair<int, EffectInstance> item in _spawnEffectGrid)
        {
            EffectSaveData saveData = new EffectSaveData(item.Value);
            data.Effects.Add(saveData);
        }

        yield return null;
    }

    /// <summary>
    /// De-serializes the surface, loading saved spawned effects contained in an Effects List
    /// </summary>
    /// <param name="data">The object to load data from</param>
    /// <returns>Coroutine object for async operations</returns>
    public IEnumerator Deserialize(ColoringSaveData data)
    {
        foreach (EffectSaveData loadData in data.Effects)
        {
            // An unknown id gives a null effect. AddSpawnEffect then only clears that cell and
            // spawns nothing.
            EffectItem effect = Managers.Inventory.GetItem<EffectItem>(InvType.Effect, loadData.EffectId, false);
            // The undo item is null outside a stroke, so loaded effects are not recorded as undo
            // steps.
            AddSpawnEffect(effect, loadData.Pos);
        }

        yield return null;
    }
}

public abstract class BaseSpawnEffect : MonoBehaviour
{
    public abstract void Init(Vector3 screenPos, int drawOrder);
}
