/*
 * Loads a coloring page's line art and its region map, each either as a mesh (vector) or as a
 * texture (image), under LinesParent, and uses the regions to stencil coloring where a stroke
 * starts. SetColoringPage and Deserialize cancel in-flight loads, clear the current page, then
 * start the lines and regions loads side by side. Every coroutine started along that chain is kept
 * in _loadCoroutines so a later call can stop them all. _linesData records what is loaded and how,
 * which tells RemoveColoringPage which unload to make and is what Serialize saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using UnityEngine.UI;
using System;

public class ColoringPageLinesSurface : BaseSurface
{
    /// <summary>
    /// Parent for both line and region instances; SetColoringLines and SetColoringRegions pass its
    /// transform to every loader.
    /// </summary>
    public GameObject LinesParent;
    public GameObject LinesImagePlaceholderPrefab;
    public Camera RegionSelectionCamera;
    public Material RegionStencilingMaterial;
    public GameObject RegionsImagePlaceholderPrefab;
    public GameObject LinesVectorPlaceholderPrefab;
    public GameObject RegionsVectorPlaceholderPrefab;

    /// <summary>
    /// Serialize hands this same object to the save data, so the save reflects whatever this field
    /// holds at that moment.
    /// </summary>
    private ColoringLinesData _linesData = new ColoringLinesData();
   
    private GameObject _currentLinesObject = null;
    private GameObject _currentRegionsObject = null;

    /// <summary>
    /// Per-surface copy made in SurfaceSetup, so the SetTexture calls in ApplyColoringRegions do
    /// not change the shared material asset.
    /// </summary>
    private Material _regionStencilingMaterialInstance = null;
    private Texture _regionsTexture = null;
    private Mesh _regionsMesh = null;

    private RenderTexture _regionSelectionRenderTexture = null;

    private Coroutine _linesLoadingCoroutine = null;
    private Coroutine _regionsLoadingCoroutine = null;
    /// <summary>
    /// Holds outer and nested load coroutines alike; it is emptied only by StopLoadCoroutines, so
    /// finished entries stay until the next stop.
    /// </summary>
    private List<Coroutine> _loadCoroutines = new List<Coroutine>();

    #region Base Methods
    public override void Initialize(SurfaceManager manager)
    {
        base.Initialize(manager);
    }
    public override void SurfaceSetup()
    {
        base.SurfaceSetup();

        if (RegionStencilingMaterial != null)
        {
            // Instantiate copies the material, giving this surface its own instance to change.
            _regionStencilingMaterialInstance = Instantiate(RegionStencilingMaterial);
        }
        
        // A single point-filtered pixel with no mips or antialiasing, so a render of the region
        // selection camera yields one unblended value.
        _regionSelectionRenderTexture = new RenderTexture(1, 1, 0, RenderTextureFormat.Default);
        _regionSelectionRenderTexture.antiAliasing = 1;
        _regionSelectionRenderTexture.autoGenerateMips = false;
        _regionSelectionRenderTexture.filterMode = FilterMode.Point;
        _regionSelectionRenderTexture.useMipMap = false;
        _regionSelectionRenderTexture.wrapMode = TextureWrapMode.Clamp;

        if (RegionSelectionCamera != null)
        {
            // ApplyColoringRegions reads this texture back through
            // RegionSelectionCamera.targetTexture.
            RegionSelectionCamera.targetTexture = _regionSelectionRenderTexture;
        }
    }
    public override void Terminate()
    {
        if (_regionSelectionRenderTexture != null)
        {
            // Frees the render texture's GPU memory when the surface is torn down.
            _regionSelectionRenderTexture.Release();
        }
    }

    #endregion

    public void SetColoringPage(string coloringPageAsset, bool vectorLines, string coloringRegionAsset, bool vectorRegions) 
    {
        // Stopping first keeps a slower, earlier load's callback from instantiating objects or
        // overwriting _linesData after the new page starts.
        StopLoadCoroutines();


        Coroutine coroutine = StartCoroutine(SetColoringPageCoroutine(coloringPageAsset, vectorLines, coloringRegionAsset, vectorRegions));
        _loadCoroutines.Add(coroutine);
    }

    private IEnumerator SetColoringPageCoroutine(string coloringPageAsset, bool vectorLines, string coloringRegionAsset, bool vectorRegions)
    {
        // RemoveColoringPage clears _linesData here, so asking again for the asset names already
        // loaded still reloads them.
        RemoveColoringPage();

        // load the lines and the regions are the same time
        Coroutine linesCoroutine = StartCoroutine(SetColoringLines(coloringPageAsset, vectorLines));
        // StartCoroutine runs each loader up to its first yield at once, so lines and regions load
        // at the same time instead of one after the other.
        Coroutine regionsCoroutine = StartCoroutine(SetColoringRegions(coloringRegionAsset, vectorRegions));

        _loadCoroutines.Add(linesCoroutine);
        _loadCoroutines.Add(regionsCoroutine);

        // Waits on both; the total wait is that of the slower load, since both are already
        // running.
        yield return linesCoroutine;
        yield return regionsCoroutine;
    }

    private void StopLoadCoroutines()
    {
        // if there is a coloring page or regions in the process of being loaded, cancel them
        if (_loadCoroutines.Count > 0)
        {
            // Each tracked coroutine, nested ones included, is stopped on its own; null entries
            // are skipped.
            foreach(Coroutine coroutine in _loadCoroutines)
            {
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
            }
        }
        _loadCoroutines.Clear();
    }

    /// <summary>
    /// Null or empty asset names load nothing. The asset and its kind are recorded before loading,
    /// so _linesData names the asset even if the load is stopped midway.
    /// </summary>
    private IEnumerator SetColoringLines(string coloringPageAsset, bool vector)
    {
        if (string.IsNullOrEmpty(coloringPageAsset))
        {
            yield break;
        }

        // An asset equal to the one already recorded is not loaded again.
        if (_linesData.ColoringLinesAsset == coloringPageAsset)
        {
            yield break;
        }

        _linesData.ColoringLinesAsset = coloringPageAsset;
        _linesData.IsVector = vector;

        Coroutine coroutine = null;
        if (vector)
        {
            coroutine = StartCoroutine(LoadLinesVector(coloringPageAsset, LinesParent.transform));
        }
        else
        {
            coroutine = StartCoroutine(LoadLinesImage(coloringPageAsset, LinesParent.transform));
        }

        // Tracked so StopLoadCoroutines can cancel this inner load too.
        _loadCoroutines.Add(coroutine);

        yield return coroutine;
    }

    /// <summary>
    /// Same pattern as SetColoringLines, applied to the regions fields of _linesData.
    /// </summary>
    private IEnumerator SetColoringRegions(string regionsAsset, bool isVector)
    {
        if (string.IsNullOrEmpty(regionsAsset))
        {
            yield break;
        }

        if (_linesData.ColoringRegionsAsset == regionsAsset)
        {
            yield break;
        }
        _linesData.ColoringRegionsAsset = regionsAsset;
        _linesData.RegionsIsVector = isVector;

        Coroutine coroutine = null;
        if (isVector)
        {
            coroutine = StartCoroutine(LoadRegionsVector(regionsAsset, LinesParent.transform));
        }
        else
        {
            coroutine = StartCoroutine(LoadRegionsImage(regionsAsset, LinesParent.transform));
        }
        _loadCoroutines.Add(coroutine);

        yield return coroutine;
    }

    /// <summary>
    /// Destroys the current instances, unloads the recorded assets through the asset map by the
    /// kind recorded for each, then clears every record.
    /// </summary>
    public void RemoveColoringPage()
    {
        if (_currentLinesObject != null)
        {
            // purge current lines and regions
            Destroy(_currentLinesObject);
            _currentLinesObject = null;
        }

        if (_currentRegionsObject != null)
        {
            Destroy(_currentRegionsObject);
            _currentRegionsObject = null;
        }

        // unload the current page
        if (!string.IsNullOrEmpty(_linesData.ColoringLinesAsset))
        {
            // User-created image lines are skipped because LoadLinesImage read them from disk
            // rather than loading them through the asset map.
            if (_linesData.IsVector)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(_linesData.ColoringLinesAsset);
            }
            else if (!_linesData.IsUserCreated)
            {
                // lines are image, unload image
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<UnityEngine.Texture2D>(_linesData.ColoringLinesAsset);
            }
        }

        if (!string.IsNullOrEmpty(_linesData.ColoringRegionsAsset))
        {
            // unload the regions
            if (_linesData.RegionsIsVector)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(_linesData.ColoringRegionsAsset);
            }
            else
            {
                // regions are image, unload image
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<UnityEngine.Texture2D>(_linesData.ColoringRegionsAsset);
            }
        }

        // remove references
        _linesData.ColoringLinesAsset = null;
        _linesData.IsVector = false;
        _linesData.IsUserCreated = false;
        _linesData.ColoringRegionsAsset = null;
        _linesData.RegionsIsVector = false;
        // Clearing the cached mesh and texture leaves ApplyColoringRegions nothing to draw until a
        // new regions load completes.
        _regionsMesh = null;
        _regionsTexture = null;
    }

    /// <summary>
    /// Does nothing without a regions object or a selection camera. The regions object is active
    /// only while the camera renders, so it shows up in that one-pixel render and nowhere else.
    /// </summary>
    public void ApplyColoringRegions(Vector3 strokeStartPoint)
    {
        if(_currentRegionsObject == null)
        {
            return;
        }

        // set the region selection camera - so that coloring regions will reflect its selection
        if(RegionSelectionCamera == null)
        {
            return;
        }

        _currentRegionsObject.SetActive(true);

        // set the position
        Vector3 localPosition = RegionSelectionCamera.transform.localPosition;
        localPosition.x = strokeStartPoint.x;
        localPosition.y = strokeStartPoint.y;
        RegionSelectionCamera.transform.localPosition = localPosition;

        // render the regions camera
        RegionSelectionCamera.Render();

        // reset regions object 
        _currentRegionsObject.SetActive(false);

        // set the material props
        _regionStencilingMaterialInstance.SetTexture("_RegionSelectTex", RegionSelectionCamera.targetTexture);


        // Vector regions are drawn as a mesh with the regions object's position, rotation and
        // local scale; image regions are drawn as a fullscreen quad. Either way, the draw goes
        // through the coloring surface with the stencil material.
        if (_linesData.RegionsIsVector)
        {
            // if vector, set the matrix and draw the mesh
            if (_regionsMesh != null)
            {
                var matrix = Matrix4x4.TRS(_currentRegionsObject.transform.position,
                _currentRegionsObject.transform.rotation,
                _currentRegionsObject.transform.localScale);
                _manager.Coloring.DrawMesh(_regionsMesh, matrix, _regionStencilingMaterialInstance);
            }
        }
        else
        {
            // if it's an image, set the texture and draw
            if (_regionsTexture != null)
            {
                _manager.Coloring.DrawFullscreenQuad(_regionsTexture, _regionStencilingMaterialInstance);
            }
        }
    }

    /// <summary>
    /// A null mesh from the asset map leaves no lines object and no record from this callback; the
    /// asset name was already recorded by SetColoringLines.
    /// </summary>
    private IEnumerator LoadLinesVector(string asset, Transform parent)
    {
        Coroutine coroutine = StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Mesh>(asset, false, delegate (Mesh mesh)
        {
            if (mesh != null)
            {
                GameObject instance = GameObject.Instantiate<GameObject>(LinesVectorPlaceholderPrefab, parent);

                // set the mesh
                MeshFilter meshFilter = instance.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    meshFilter.mesh = mesh;
                }

                // keep a reference
                _currentLinesObject = instance;
                _linesData.ColoringLinesAsset = asset;
                _linesData.IsVector = true;
                _linesData.IsUserCreated = false;
            }
        }));

        _loadCoroutines.Add(coroutine);

        yield return coroutine;
    }

    /// <summary>
    /// Paths under Data.PDP_PATH are user-created pages read straight from disk; that branch has no
    /// yield, so it completes within the StartCoroutine call. Other assets come through the asset
    /// map.
    /// </summary>
    private IEnumerator LoadLinesImage(string asset, Transform parent)
    {
        Texture2D texture = null;
        bool isUserCreated = false;

        // if the asset is a path in the data folder, it's user created. o.w its a normal line art file (served via asset bundles).
        if (asset.StartsWith(Data.PDP_PATH))
        {
            isUserCreated = true;
            // try loading the texture from disk 
            Texture2D loadedTexture = new Texture2D(0, 0);
            var imageBytes = System.IO.File.ReadAllBytes(asset);
            bool result = loadedTexture.LoadImage(imageBytes);
            if (result)
            {
                texture = loadedTexture;
            }
        }
        else
        {
            // load the coloring page handling it being user created or downloaded
            Coroutine coroutine = StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(asset, false, delegate (Texture2D tex)
            {
                texture = tex;
            }));

            _loadCoroutines.Add(coroutine);

            yield return coroutine;
        }

        Sprite newSprite = null;
        if (texture != null)
        {
            // texture to sprite
            Rect rect = new Rect(0, 0, texture.width, texture.height);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            float pix = 100.0f;
            uint extrude = 0;
            SpriteMeshType meshType = SpriteMeshType.FullRect;
            Vector4 border = Vector4.zero;
            newSprite = Sprite.Create(texture, rect, pivot, pix, extrude, meshType, border);
        }

        GameObject instance = null;
        if (newSprite != null)
        {
            instance = GameObject.Instantiate<GameObject>(LinesImagePlaceholderPrefab, parent);
            Image image = instance.GetComponent<Image>();
            if (image != null)
            {
                image.sprite = newSprite;
            }
        }

        // keep a reference
        _currentLinesObject = instance;
        _linesData.ColoringLinesAsset = asset;
        _linesData.IsVector = false;
        _linesData.IsUserCreated = isUserCreated;
    }

    /// <summary>
    /// The region texture is cleared first, so ApplyColoringRegions draws nothing while the load is
    /// pending.
    /// </summary>
    private IEnumerator LoadRegionsImage(string regionsAsset, Transform parent)
    {
        Debug.LogWarningFormat("LoadRegionsImage - clearing regionsTexture");
        _regionsTexture = null;

        Coroutine coroutine = StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(regionsAsset, false, delegate (Texture2D tex)
        {
            _regionsTexture = tex;
            Debug.LogWarningFormat("LoadRegionsImage - loaded regionsTexture, {0}.", (_regionsTexture != null));

            if (_regionsTexture != null && RegionsImagePlaceholderPrefab != null)
            {
                GameObject instance = GameObject.Instantiate<GameObject>(RegionsImagePlaceholderPrefab, parent);

                MeshRenderer meshRenderer = instance.GetComponent<MeshRenderer>();
                // Reading .material gives this renderer its own material instance, so the texture
                // set here stays off the prefab's material.
                meshRenderer.material.SetTexture("_MainTex", _regionsTexture);

                _currentRegionsObject = instance;
                // Kept hidden; ApplyColoringRegions shows it only for the selection render.
                _currentRegionsObject.SetActive(false);

                // A null mesh together with RegionsIsVector false sends ApplyColoringRegions down
                // its image branch.
                _regionsMesh = null;
                _linesData.ColoringRegionsAsset = regionsAsset;
                _linesData.RegionsIsVector = false;
            }
        }));
        _loadCoroutines.Add(coroutine);

        yield return coroutine;
    }

    private IEnumerator LoadRegionsVector(string regionsAsset, Transform parent)
    {
        _regionsMesh = null;

        Coroutine coroutine = StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Mesh>(regionsAsset, false, delegate (Mesh mesh)
        {
            if (mesh != null)
            {
                // instantiate the object
                GameObject instance = GameObject.Instantiate<GameObject>(RegionsVectorPlaceholderPrefab, parent);

                MeshFilter meshFilter = instance.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    meshFilter.mesh = mesh;
                }

                // keep a reference
                _currentRegionsObject = instance;
                _currentRegionsObject.SetActive(false);

                // This is the mesh ApplyColoringRegions draws; it stays null if the prefab has no
                // MeshFilter.
                _regionsMesh = meshFilter != null ? meshFilter.mesh : null;

                _linesData.ColoringRegionsAsset = regionsAsset;
                _linesData.RegionsIsVector = true;
            }
        }));
        _loadCoroutines.Add(coroutine);

        yield return coroutine;
    }

    #region Serialization

    /// <summary>
    /// Stores a reference rather than a snapshot, then yields one frame.
    /// </summary>
    public IEnumerator Serialize(ColoringSaveData data)
    {
        data.LinesData = _linesData;

        yield return null;
    }

    /// <summary>
    /// Same path as SetColoringPage, except that it waits for the whole load to finish. Empty asset
    /// names in the save skip that part.
    /// </summary>
    public IEnumerator Deserialize(ColoringSaveData data)
    {
        StopLoadCoroutines();

        // set the coloring page
        Coroutine coroutine = StartCoroutine(SetColoringPageCoroutine(data.LinesData.ColoringLinesAsset, data.LinesData.IsVector, data.LinesData.ColoringRegionsAsset, data.LinesData.RegionsIsVector));
        _loadCoroutines.Add(coroutine);

        yield return coroutine;
    }

    #endregion

}

[System.Serializable]
public class ColoringLinesData
{
    public string ColoringLinesAsset;
    public bool IsVector; // if it's a vector asset or image
    /// <summary>
    /// Deserialize does not pass this flag; LoadLinesImage works it out again from the path prefix.
    /// </summary>
    public bool IsUserCreated; // if it's a user created coloring page or image

    public string ColoringRegionsAsset;
    public bool RegionsIsVector;
}
