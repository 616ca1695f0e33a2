/*
 * Builds a gallery scene that hangs the player's saved artworks and newest mold casts on a row of
 * wall segments, and opens a chosen piece in a viewer. InitializeAsync loads the art list and the
 * mold data. BuildGallery then lays segments out left to right, gives each one a starting index
 * into _orderedArt or _moldsInfo, and sizes the bounds, nav mesh and camera limit to the row's
 * length. Viewing runs ViewArtWork, then a loader for the art type, then ColoringPageLoaded, and
 * CloseViewer undoes it. _currentArtwork holds whatever image SaveToDevice writes out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NatShareU;
using TMPro;
using UnityEngine.UI;


public class GalleryLocation: LocationController
{
	

    [SerializeField] public EnvironmentMap Env;
    public List<GallerySegment> SegmentPrefabs;
    public GallerySegment MoldsSegment;
    public Touchable NewArtFrame;
    public SpriteRenderer[] NewArtFrameSprites;
    public Transform SegmentContainer;
    public GameObject RightCap;
    public BoxCollider Bounds;
    /// <summary>
    /// Limits the art loop in BuildGallery, which adds segments until _artPointer reaches this
    /// value or runs out of entries.
    /// </summary>
    public int MaxArtWorks;

	public UnityEngine.AI.NavMeshSurface Surface;
	public Transform SurfaceMesh;


    /// <summary>
    /// Counts of real artworks and of saved mold casts (trophies), set in InitializeAsync before
    /// BuildGallery appends any placeholder entries.
    /// </summary>
    [SerializeField] int _artworkCount;
    [SerializeField] int _moldCastCount;

    public int ArtworkCount { get { return _artworkCount; } }
    public int MoldsCount { get { return _moldCastCount; } }


    private List<GallerySegment> _instantiatedSegments;

    /// <summary>
    /// World width of one segment: segment n sits at x = n * 6, and the gallery's right edge is the
    /// segment count times 6.
    /// </summary>
    float _segmentSize = 6;
    /// <summary>
    /// Next _orderedArt index to hand to a wall segment; each AddSegment advances it by that
    /// segment's WallArtCount.
    /// </summary>
    int _artPointer;

    /// <summary>
    /// Artwork entries in reverse of the organizer's list order, plus the NewArtButton placeholders
    /// that BuildGallery appends.
    /// </summary>
    private List<ArtWorkSaveInfo> _orderedArt = new List<ArtWorkSaveInfo>();
    private List<MoldMakerCastData> _moldCastsData = new List<MoldMakerCastData>();
    /// <summary>
    /// Wrappers for the newest mold casts, newest first, as built by LoadSavedMoldCasts.
    /// </summary>
    private List<ArtWorkSaveInfo> _moldsInfo = new List<ArtWorkSaveInfo>();

    ColoringPage _currentPage;
    Texture2D _currentArtwork;

    string _habitat;

    MoldItem[] _moldItems;
    MoldModifierItem[] _modiferItems;
    /// <summary>
    /// Only this many of the most recent saved casts are loaded and shown.
    /// </summary>
    int _moldDisplayCount = 5;
    /// <summary>
    /// Next _moldsInfo index for a mold segment.
    /// </summary>
    int _moldPointer;

    public GameObject RightCameraBounds;
	public GameObject ColoringUI;
	public SurfaceManager SurfaceMgr;
    /// <summary>
    /// Scene that Parent returns, replaced by the save state's ReturnLocation when one is stored.
    /// </summary>
    string _returnScene = "ColoringMap";

    public MoldMakerMoldCast MoldCastPrefab;

    public override string Parent
    {
        get
        {
            return _returnScene;
        }
    }

    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    protected override IEnumerator InitializeAsync()
    {
        Env.Initialize();

        // An empty stored value falls back to the map scene, so Parent never returns an empty
        // name.
        _saveState.GetString(DEST, "ReturnLocation", ref _returnScene);
        if(string.IsNullOrEmpty(_returnScene))
        {
            _returnScene = "ColoringMap";
        }

        var artList = Managers.ArtOrganizer.GetArtWorkInfo(true, false);

        // Walks the linked list from its last node to its first, so _orderedArt holds the entries
        // in reverse order.
        _orderedArt = new List<ArtWorkSaveInfo>();
        var node = artList.Last;
        while(node != null)
        {
            _orderedArt.Add(node.Value);
            node = node.Previous;
        }

        _artworkCount = _orderedArt.Count;


        //LoadMolds
        _moldsInfo = new List<ArtWorkSaveInfo>();
        // Mold items load only when trophies exist; otherwise _moldsInfo stays empty.
        _moldCastCount = SaveUtil.Trophies.TrophyCount;
        if (_moldCastCount > 0)
        {
            yield return StartCoroutine(LoadMolds());
            // Must run after LoadMolds, which fills _moldCastsData.
            _moldsInfo = LoadSavedMoldCasts();
        }


        if (_artworkCount > 0 || _moldsInfo.Count > 0)
        {
            // The sound is not awaited; it plays 2.5 seconds later while setup continues.
            StartCoroutine(DelayPlaySound(2.5f, SoundId.Gallery_OnLoad));
        }

        // The templates are scene objects; hiding them leaves only the clones built below visible.
        for (int i = 0; i < SegmentPrefabs.Count; i++)
        {
            SegmentPrefabs[i].gameObject.SetActive(false);
        }
        MoldsSegment.gameObject.SetActive(false);

        BuildGallery();

		// The seven drawing inventory types load in parallel and are awaited before InitComplete;
		// they are skipped when there is no artwork.
		if( _artworkCount > 0)
		{
			CoroutineJoin join = new CoroutineJoin(this);
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Color) );
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Tool) );
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Brush) );
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Pattern) );
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Stamp) );
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Sticker) );
			join.StartSubtask( Managers.Inventory.LoadType(InvType.Effect) );
			yield return join.WaitForAll();
		}

		SurfaceMgr.Initialize();

		ColoringUI.SetActive(false);

        InitComplete(success: true);
    }

    private IEnumerator LoadMolds()
    {
        _moldCastsData = SaveUtil.Trophies.GetTrophies();

        // Loads only the items used by the newest casts. With 8 casts, startIndex = 3 and endIndex
        // = 8, so casts 3 to 7 are scanned. The hash sets drop repeated ids, so each item is
        // requested once.
        int startIndex = Mathf.Max(_moldCastsData.Count - _moldDisplayCount, 0);
        int endIndex = Mathf.Min(startIndex + _moldDisplayCount, _moldCastsData.Count);
        HashSet<string> moldsToLoad = new HashSet<string>();
        HashSet<string> modifersToLoad = new HashSet<string>();
        for (int i = startIndex; i < endIndex; i++)
        {
            moldsToLoad.Add(_moldCastsData[i].MoldId);
            modifersToLoad.Add(_moldCastsData[i].ModifierId);
        }

        yield return StartCoroutine(Managers.Inventory.LoadType(InvType.Mold, moldsToLoad));
        _moldItems = Managers.Inventory.GetItemList<MoldItem>(InvType.Mold);



        yield return StartCoroutine(Managers.Inventory.LoadType(InvType.MoldModifier, modifersToLoad));
        _modiferItems = Managers.Inventory.GetItemList<MoldModifierItem>(InvType.MoldModifier);

    }

    /// <summary>
    /// Clears the cached mold data and unloads both inventory types that LoadMolds loaded.
    /// </summary>
    private void UnloadMolds()
    {
        _moldCastsData = null;
        _moldItems = null;
        _modiferItems = null;
        Managers.Inventory.UnloadType(InvType.Mold);
        Managers.Inventory.UnloadType(InvType.MoldModifier);
    }


    private List<ArtWorkSaveInfo> LoadSavedMoldCasts()
    {
        // Uses the same window as LoadMolds, so every wrapped cast has its items loaded. The
        // reversal puts the newest first: with 8 casts, result[0] is cast 7 and result[4] is cast
        // 3.
        int startIndex = Mathf.Max(_moldCastsData.Count - _moldDisplayCount, 0);

        List<ArtWorkSaveInfo> results = new List<ArtWorkSaveInfo>();
        for (int i = startIndex; i < _moldCastsData.Count; i++)
        {
            // Each wrapper is typed MoldArt and carries the cast's id and date, plus the full cast
            // data for CreateMold.
            ArtWorkMoldSaveInfo awmsi = new ArtWorkMoldSaveInfo(
                _moldCastsData[i].Id, _moldCastsData[i].Date, null, ArtType.MoldArt);
            awmsi.MoldData = _moldCastsData[i];
            results.Add(awmsi);
        }
        results.Reverse();
        return results;
    }

    /// <summary>
    /// Linear search over the loaded mold items that skips null slots; returns null when no item
    /// has the id.
    /// </summary>
    private MoldItem GetMoldBasedOnId(string id)
    {
        for (int i = 0; i < _moldItems.Length; i++)
        {
            if(_moldItems[i] != null && _moldItems[i].Id.Equals(id))
            {
                return _moldItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search over the loaded modifier items.
    /// </summary>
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
    /// Builds a display copy of a saved cast. With no matching mold item, the prefab clone is
    /// returned unconfigured. A missing modifier, or an FX prefab without MoldMakerModifierFX, only
    /// leaves out the effect. sortOrder goes to both the effect and the cast so that they layer
    /// together.
    /// </summary>
    public MoldMakerMoldCast CreateMold(MoldMakerCastData savedMoldData, int sortOrder)
    {
   
        MoldMakerMoldCast mold = Instantiate(MoldCastPrefab);
        if(mold)
        {
            MoldItem moldItem = GetMoldBasedOnId(savedMoldData.MoldId);
            if (moldItem != null)
            {
                MoldModifierItem modifier = GetModifierBasedOnId(savedMoldData.ModifierId);
                if (modifier != null)
                {
                    var fx = Instantiate(modifier.FXPrefab);
                    if (fx)
                    {
                        var comp = fx.GetComponent<MoldMakerModifierFX>();
                        if (comp)
                        {
                            // Parented without keeping its world position, so the effect sits at
                            // the cast's FXPos anchor.
                            comp.transform.SetParent(mold.FXPos, false);
                            comp.SetShape(moldItem.ShapeBlur);
                            comp.SetSpriteOrder(sortOrder);
                            comp.Setup();

                            mold.FX = comp;
                        }
                    }

                }

                mold.Shape.sprite = moldItem.Shape;
                // The mask reuses the shape sprite.
                mold.Mask.sprite = moldItem.Shape;
                mold.Shading.sprite = moldItem.Shading;
                mold.ColliderRef.enabled = false;
                mold.SetColor(savedMoldData.CastColor);
                mold.SetSpriteOrder(sortOrder);
                mold.ToggleShadow(true);

                mold.Align(MoldMakerMoldCastAlign.Bottom);

                mold.MoldData = savedMoldData;

            }
        }
        return mold;
    }

    IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    /// <summary>
    /// Returns the entry for a wall slot, or null for an index out of range. A NewArtButton request
    /// reads _orderedArt when there are no casts and _moldsInfo otherwise. The art types read
    /// _orderedArt, and MoldArt reads _moldsInfo. Example: with 3 artworks and no casts, index 3 is
    /// the placeholder that BuildGallery appended.
    /// </summary>
    public ArtWorkSaveInfo GetArtInfo(int index, ArtType type)
    {
        if(type == ArtType.NewArtButton)
		{
			if(_moldCastCount == 0)
			{
				if( index >= 0 && index < _orderedArt.Count)
				{
					return _orderedArt[index];
				}
			}
			else
			{
				if( index >= 0 && index < _moldsInfo.Count)
				{
					return _moldsInfo[index];
				}
			}
		}
		else if (type == ArtType.ColoringArt || type == ArtType.FreeDrawArt || type == ArtType.PetPhoto)
        {
            if(index >= 0 && index < _orderedArt.Count)
            {
                return _orderedArt[index];
            }
        }
        else if (type == ArtType.MoldArt)
        {
            if (index >= 0 && index < _moldsInfo.Count)
            {
                return _moldsInfo[index];
            }
        }
        return null;
    }

    /// <summary>
    /// Lays out segments in this order: a leading segment when there are casts but no art, then art
    /// segments, one mold segment when casts exist, and always a trailing segment. segmentIndex
    /// counts them and drives every size set below.
    /// </summary>
    void BuildGallery()
	{
		if(_moldCastCount == 0)
		{
			// With no casts, the new-art placeholder follows the last real piece, so it takes the
			// next wall slot.
			_orderedArt.Add(new ArtWorkSaveInfo(string.Empty, 0, null, ArtType.NewArtButton));
		}

		int segmentIndex = 0;
		if(_artworkCount == 0 && _moldCastCount > 0)
		{
			AddSegment(segmentIndex);
			segmentIndex++;
		}


		// Each AddSegment moves _artPointer forward by the segment's slot count, so this loop
		// stops once every entry has a slot or MaxArtWorks is reached.
		while(_artPointer < _orderedArt.Count && _artPointer < MaxArtWorks)
		{
			AddSegment(segmentIndex);
			segmentIndex++;
		}

		if(_moldCastCount > 0)
		{
			AddMoldSegment(segmentIndex);
			segmentIndex++;
			// The pointer jumps to the end of _orderedArt, so the placeholder appended next is the
			// trailing segment's first index.
			_artPointer = _orderedArt.Count;
			_orderedArt.Add(new ArtWorkSaveInfo(string.Empty, 0, null, ArtType.NewArtButton));
		}

		// The trailing segment is always added and starts at whatever _artPointer now holds.
		AddSegment(segmentIndex);
		segmentIndex++;

		
		// Example: 3 segments give rightBounds = 18, a bounds box 18 wide centred at x = 9, and a
		// surface mesh scaled to 18 and centred the same way.
		float rightBounds = segmentIndex * _segmentSize;
		RightCap.transform.position = new Vector3(rightBounds, 0,0);
		Bounds.size = new Vector3(rightBounds, 6, 4);
		Bounds.center = new Vector3(rightBounds * 0.5f, 2.5f, 0);

		SurfaceMesh.localScale = new Vector3(rightBounds, 4.8f, 1f);
		SurfaceMesh.localPosition = new Vector3(rightBounds * 0.5f, 0, 0);
		// The nav mesh is rebuilt after the surface is resized, so the walkable area matches the
		// new length.
		Surface.BuildNavMesh();

		RightCameraBounds.transform.position = new Vector3(rightBounds, 0, 11.5f);

		Env.SetUpEnvironmentConstraints();

		// One crayon character for every two segments, up to four. With 3 segments the count is 1,
		// so characters from index 1 on are hidden; 8 or more segments keep them all.
		int crayonCount = Mathf.Min(4, segmentIndex / 2);
		Debug.Log("There are " + segmentIndex + " Segments. Show " + crayonCount + " Crayon Characters.");

		if(crayonCount < 4)
        {
			for(int i = crayonCount; i < Env.Characters.Count; i++)
            {
				Env.Characters[i].gameObject.SetActive(false);
            }
		}
	}

    /// <summary>
    /// Templates are picked round-robin: with 3 prefabs, segment 4 uses prefab 1. The clone sits
    /// under SegmentContainer at local x = 6 * segmentIndex.
    /// </summary>
    GallerySegment AddSegment(int segmentIndex)
    {
        int assetIndex = segmentIndex % SegmentPrefabs.Count;
        GameObject segment = Instantiate(SegmentPrefabs[assetIndex].gameObject, SegmentContainer);
        segment.transform.localPosition = new Vector3(_segmentSize * segmentIndex, 0,0);
        segment.SetActive(true);
        GallerySegment gs = segment.GetComponent<GallerySegment>();
       
        // The segment's slots take consecutive indices starting at _artPointer.
        gs.InitializeSegment(_artPointer);
        _artPointer += gs.WallArtCount;
        return gs;
    }

    GallerySegment AddMoldSegment(int segmentIndex)
    {
        GameObject segment = Instantiate(MoldsSegment.gameObject, SegmentContainer);
        segment.transform.localPosition = new Vector3(_segmentSize * segmentIndex, 0, 0);
        segment.SetActive(true);
        GallerySegment gs = segment.GetComponent<GallerySegment>();

        // Starts from _moldPointer with the extra true argument, then advances the pointer by
        // MoldArtCount.
        gs.InitializeSegment(_moldPointer, true);
        _moldPointer += gs.MoldArtCount;

        return gs;
    }

    /// <summary>
    /// Entry is reported only once the environment's enter callback fires.
    /// </summary>
    protected override void Enter()
    {
        Env.Enter(()=> 
        {
            Entered(success: true);
        });
    }

    protected override void Exit(bool back)
    {
        // Environment teardown and Exited both wait for the environment's exit callback.
        Env.Exit(()=>
        {
            Env.Terminate();
            Exited(true);
        });
    }

    public override void Terminate()
    {
		SurfaceMgr.CleanUp();
        UnloadMolds();
        base.Terminate();
    }

    void Start () 
	{
		
	}
	
	
	void Update () 
	{
	
	}

    


    /// <summary>
    /// Hides the navigation dialogs and shows the loading screen, then runs the loader for the art
    /// type once that screen is up. Any other type restores navigation and removes the loading
    /// screen straight away. The button sound plays at once, not after the dialog appears.
    /// </summary>
    public void ViewArtWork(string pageId, ArtType type)
    {

        Managers.DialogManager.Hide("NavigationDialog");
        Managers.DialogManager.Hide("QuickNavDialog");

        //Always show loading?
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("LoadingScreen", "Standard", null, (bool s) =>
        {
            if (type == ArtType.ColoringArt)
            {
                StartCoroutine(LoadColoringPage(pageId));
            }
            else if (type == ArtType.FreeDrawArt)
            {
                StartCoroutine(LoadFreeDrawPage(pageId));
            }
            else if (type == ArtType.PetPhoto)
            {
                StartCoroutine(LoadPetArtPage(pageId));
            }
            else
            {
                StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
                StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog"));
                Managers.DialogManager.Hide("LoadingScreen");
            }
        }));

        Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
    }

    /// <summary>
    /// Turns scene input off and the coloring UI and camera on, yielding a frame between steps.
    /// After deserializing, it captures the surface for saving before reporting the result.
    /// </summary>
    IEnumerator LoadFreeDrawPage(string pageId)
    {
        Env.ToggleEnableInputs(false);

        ColoringUI.SetActive(true);
        SurfaceMgr.MainCamera.gameObject.SetActive(true);

        yield return null;

        SurfaceMgr.SetColoringSavePageId(pageId, true);
        yield return null;

        SurfaceMgr.Deserialize((success) =>
        {
            CaptureSurfaceImageForSave();
            ColoringPageLoaded(success, ArtType.FreeDrawArt);
        });
        yield return null;
    }

    /// <summary>
    /// An unknown page id restores navigation and hides the loading screen without opening the
    /// viewer. Otherwise the page's lines are set before its save id, and the same
    /// capture-and-report path as free drawings follows.
    /// </summary>
    IEnumerator LoadColoringPage(string pageId)
    {
        ColoringPage page = Managers.ArtOrganizer.GetPage(pageId);
        if (page == null)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog"));
            Managers.DialogManager.Hide("LoadingScreen");
            yield break;
        }
        else
        {
            Env.ToggleEnableInputs(false);

            ColoringUI.SetActive(true);
            // _currentPage is read only by the log line in ColoringPageLoaded and is cleared by
            // CloseViewer.
            _currentPage = page;
            SurfaceMgr.MainCamera.gameObject.SetActive(true);

            yield return null;

            SurfaceMgr.SetColoringLines(page);
            yield return null;

            SurfaceMgr.SetColoringSavePageId(page.Id, true);
            yield return null;

            SurfaceMgr.Deserialize((success) => 
            {
                CaptureSurfaceImageForSave();
                ColoringPageLoaded(success, ArtType.ColoringArt);
            });
            yield return null;
        }
    }

    /// <summary>
    /// Pet photos skip the surface. The thumbnail of the first _orderedArt entry with this id is
    /// shown in the portrait dialog, and its texture becomes _currentArtwork for SaveToDevice. If
    /// no entry matches, failure is reported.
    /// </summary>
    IEnumerator LoadPetArtPage(string pageId)
    {
        Sprite art = null;
        for (int i = 0; i < _orderedArt.Count; i++)
        {
            if (_orderedArt[i].PageId == pageId)
            {
                art = _orderedArt[i].Thumb;
                break;
            }
        }

        if (art == null)
        {
            ColoringPageLoaded(false, ArtType.PetPhoto);
            yield break;
        }

        _currentArtwork = art.texture;
        StartCoroutine(Managers.DialogManager.ShowAsync<PetPortrait_Ctrl>("PetPortraitDialog", "Standard", (PetPortrait_Ctrl ctrl) =>
        {
            ctrl.SetData(art, pageId);
        }, null, (PetPortrait_Ctrl ctrl) =>
        {
            ColoringPageLoaded(true, ArtType.PetPhoto);
        }));

        yield return null;
    }

    /// <summary>
    /// Handles the result of all three loaders. On failure it undoes the viewer setup and restores
    /// navigation. On success it opens the view dialog and blocks surface input and pinch, so the
    /// piece can only be viewed.
    /// </summary>
    void ColoringPageLoaded(bool success, ArtType type)
    {
        Managers.DialogManager.Hide("LoadingScreen");
        if (!success)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
            StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog"));
            ColoringUI.SetActive(false);
            SurfaceMgr.MainCamera.gameObject.SetActive(false);
            Env.ToggleEnableInputs(true);
            return;
        }
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("ArtWorkViewDialog"));
        SurfaceMgr.DisableInputs();
        SurfaceMgr.AllowPinch(false);
        if (_currentPage != null) { Debug.Log("Now Viewing Page: " + _currentPage.Id); }
    }

    /// <summary>
    /// Hides the UI and camera and clears the current page and image, so SaveToDevice then returns
    /// false. It also refreshes the surface, removes both viewer dialogs, and restores navigation
    /// and scene input.
    /// </summary>
    public void CloseViewer()
    {
        ColoringUI.SetActive(false);
        _currentPage = null;
        _currentArtwork = null;
        SurfaceMgr.MainCamera.gameObject.SetActive(false);
        SurfaceMgr.HandleRefreshColoringPage();
        Managers.DialogManager.Remove("PetPortraitDialog");
        Managers.DialogManager.Remove("ArtWorkViewDialog");
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NavigationDialog"));
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog"));
        Env.ToggleEnableInputs(true);
    }

    /// <summary>
    /// With no artwork, the frame goes to a fixed spot at height 2.5, with x = 1 when the camera
    /// aspect exceeds 2 and x = 0 otherwise, and it keeps its current rotation. Otherwise it takes
    /// the target's position and rotation. Sprites get consecutive sorting orders, such as 10, 11,
    /// 12 for a base of 10; a null entry still uses up an order.
    /// </summary>
    public void ShowNewArtFrame(Transform target, int spriteOrder)
    {
        Vector3 framePos = target.position;
        if(ArtworkCount == 0)
        {
            framePos.x = Env.EnvCam.aspect > 2 ? 1 : 0;
            framePos.y = 2.5f;
        }
        else
        {
            NewArtFrame.transform.rotation = target.rotation;
        }
        NewArtFrame.transform.position = framePos;

        for (int i = 0; i < NewArtFrameSprites.Length; i++)
        {
            if(NewArtFrameSprites[i])
            {
                NewArtFrameSprites[i].sortingOrder = spriteOrder + i;
            }
        }
        NewArtFrame.gameObject.SetActive(true);
    }

    public void GoToCreateNewArt()
    {
        Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
        Managers.LocationManager.GoTo("FreeDrawBrowser");
    }

	void CaptureSurfaceImageForSave()
	{
		// Captured at the surface's base size, cast to whole pixels.
		_currentArtwork = ImageCapturer.CaptureImage(SurfaceMgr.CaptureCamera, (int)SurfaceMgr.SurfaceBaseWidth, (int)SurfaceMgr.SurfaceBaseHeight);
	}

    /// <summary>
    /// Returns false when no image is held. In the editor it reports success without writing
    /// anything; on a device it returns the camera-roll save result. The completion sound plays
    /// only on success.
    /// </summary>
    public bool SaveToDevice()
    {
		bool success = false;
        if(_currentArtwork != null)
        {
			if(Application.isEditor)
			{
				success = true;
			}
			else
			{
				success = NatShare.SaveToCameraRoll(_currentArtwork);
			}
			if(success)
			{
				Managers.SoundManager.PlaySound(SoundId.General_ObjectiveComplete);
			}
		}
		return success;
    }
}
