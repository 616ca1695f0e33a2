/*
 * Builds a scrollable gallery of saved mold casts. Initialization registers for drag input, reads
 * the saved cast records, loads the mold and modifier items they reference, and lays one cast per
 * record onto stacked shelves, MoldsPerShelf to a shelf. Dragging the shelf collider scrolls the
 * stack vertically with an elastic overshoot past the computed edges, and releasing eases it back
 * inside them. On entering, a newly created cast index read from destination data moves the view
 * to that shelf and drops the last cast in from above with an effect and a sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameTools;

using Red;

public class MoldGalleryLocation : LocationController, InputInterfaces.IDragListener
{
    [Header("Editor")]
    public bool EditorWipeAllSavedMolds;
    public int EditorFillAmount = 20;
    public bool EditorFillShelf;
    public bool EditorTestNewMold;

    [Header("References:")]
    public Camera EnvCamera;
    public MoldGalleryShelf MoldShelfPrefab;
    public MoldMakerMoldCast MoldCastPrefab;
    public Transform Shelves;
    public SpriteRenderer ShelfFront;
    public SpriteRenderer ShelfBack;
    public BoxCollider ShelfCollider;
    public SimpleEffect NewMoldFXPrefab;
    public Canvas BGCanvas;

    [Header("Settings:")]
    public int MoldsPerShelf = 3;
    public float MoldsXSpacing = 3f;
    public float MoldsScale = 0.5f;
    public float ShelfYSpacing = 3.7f;
    public int MinShelves = 3;
    public float SidesSizePerShelf = 5f;
    public float DragShelfEdgeElastic = 6f;
    public float ShelfAnimateTime = 1f;
    public int LayersPerShelf = 10;
    public EaseType ShelfAnimateEase = EaseType.EaseInOutQuad;
    public float ShelfStopDragEase = 0.35f;
    public float NewMoldAnimateDistance = 5f;
    public float NewMoldAnimateTime = 0.5f;
    public float NewMoldAnimateDelayTime = 1f;
    public EaseType NewMoldAnimateEase = EaseType.EaseOutBack;

    /// <summary>
    /// Filled by LoadMolds and searched by the id lookups below, so those lookups must not run
    /// before the lists are loaded.
    /// </summary>
    private MoldItem[] _moldItems;
    private MoldModifierItem[] _modiferItems;
    private List<MoldMakerCastData> _moldCastsData = new List<MoldMakerCastData>();
    private List<MoldMakerMoldCast> _molds = new List<MoldMakerMoldCast>();
    private List<MoldGalleryShelf> _shelves = new List<MoldGalleryShelf>();
    private bool _draggingShelf;
    /// <summary>
    /// Holds the world point at drag start minus the collider's world y. Each update then places
    /// the collider at pointer y minus this offset, which keeps the grabbed spot under the pointer.
    /// </summary>
    private Vector3 _dragShelfStartPos = Vector3.zero;
    /// <summary>
    /// x is the upper y limit, the collider's rest world y, and y is the lower limit. Both are set
    /// at the end of LoadMolds.
    /// </summary>
    private Vector2 _dragShelfEdges = Vector2.zero;
    /// <summary>
    /// Local rest position of the shelf collider, captured before LoadMolds moves it offscreen and
    /// used as the base for AnimateToShelf.
    /// </summary>
    private Vector3 _shelfStartPos = Vector3.zero;
    /// <summary>
    /// World-space movement applied by the most recent drag update; OnDragEnd adds a scaled part of
    /// it as a fling.
    /// </summary>
    private Vector3 _lastDragShelfDelta = Vector3.zero;
    private RedTween.Set _animateShelf;
    /// <summary>
    /// Counts only shelves added with hasMolds true; filler shelves are excluded, and the count
    /// sets how far down dragging can scroll.
    /// </summary>
    private int _shelfCount;
    private RedTween.Set _animateNewMold;

    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    public override void Terminate()
    {
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);
        Unload();
        base.Terminate();
    }

    protected override IEnumerator InitializeAsync()
    {
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);

        //Debug
        if (Application.isEditor && EditorWipeAllSavedMolds)
        {
            // Editor-only: removes the saved cast record and saves the trophies record before
            // loading, so the gallery builds from an empty save.
            Managers.SaveManager.SaveFile.RemoveRecord(MoldMakerCastData.MOLD_CASTS_SAVE_ID);

            yield return Managers.SaveManager.SavePlayerRecord(SaveRecordType.Trophies, false);
        }

        // InitComplete is reported only after LoadMolds has finished, since it yields across
        // inventory loads and a frame end.
        yield return StartCoroutine(LoadMolds());
        if(Application.isEditor)
        {
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));
        }

        InitComplete(true);
    }

    protected override void Enter()
    {
        // When a new cast index is present, CheckForNewMold reads the last entry of _molds, so it
        // expects at least one cast loaded by InitializeAsync.
        CheckForNewMold();
        Entered(true);
    }

    protected override void Exit(bool back)
    {
        Exited(true);
    }

    public override string Parent
    {
        get
        {
            return "LabMap";
        }
    }

    public void OnDragStart(Vector3 position)
    {
        // Only a hit on the shelf collider itself starts a drag; hits on any other collider are
        // ignored.
        Collider col = CheckRay<Collider>(position);
        if (col != null && col == ShelfCollider)
        {
            _draggingShelf = true;

            // The collider's world z is used as the depth for the screen-to-world conversion, so
            // the drag is measured in the shelf's plane.
            position.z = ShelfCollider.transform.position.z;
            _dragShelfStartPos = EnvCamera.ScreenToWorldPoint(position);
            _dragShelfStartPos.y -= ShelfCollider.transform.position.y;

            // Stopping a running ease tween keeps it from fighting the drag over the collider
            // position.
            StopAnimatingShelf();
        }
    }
    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if (_draggingShelf)
        {
            Vector3 newPos = ShelfCollider.transform.position;

            position.z = newPos.z;
            newPos.y = EnvCamera.ScreenToWorldPoint(position).y - _dragShelfStartPos.y;

            // Past an edge, the overshoot d becomes d*(1-d/E), with E = DragShelfEdgeElastic,
            // capped at d = E. With E 6, a raw overshoot of 1.5 gives 1.125 and 3 gives the peak
            // of 1.5, while 6 or more falls back to the edge itself.
            if (newPos.y >= _dragShelfEdges.x)
            {
                float delta2 = Mathf.Abs(newPos.y - _dragShelfEdges.x);
                float threshold2 = 1f - Mathf.Clamp(delta2 / DragShelfEdgeElastic, 0f, 1f);
                float clampDelta2 = Mathf.Clamp(delta2, 0, DragShelfEdgeElastic);

                newPos.y = _dragShelfEdges.x + (clampDelta2 * threshold2);
            }
            else if (newPos.y <= _dragShelfEdges.y)
            {
                // Mirror of the upper case for overshoot below the lower limit, subtracting the
                // eased overshoot instead.
                float delta2 = Mathf.Abs(_dragShelfEdges.y - newPos.y);
                float threshold2 = 1f - Mathf.Clamp(delta2 / DragShelfEdgeElastic, 0f, 1f);
                float clampDelta2 = Mathf.Clamp(delta2, 0, DragShelfEdgeElastic);

                newPos.y = _dragShelfEdges.y - (clampDelta2 * threshold2);
            }

            // Taken before assigning, so it holds only this frame's move, including the elastic
            // adjustment.
            _lastDragShelfDelta = newPos - ShelfCollider.transform.position;
            ShelfCollider.transform.position = newPos;
        }
    }
    public void OnDragEnd(Vector3 position)
    {
        if (!_draggingShelf)
        {
            return;
        }
        _draggingShelf = false;
        Vector3 newPos = ShelfCollider.transform.position;
        // Adds a fling from the last frame's world-space movement, scaled down.
        newPos.y += _lastDragShelfDelta.y * ShelfStopDragEase;

        // Clamping here means any overshoot, including one added by the fling, eases back to the
        // nearest limit.
        if (newPos.y >= _dragShelfEdges.x)
        {
            newPos.y = _dragShelfEdges.x;
        }
        else if (newPos.y <= _dragShelfEdges.y)
        {
            newPos.y = _dragShelfEdges.y;
        }

        // The edges are world values but the tween moves in local space, so the clamped world
        // point is converted into the parent's space first.
        if (ShelfCollider.transform.parent != null)
        {
            newPos = ShelfCollider.transform.parent.InverseTransformPoint(newPos);
        }
        AnimateEaseShelf(newPos);
    }

    /// <summary>
    /// Returns T from the first object hit within 150 units along the camera ray. A miss or an
    /// object without T gives default(T), and debug rays linger for one second.
    /// </summary>
    private T CheckRay<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 150))
        {
            T col = hit.transform.gameObject.GetComponent<T>();
            Debug.DrawRay(ray.origin, hit.point, Color.green, 1f);
            return col;
        }
        else
        {
            Debug.DrawLine(ray.origin, ray.direction * 150f, Color.red, 1f);
        }
        return default(T);
    }

    private void Unload()
    {
        UnloadMolds();
        StopAnimatingShelf();
        StopAnimatingNewMold();
    }
    private IEnumerator LoadMolds()
    {
        // Rebuilding runs only when no casts are held, so calling this with casts already loaded
        // does nothing.
        if (_molds == null || _molds.Count == 0)
        {
            // Clean up
            UnloadMolds();

            // To avoid the sorting space showing the collider, move it offscreen
            _shelfStartPos = ShelfCollider.transform.localPosition;
            Vector3 offScreenPos = _shelfStartPos;
            offScreenPos.x = 100;
            ShelfCollider.transform.localPosition = offScreenPos;



            // Re-load
            _moldCastsData = SaveUtil.Trophies.GetTrophies();
            if (_moldCastsData.Count > 0)
            {
                Debug.LogFormat("Found {0} user saved mold(s)!", _moldCastsData.Count);

                //Setup inventory molds
                HashSet<string> moldsToLoad = new HashSet<string>();
                HashSet<string> modifersToLoad = new HashSet<string>();

                // HashSets drop repeated ids, so casts that share a mold or modifier request each
                // item once.
                for (int i = 0; i < _moldCastsData.Count; i++)
                {
                    moldsToLoad.Add(_moldCastsData[i].MoldId);
                    modifersToLoad.Add(_moldCastsData[i].ModifierId);
                }

                // Each inventory load is awaited before its item list is read back.
                yield return StartCoroutine(Managers.Inventory.LoadType(InvType.Mold, moldsToLoad));
                _moldItems = Managers.Inventory.GetItemList<MoldItem>(InvType.Mold);

                yield return StartCoroutine(Managers.Inventory.LoadType(InvType.MoldModifier, modifersToLoad));
                _modiferItems = Managers.Inventory.GetItemList<MoldModifierItem>(InvType.MoldModifier);

                //Spawn molds
                _molds = new List<MoldMakerMoldCast>();
                MoldMakerMoldCast mold;
                for (int i = 0; i < _moldCastsData.Count; i++)
                {
                    mold = Instantiate(MoldCastPrefab);
                    if (mold)
                    {
                        MoldItem moldData = GetMoldBasedOnId(_moldCastsData[i].MoldId);
                        if (moldData != null)
                        {
                            MoldModifierItem modiferData = GetModifierBasedOnId(_moldCastsData[i].ModifierId);
                            if (modiferData != null)
                            {
                                //Spawn the modifier FX to blur
                                GameObject go = Instantiate(modiferData.FXPrefab);
                                if (go)
                                {
                                    MoldMakerModifierFX modiferFX = go.GetComponent<MoldMakerModifierFX>();
                                    if (modiferFX)
                                    {
                                        modiferFX.transform.SetParent(mold.FXPos, false);
                                        modiferFX.SetShape(moldData.ShapeBlur);
                                        modiferFX.Setup();
                                        mold.FX = modiferFX;
                                    }
                                }
                            }

                            //Set the shape of the mold
                            mold.Shape.sprite = moldData.Shape;
                            mold.Mask.sprite = moldData.Shape;
                            mold.Shading.sprite = moldData.Shading;
                            // With the cast's collider disabled, the drag raycast in OnDragStart
                            // cannot stop on a cast.
                            mold.ColliderRef.enabled = false;
                            mold.SetColor(_moldCastsData[i].CastColor);
                            mold.Align(MoldMakerMoldCastAlign.Bottom);
                            mold.MoldData = _moldCastsData[i];
                        }

                        // Added even when its mold item was not found, keeping one slot per saved
                        // record; such a cast keeps the prefab's look and has no MoldData.
                        _molds.Add(mold);
                    }
                }
                
                // Generate shelves
                UnloadShelves();
                _shelves = new List<MoldGalleryShelf>();
                _shelfCount = 0;

                MoldGalleryShelf shelf = null;
                int count = 0;
                int sortOrder = 0;
                // count runs from 0 to MoldsPerShelf-1 and starts a new shelf each time it returns
                // to 0. For example, MoldsPerShelf 3 and 7 casts give shelves holding 3, 3 and 1,
                // at x offsets 0, MoldsXSpacing and twice that. A null cast still uses up a slot.
                for (int i = 0; i < _molds.Count; i++)
                {
                    if (count == 0)
                    {
                        shelf = AddShelf();
                        // The first cast gets the shelf order plus 8, then plus 13 and plus 18, so
                        // later casts on a shelf draw over earlier ones.
                        sortOrder = shelf.CurrentSpriteOrder + 3;
                    }

                    mold = _molds[i];
                    if (shelf != null && mold != null)
                    {
                        sortOrder += 5;
                        mold.transform.SetParent(shelf.Molds, false);
                        mold.transform.localPosition = new Vector3(count * MoldsXSpacing, 0f, 0f);
                        mold.transform.localScale = Vector3.one * MoldsScale;
                        mold.SetSpriteOrder(sortOrder);
                        mold.ToggleShadow(true);

                        shelf.OnMoldAdded(mold);
                    }
                    count++;

                    if (count >= MoldsPerShelf)
                    {
                        count = 0;
                        shelf = null;
                    }
                }


                //Have at least X for dragging
                if (_shelves.Count < MinShelves)
                {
                    int diff = MinShelves - _shelves.Count;
                    for(int i = 0; i < diff; i++)
                    {
                        AddShelf(false);
                    }
                }
                else
                {
                    AddShelf(false);
                    AddShelf(false);
                }
            }
            else
            {
                // With no saved casts only empty shelves are added, so none of them raise
                // _shelfCount.
                Debug.Log("No user saved molds found!");
                for (int i = 0; i < MinShelves; i++)
                {
                    AddShelf(false);
                }
            }

            // Reset the last shelf to be behind
            int lastLayer = -Mathf.RoundToInt(_shelves.Count * LayersPerShelf);
            ShelfBack.sortingOrder = lastLayer - 50;
            BGCanvas.sortingOrder = lastLayer - 51;

            // And then let the port position get pushed down the list
            yield return new WaitForEndOfFrame();
            // The collider returns to its rest position one frame later, and only then are the
            // drag edges read from its world y.
            ShelfCollider.transform.localPosition = _shelfStartPos;

            // The lower edge is rest y minus ShelfYSpacing times clamp(_shelfCount - (MinShelves -
            // 1), 0, _shelfCount). With MinShelves 3 and four filled shelves that is two spacings
            // down, while two or fewer filled shelves make both edges equal and leave only the
            // elastic play.
            _dragShelfEdges = new Vector2(ShelfCollider.transform.position.y, ShelfCollider.transform.position.y - (Mathf.Clamp(_shelfCount - (MinShelves - 1), 0, _shelfCount) * ShelfYSpacing));
        }
    }

    private void CheckForNewMold()
    {
        //The index of the newly cast mold
        SaveField newInt = GetDestinationDataField("CreatedCastIndex");
        // Zero or below means no newly created cast.
        int index = newInt.Integer;

        if(Application.isEditor && EditorTestNewMold && index <= 0)
        {
            index = _molds[_molds.Count - 1].MoldData.Index;
        }

        //Did we just cast a mold?
        if(index > 0)
        {
            Debug.LogFormat("Created cast Index: {0}", index);

            //Animate to show the shelf that the mold was surfaced on
            int shelfIndex = GetMoldShelfIndex(index);
            int previousShelf = shelfIndex - 1;
            previousShelf = previousShelf < 0 ? 0 : previousShelf;

            //Show the last shelf then what the new mold shelf
            AnimateToShelf(previousShelf, false);
            AnimateToShelf(shelfIndex, true);

            //This should be the last mold in the scene.
            MoldMakerMoldCast mold = _molds[_molds.Count - 1];
            if (mold)
            {
                // The cast starts NewMoldAnimateDistance above its slot with its Offset hidden and
                // shadow off. After the delay, track 0 shows the Offset and tweens the cast down,
                // restoring the shadow when it lands, while track 1 spawns the effect and sound at
                // the same delay.
                mold.Offset.gameObject.SetActive(false);
                mold.ToggleShadow(false);

                StopAnimatingNewMold();
                Vector3 endPos = mold.transform.localPosition;
                Vector3 startPos = endPos;
                startPos.y += NewMoldAnimateDistance;
                mold.transform.localPosition = startPos;

                _animateNewMold = RedTween.CreateSet("AnimateNewMold");
                _animateNewMold.Track(0).AddWait(NewMoldAnimateDelayTime, () =>
                {
                    mold.Offset.gameObject.SetActive(true);
                });
                _animateNewMold.Track(0).AddLocalMoveTo(mold.gameObject, endPos, NewMoldAnimateTime, NewMoldAnimateEase, () =>
                {
                    OnAnimateNewMoldDone(mold);
                });
                _animateNewMold.Track(1).AddWait(NewMoldAnimateDelayTime, () =>
                {
                    SpawnNewMoldFX(mold);
                });
                _animateNewMold.Play();
            }
        }
    }
    private void SpawnNewMoldFX(MoldMakerMoldCast mold)
    {
        if (mold)
        {
            SimpleEffect effect = Instantiate(NewMoldFXPrefab);
            if (effect)
            {
                // Parenting to the cast makes the effect follow it; the sound plays only when the
                // cast still exists.
                effect.transform.SetParent(mold.transform, false);
                effect.Setup();
            }
            Managers.SoundManager.PlaySound(SoundId.MoldGallery_DropOnShelf);
        }
    }
    private void OnAnimateNewMoldDone(MoldMakerMoldCast mold)
    {
        if(mold)
        {
            mold.ToggleShadow(true);
        }
    }
    private void StopAnimatingNewMold()
    {
        if(_animateNewMold != null)
        {
            _animateNewMold.Kill();
            _animateNewMold = null;
        }
    }

    private MoldItem GetMoldBasedOnId(string id)
    {
        // Linear search by id that skips null entries and returns null when nothing matches.
        for (int i = 0; i < _moldItems.Length; i++)
        {
            if (_moldItems[i] != null && _moldItems[i].Id.Equals(id))
            {
                return _moldItems[i];
            }
        }
        return null;
    }
    private MoldModifierItem GetModifierBasedOnId(string id)
    {
        for (int i = 0; i < _modiferItems.Length; i++)
        {
            if (_modiferItems[i] != null && _modiferItems[i].Id.Equals(id))
            {
                return _modiferItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys spawned casts and clears the cast data and mold items. Shelves are handled
    /// separately by UnloadShelves.
    /// </summary>
    private void UnloadMolds()
    {
        if (_molds != null)
        {
            for (int i = 0; i < _molds.Count; i++)
            {
                if (_molds[i])
                {
                    Destroy(_molds[i].gameObject);
                }
            }
            _molds.Clear();
            _moldCastsData.Clear();
            _moldItems = null;
            Managers.Inventory.UnloadType(InvType.Mold);
        }
    }

    /// <summary>
    /// Shelf n sits at y = n*ShelfYSpacing with sort order -n*LayersPerShelf, so shelves stack
    /// upward and each higher one draws behind the one below.
    /// </summary>
    private MoldGalleryShelf AddShelf(bool hasMolds = true)
    {
        MoldGalleryShelf shelf = Instantiate(MoldShelfPrefab);
        if(shelf)
        {
            shelf.transform.SetParent(Shelves, false);
            shelf.transform.localPosition = new Vector3(0f, _shelves.Count * ShelfYSpacing, 0f);
            shelf.ShelfLayerAboveAmount = LayersPerShelf;
            shelf.SetSpriteOrder(-Mathf.RoundToInt(_shelves.Count * LayersPerShelf));
            shelf.Setup(EnvCamera);

            _shelves.Add(shelf);
            if(hasMolds)
            {
                _shelfCount++;
            }

            //Increase the size to loop the shelves
            Vector2 newSize = ShelfFront.size;
            newSize.y = (_shelves.Count * SidesSizePerShelf) + (SidesSizePerShelf * 4f);
            ShelfFront.size = newSize;

            newSize.x = ShelfFront.size.x;
            ShelfBack.size = newSize;

            //Increase size of local collider to accomodate
            Vector3 newColliderSize = ShelfCollider.size;
            newColliderSize.y = newSize.y;
            ShelfCollider.size = newColliderSize;

            Vector3 newColliderCenter = ShelfCollider.center;
            // Centering at half height makes the collider extend upward from its local origin,
            // along the direction the shelves stack.
            newColliderCenter.y = newColliderSize.y * 0.5f;
            ShelfCollider.center = newColliderCenter;
        }
        return shelf;
    }
    private void UnloadShelves()
    {
        if (_shelves != null)
        {
            for (int i = 0; i < _shelves.Count; i++)
            {
                if (_shelves[i])
                {
                    Destroy(_shelves[i].gameObject);
                }
            }
            _shelves.Clear();
            _shelfCount = 0;
        }
    }
    private void AnimateToShelf(int index, bool animate = true)
    {
        StopAnimatingShelf();
        // Shifts the index down by one with a floor of 0. Requests for 0 and 1 both land on the
        // rest position, and 3 lands two spacings down.
        index = Mathf.Clamp(index - 1, 0, index);

        Vector3 newPos = _shelfStartPos;
        newPos.y -= ShelfYSpacing * index;

        if (animate)
        {
            _animateShelf = RedTween.LocalMoveTo(ShelfCollider.gameObject, newPos, ShelfAnimateTime, ShelfAnimateEase);
        }
        else
        {
            ShelfCollider.transform.localPosition = newPos;
        }
    }
    private void StopAnimatingShelf()
    {
        if (_animateShelf != null)
        {
            _animateShelf.Pause();
            _animateShelf.Kill();
            _animateShelf = null;
        }
    }
    private void AnimateEaseShelf(Vector3 position)
    {
        StopAnimatingShelf();
        _animateShelf = RedTween.LocalMoveTo(ShelfCollider.gameObject, position, ShelfAnimateTime, ShelfAnimateEase);
    }

    private int GetMoldShelfIndex(int moldIndex)
    {
        // moldIndex / MoldsPerShelf is integer division, so RoundToInt receives an already
        // truncated value; for example, 5/3 gives 1.
        return Mathf.RoundToInt(moldIndex / MoldsPerShelf);
    }
}
