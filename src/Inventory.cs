/*
 * Keeps one in-memory catalogue of game content, keyed by item category and id, and fills or
 * empties it one category at a time. Initialization builds only lookup tables: category to loader,
 * to filtered loader, to unloader, and to game section. Nothing is loaded until a caller runs
 * LoadType. Each loader reads its definitions from Managers.DataHub, starts asset loads through
 * Managers.AssetBundleHelperManager as subtasks of a CoroutineJoin, and yields on that join last.
 * The matching unloader releases the loaded assets by name and then drops that category's keys.
 * The getters read whatever the dictionary holds at the moment of the call.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using System.Linq;
using GameTools;
using Red;
#region Inventory Helper Classes

/// <summary>
/// The class uses gameObject, so it lives as a component on a GameObject. LoadPatterns adds a
/// PatternOrganizer to that same object, and every CoroutineJoin here is constructed with this
/// instance as its owner.
/// </summary>
public class Inventory:ManagerBase
{

    /// <summary>
    /// Assigned only by LoadPatterns. Each run of LoadPatterns adds a new PatternOrganizer
    /// component and points this field at the newest one; earlier components stay on the object.
    /// </summary>
    private PatternOrganizer _patterns;

    /// <summary>
    /// Filled by InitializeLoadFunctions. A category missing here makes LoadType(type) throw
    /// KeyNotFoundException. Egg has a section in _itemSections but no entry in this table.
    /// </summary>
    private Dictionary<InvType, InventoryLoadFunction> _loadFunctions = new Dictionary<InvType, InventoryLoadFunction>();
    /// <summary>
    /// Only Mold and MoldModifier are registered here, so only those two honour a set of ids. For
    /// every other category, LoadType(type, ids) falls back to the full loader and ignores the set.
    /// </summary>
    private Dictionary<InvType, InventoryLoadOnlyFunction> _loadOnlyFunctions = new Dictionary<InvType, InventoryLoadOnlyFunction>();
    /// <summary>
    /// Has the same keys as _loadFunctions. UnloadType indexes it directly, so an unregistered
    /// category throws KeyNotFoundException.
    /// </summary>
    private Dictionary<InvType, InventoryUnloadFunction> _unloadFunctions = new Dictionary<InvType, InventoryUnloadFunction>();
    /// <summary>
    /// Fixed at initialization and never changed afterwards. It has one more category than the
    /// loader tables (Egg), so a section lookup can succeed for a type that cannot be loaded.
    /// </summary>
    private Dictionary<InvType, GameSection> _itemSections = new Dictionary<InvType, GameSection>();

    // Inventory that holds all data.
    private Dictionary<InventoryKey, BaseData> _inventory = new Dictionary<InventoryKey, BaseData>();
    /// <summary>
    /// Builds the four tables in a single step and marks the manager Initialized, with one yield
    /// before the coroutine ends. No content is loaded here, so GetItem returns null for every key
    /// until some LoadType enumerator has run and added items.
    /// </summary>
    public override IEnumerator RunInitialization()
    {
        InitializeLoadFunctions();
        InitializeUnloadFunctions();
        LoadItemSections();
        InitState = InitState.Initialized;
        yield return null;
    }

    /// <summary>
    /// Has no setup work of its own and moves the state straight to Complete.
    /// </summary>
    public override IEnumerator RunSetup()
    {
        InitState = InitState.Complete; 
        yield return null;
    }

    public override void OnFullyInitialized()
    {
        base.OnFullyInitialized();
    }

    #region Inventory Control

    /// <summary>
    /// Uses Add without clearing first, unlike the two Initialize methods. It may therefore run
    /// only once per instance; a second call throws ArgumentException at the first category already
    /// present.
    /// </summary>
    void LoadItemSections()
    {
        _itemSections.Add(InvType.AccessoryUI, GameSection.PETS);
        _itemSections.Add(InvType.Book, GameSection.COLORING);
        _itemSections.Add(InvType.Brush, GameSection.COLORING);
        _itemSections.Add(InvType.Color, GameSection.COLORING);
        _itemSections.Add(InvType.Effect, GameSection.COLORING);
        _itemSections.Add(InvType.Egg, GameSection.PETS);
        _itemSections.Add(InvType.Instrument, GameSection.PETS);
        _itemSections.Add(InvType.LineArt, GameSection.COLORING);
        _itemSections.Add(InvType.Mold, GameSection.LAB);
        _itemSections.Add(InvType.MoldModifier, GameSection.LAB);
        _itemSections.Add(InvType.Page, GameSection.COLORING);
        _itemSections.Add(InvType.Pattern, GameSection.COLORING);
        _itemSections.Add(InvType.PetActivity, GameSection.PETS);
        _itemSections.Add(InvType.PetPart, GameSection.PETS);
        _itemSections.Add(InvType.PetTreat, GameSection.PETS);
        _itemSections.Add(InvType.PetTreatFlavor, GameSection.PETS);
        _itemSections.Add(InvType.ShapeObject, GameSection.LEARNING);
        _itemSections.Add(InvType.Stamp, GameSection.COLORING);
        _itemSections.Add(InvType.Sticker, GameSection.COLORING);
        _itemSections.Add(InvType.Tool, GameSection.COLORING);
    }
    /// <summary>
    /// Both tables are cleared before filling, so calling this again rebuilds them rather than
    /// throwing on duplicate keys. Mold and MoldModifier appear in both tables. The method-group
    /// conversion picks the parameterless overload for InventoryLoadFunction and the HashSet
    /// overload for InventoryLoadOnlyFunction, as the two invoke sites show.
    /// </summary>
    public void InitializeLoadFunctions()
    {
        _loadFunctions.Clear();
        _loadFunctions.Add(InvType.Book, LoadBooks);
        _loadFunctions.Add(InvType.Page, LoadPages);
        _loadFunctions.Add(InvType.Tool, LoadTools);
        _loadFunctions.Add(InvType.Brush, LoadBrushes);
        _loadFunctions.Add(InvType.Pattern, LoadPatterns);
        _loadFunctions.Add(InvType.Stamp, LoadStamps);
        _loadFunctions.Add(InvType.Sticker, LoadStickers);
        _loadFunctions.Add(InvType.Color, LoadColors);
        _loadFunctions.Add(InvType.LineArt, LoadLineArt);
        _loadFunctions.Add(InvType.Effect, LoadEffects);
        _loadFunctions.Add(InvType.PetPart, LoadPetParts);
        _loadFunctions.Add(InvType.AccessoryUI, LoadAccessoriesUI);
        _loadFunctions.Add(InvType.Instrument, LoadInstruments);
        _loadFunctions.Add(InvType.PetTreat, LoadPetTreats);
        _loadFunctions.Add(InvType.PetTreatFlavor, LoadPetTreatFlavors);
        _loadFunctions.Add(InvType.PetActivity, LoadPetActivities);
        _loadFunctions.Add(InvType.MoldModifier, LoadMoldModifiers);
        _loadFunctions.Add(InvType.Mold, LoadMolds);
        _loadFunctions.Add(InvType.ShapeObject, LoadShapeObjects);
        _loadOnlyFunctions.Clear();
        _loadOnlyFunctions.Add(InvType.MoldModifier, LoadMoldModifiers);
        _loadOnlyFunctions.Add(InvType.Mold, LoadMolds);
    }
    /// <summary>
    /// Registers the same categories as the loader table, in the same order. Each unloader undoes
    /// the asset loads of its loader and removes that category's keys.
    /// </summary>
    public void InitializeUnloadFunctions()
    {
        _unloadFunctions.Clear();
        _unloadFunctions.Add(InvType.Book, UnloadBooks);
        _unloadFunctions.Add(InvType.Page, UnloadPages);
        _unloadFunctions.Add(InvType.Tool, UnloadTools);
        _unloadFunctions.Add(InvType.Brush, UnloadBrushes);
        _unloadFunctions.Add(InvType.Pattern, UnloadPatterns);
        _unloadFunctions.Add(InvType.Stamp, UnloadStamps);
        _unloadFunctions.Add(InvType.Sticker, UnloadStickers);
        _unloadFunctions.Add(InvType.Color, UnloadColors);
        _unloadFunctions.Add(InvType.LineArt, UnloadLineArt);
        _unloadFunctions.Add(InvType.Effect, UnloadEffects);
        _unloadFunctions.Add(InvType.PetPart, UnloadPetParts);
        _unloadFunctions.Add(InvType.AccessoryUI, UnloadAccessoriesUI);
        _unloadFunctions.Add(InvType.Instrument, UnloadInstruments);
        _unloadFunctions.Add(InvType.PetTreat, UnloadPetTreats);
        _unloadFunctions.Add(InvType.PetTreatFlavor, UnloadPetTreatFlavors);
        _unloadFunctions.Add(InvType.PetActivity, UnloadPetActivities);
        _unloadFunctions.Add(InvType.MoldModifier, UnloadMoldModifiers);
        _unloadFunctions.Add(InvType.Mold, UnloadMolds);
        _unloadFunctions.Add(InvType.ShapeObject, UnloadShapeObjects);
    }
    /// <summary>
    /// Indexes the table directly, so a category without an entry throws KeyNotFoundException
    /// instead of returning a default section.
    /// </summary>
    public GameSection GetSectionOfItem(InvType type)
    {
        return _itemSections[type];
    }
    /// <summary>
    /// Returns the loader's enumerator without running any of it. No data is read and no load
    /// starts until the caller iterates it, for example by starting it as a coroutine.
    /// </summary>
    public IEnumerator LoadType (InvType type)
    {
        return _loadFunctions[type]();
    }
    /// <summary>
    /// An empty set is passed on unchanged, and the filtered loaders treat it as "load everything".
    /// A null set is also passed on, and it throws at onlyLoadIds.Count once the enumerator runs.
    /// The null check on the delegate lets a registered but null entry fall back to the full
    /// loader.
    /// </summary>
    public IEnumerator LoadType(InvType type, HashSet<string> onlyLoadIds)
    {
        InventoryLoadOnlyFunction loadOnlyFunction;
        if (_loadOnlyFunctions.TryGetValue(type, out loadOnlyFunction) && loadOnlyFunction != null)
        {
            return loadOnlyFunction(onlyLoadIds);
        }
        else
        {
            return LoadType(type);
        }
    }
    /// <summary>
    /// Runs synchronously, unlike loading. Each unloader releases an item's assets before removing
    /// its key, so a throw partway through leaves that key and all later keys of the category in
    /// place.
    /// </summary>
    public void UnloadType(InvType type)
    {
        _unloadFunctions[type]();
    }
    public void UnloadAll()
    {

    }
    /// <summary>
    /// Casts with as, so a stored item of another class comes back as null rather than throwing
    /// InvalidCastException.
    /// </summary>
    public T GetItem<T>(InvType type, string id, bool addIfNotFound = false) where T: BaseData
    {
        return GetItem(type, id, addIfNotFound) as T;
    }
    /// <summary>
    /// Builds a fresh InventoryKey from the category and id and looks it up. TryGetValue leaves
    /// item null on a miss, so unknown ids and categories that are not loaded both return null.
    /// </summary>
    public BaseData GetItem(InvType type, string id, bool addIfNotFound = false)
    {
        InventoryKey key = new InventoryKey(type, id);
        BaseData item = null;
        _inventory.TryGetValue(key, out item);
        return item;
    }
    /// <summary>
    /// Scans every key of the whole inventory, not only one category, so the cost grows with all
    /// loaded content. Results follow dictionary enumeration order and are not sorted. An entry
    /// whose stored class isn't T becomes a null element instead of being skipped.
    /// </summary>
    public T[] GetItemList<T>(InvType type) where T: BaseData
    {
        List<T> itemList = new List<T>();
        foreach (InventoryKey key in _inventory.Keys)
        {
            if (key.InvType == type)
            {
                itemList.Add(_inventory[key] as T);
            }
        }
        return itemList.ToArray();
    }
    /// <summary>
    /// The &amp;&amp; short-circuits, so UnlocksManager.IsUnlocked is asked only about keys already
    /// in the requested category. Items that are unlocked but not loaded never appear, because only
    /// loaded keys are walked.
    /// </summary>
    public T[] GetUnlockedItemList<T>(InvType type) where T: BaseData
    {
        List<T> itemList = new List<T>();
        foreach (InventoryKey key in _inventory.Keys)
        {
            if (key.InvType == type && Managers.UnlocksManager.IsUnlocked(type, key.ID))
            {
                itemList.Add(_inventory[key] as T);
            }
        }
        return itemList.ToArray();
    }
    /// <summary>
    /// Keys are copied to a list first, because removing from _inventory while enumerating its Keys
    /// would throw InvalidOperationException. This drops entries without releasing any assets; the
    /// Unload functions do both.
    /// </summary>
    public void RemoveItemType(InvType type)
    {
        List<InventoryKey> typeKeys = GetInventoryKeyList(type);
        foreach (InventoryKey key in typeKeys)
        {
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Returns a new list, so callers may remove keys from _inventory while walking it. The list is
    /// empty when nothing of that category is loaded.
    /// </summary>
    private List<InventoryKey> GetInventoryKeyList(InvType type)
    {
        List<InventoryKey> removeList = new List<InventoryKey>();
        foreach (InventoryKey key in _inventory.Keys)
        {
            if (key.InvType == type)
            {
                removeList.Add(key);
            }
        }
        return removeList;
    }
    /// <summary>
    /// Keys on item.Id, so the Id must already be set when this runs. The indexer overwrites: a
    /// second item with the same category and id replaces the first without error, and the replaced
    /// item's assets are no longer reachable through the inventory.
    /// </summary>
    private void AddItem(InvType type, BaseData item)
    {
        InventoryKey key = new InventoryKey(type, item.Id);
        _inventory[key] = item;
    }
    /// <summary>
    /// A null or empty name starts no subtask, so the callback never runs and the caller's field
    /// stays null. A failed load logs a warning and also skips the callback. Either way the join
    /// has nothing to wait for from this call.
    /// </summary>
    private void LoadPrefabForData (string assetName, BaseData data, CoroutineJoin coroutineJoin, Action<GameObject> successCallback)
    {
        if (!string.IsNullOrEmpty(assetName))
        {
            coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(assetName, false, (GameObject gameObj) => {
                if (gameObj != null)
                {
                    if (successCallback != null)
                    {
                        successCallback(gameObj);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Could not find Prefab: '{0}', for Inventory data: '{1}, id = {2}'.", assetName, data.GetType().ToString(), data.Id);
                }
            }));
        }
    }
    /// <summary>
    /// Wraps the whole texture in a new Sprite with a centred pivot: a 256x128 texture gives
    /// Rect(0,0,256,128) and pivot (0.5,0.5). Each successful call creates its own Sprite. The
    /// sprite's texture name is what the unloaders later pass back to the asset map.
    /// </summary>
    public void LoadSpriteForData(string assetName, BaseData data, CoroutineJoin coroutineJoin, Action<Sprite> successCallback)
    {
        if (!string.IsNullOrEmpty(assetName))
        {
            coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(assetName, false, (Texture2D tex) => {
                if (tex != null)
                {
                    // The rect always covers the full texture, so atlas-style sub-regions are not
                    // supported by this path.
                    Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    if (successCallback != null)
                    {
                        successCallback(sprite);
                    }

                }
                else
                {
                    Debug.LogWarningFormat("Could not find Sprite Texture: '{0}', for Inventory data: '{1}, id = {2}'.", assetName, data.GetType().ToString(), data.Id);
                }
            }));
        }
    }
    /// <summary>
    /// Same contract as the sprite variant, except the Texture2D is handed over unchanged with no
    /// Sprite wrapper.
    /// </summary>
    private void LoadTextureForData(string assetName, BaseData data, CoroutineJoin coroutineJoin, Action<Texture2D> successCallback)
    {
        if (!string.IsNullOrEmpty(assetName))
        {
            coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(assetName, false, (Texture2D tex) => {
                if (tex != null)
                {
                    if (successCallback != null)
                    {
                        successCallback(tex);
                    }

                }
                else
                {
                    Debug.LogWarningFormat("Could not find Texture: '{0}', for Inventory data: '{1}, id = {2}'.", assetName, data.GetType().ToString(), data.Id);
                }
            }));
        }
    }
    /// <summary>
    /// Same contract for AudioItem assets. Only instruments use it, for their sound.
    /// </summary>
    private void LoadAudioForData(string assetName, BaseData data, CoroutineJoin coroutineJoin, Action<AudioItem> successCallback)
    {
        if (!string.IsNullOrEmpty(assetName))
        {
            coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<AudioItem>(assetName, false, (AudioItem audio) => {
                if (audio != null)
                {
                    if (successCallback != null)
                    {
                        successCallback(audio);
                    }

                }
                else
                {
                    Debug.LogWarningFormat("Could not find Auddio Item: '{0}', for Inventory data: '{1}, id = {2}'.", assetName, data.GetType().ToString(), data.Id);
                }
            }));
        }
    }
    #endregion

    #region Load Functions

    /// <summary>
    /// Colors carry no assets, so each entry is added straight from the data. The coroutine ends on
    /// its first step and never yields.
    /// </summary>
    IEnumerator LoadColors()
    {
        ColorsData colorData = Managers.DataHub.GetData<ColorsData>();
        if (colorData == null)
        {
            Debug.LogError("Colors Data is not found.");
            yield break;
        }

        for (int i = 0; i < colorData.Colors.Count; i++)
        {
            AddItem(InvType.Color, colorData.Colors[i]);
        }
    }
    /// <summary>
    /// Colors loaded no assets, so removing the keys is the whole unload.
    /// </summary>
    void UnloadColors()
    {
        RemoveItemType(InvType.Color);
    }


    IEnumerator LoadPatterns()
    {
        // The component is added and initialized before the data check, so even a missing
        // PatternsData leaves a new PatternOrganizer on the object. Initialize must run before
        // PatternTemplates is read below.
        _patterns = gameObject.AddComponent<PatternOrganizer>();
        _patterns.Initialize();

        // now create a pattern item for each that we have in default patterns.
        PatternsData defaultPatterns = Managers.DataHub.GetData<PatternsData>();
        if (defaultPatterns == null)
        {
            Debug.LogError("Patterns Data is not found.");
            yield break;
        }

        CoroutineJoin coroutineJoin = new CoroutineJoin(this);
        for (int i = 0; i < defaultPatterns.Patterns.Count; i++)
        {
            // A pattern whose RoughPatternId has no template is skipped with a warning and never
            // reaches the inventory.
            if (!_patterns.PatternTemplates.ContainsKey(defaultPatterns.Patterns[i].RoughPatternId))
            {
                Debug.LogWarning("There is no template: " + defaultPatterns.Patterns[i].RoughPatternId + " for the pattern: " + defaultPatterns.Patterns[i].Id);
            }
            else
            {
                // CreatePatternAsync may report null. Only non-null patterns are added, each keyed
                // by its own Id.
                coroutineJoin.StartSubtask(_patterns.CreatePatternAsync(defaultPatterns.Patterns[i], (PatternItem pat) => {
                    if (pat != null)
                    {
                        AddItem(InvType.Pattern, pat);
                    }
                }));
            }
        }
        // Yielded last, so this coroutine ends only after the join's wait, once every pattern
        // callback has had its chance to add.
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Releases up to three textures per pattern: template, thumbnail texture and gradient. Each is
    /// released by the asset's own name, and any null one is skipped.
    /// </summary>
    void UnloadPatterns()
    {
        List<InventoryKey> removeList = GetInventoryKeyList(InvType.Pattern);

        foreach (InventoryKey key in removeList)
        {
            // A Pattern key always holds what LoadPatterns added; a non-PatternItem there would
            // make item null and the next line throw.
            PatternItem item = _inventory[key] as PatternItem;
            if (item.TemplateImage != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.TemplateImage.name);
            }
            if (item.Thumbnail != null && item.Thumbnail.texture != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Thumbnail.texture.name);
            }
            if (item.GradientImage != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.GradientImage.name);
            }
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Each tool's prefab name is its Asset with an "Icon_" prefix; for example, Asset "Pencil"
    /// loads "Icon_Pencil". A tool is added only when its prefab loads, so a missing prefab leaves
    /// the tool out of the inventory entirely.
    /// </summary>
    IEnumerator LoadTools()
    {
        ToolsData toolsData = Managers.DataHub.GetData<ToolsData>();
        if (toolsData == null)
        {
            Debug.LogError("Tools Data is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        for (var i = 0; i < toolsData.Tools.Count; i++)
        {
            // Declared inside the loop body, so each callback captures its own toolData rather
            // than the value from the last iteration.
            ToolData toolData = toolsData.Tools[i];
            coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>("Icon_" + toolData.Asset, false, (GameObject result) =>
            {
                if (result != null)
                {
                    ToolItem item = new ToolItem(toolData, result);
                    AddItem(InvType.Tool, item);
                }
            }));
        }
        yield return coroutineJoin.WaitForAll();
    }
    void UnloadTools()
    {
        List<InventoryKey> removeList = GetInventoryKeyList(InvType.Tool);
        foreach (InventoryKey key in removeList)
        {
            if (key.InvType == InvType.Tool)
            {
                ToolItem item = _inventory[key] as ToolItem;
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.Prefab.name);
                _inventory.Remove(key);
            }
        }
    }
    /// <summary>
    /// Each sticker is added before its sprites arrive, so a sticker whose image fails still sits
    /// in the inventory with null sprites. Two loads start per sticker: the Asset name and the same
    /// name with "_Icon" appended, for example "Star" and "Star_Icon".
    /// </summary>
    IEnumerator LoadStickers()
    {
        StickersData stickersData = Managers.DataHub.GetData<StickersData>();
        if (stickersData == null)
        {
            Debug.LogError("Sticker Data is not found.");
            yield break;
        }

        CoroutineJoin coroutineJoin = new CoroutineJoin(this);
        for (int i = 0; i < stickersData.Stickers.Count; i++)
        {
            StickerData stickerData = stickersData.Stickers[i];
            StickerItem item = new StickerItem(stickerData);
 
            AddItem(InvType.Sticker, item);
            // start loading n assigning the image

            LoadSpriteForData(stickerData.Asset, stickerData, coroutineJoin, (Sprite sprite) => {
                // The main image doubles as the thumbnail, so both fields point at one Sprite.
                item.Sticker = sprite;
                item.Thumb = sprite;
            });

            LoadSpriteForData(stickerData.Asset + "_Icon", stickerData, coroutineJoin, (Sprite sprite) => {
                item.StickerIcon = sprite;
            });
        }     
        yield return coroutineJoin.WaitForAll();
    }
    void UnloadStickers()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.Sticker);

        foreach (InventoryKey key in removeKeyList)
        {
            StickerItem item = _inventory[key] as StickerItem;
            // This unloads by item.Name and Name + "_Icon", the names the load used
            // (stickerData.Asset and Asset + "_Icon").
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Name);
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Name + "_Icon");
            _inventory.Remove(key);
        }
    }

   /// <summary>
   /// Groups form the outer loop and every line art entry the inner one, so the work is groups
   /// times entries checks. An entry listed in two groups starts two loads of the same asset. Each
   /// success builds a StickerItem carrying that group's id.
   /// </summary>
   IEnumerator LoadLineArt()
    {
        var lineArtData = Managers.DataHub.GetData<LineArtData>();
        if (lineArtData == null)
        {
            Debug.LogError("LineArt Data is not found.");
            yield break;
        }
        var coroutineJoin = new CoroutineJoin(this);
        //Every group
        for(int j = 0; j < lineArtData.Groups.Count;j++)
        {
            var group = lineArtData.Groups[j];
            for(int i = 0; i < lineArtData.LineArt.Count; i++)
            {
                var sticker = lineArtData.LineArt[i];
                // Matches against the entry's own list of group ids, so an entry with no groups is
                // never loaded.
                if(sticker.Groups.Contains(group.Id))
                {
                    coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(sticker.Asset, false, (tex) =>
                    {
                        if (tex != null)
                        {
                            Sprite stickerSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                            // The item is created only after its texture arrives, so a failed
                            // texture leaves nothing in the inventory for that group and entry
                            // pairing.
                            StickerItem item = new StickerItem(group.Id, sticker, stickerSprite);
                            AddItem(InvType.LineArt, item);
                        }
                        else
                        {
                            Debug.LogWarning("Could not find Sprite for LineArt" + sticker.Asset);
                        }
                    }));
                }
            }
        }
        yield return coroutineJoin.WaitForAll();
    }

    /// <summary>
    /// Releases one texture per line art key, by item.Name, then drops the key.
    /// </summary>
    void UnloadLineArt()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.LineArt);

        foreach (InventoryKey key in removeKeyList)
        {
            StickerItem item = _inventory[key] as StickerItem;
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Name);

            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Creates the item first and starts up to three asset loads in parallel. It hands the item to
    /// finished after the wait even when every load failed; failed fields stay null and are logged
    /// as errors. finished is invoked without a null check, so every caller must supply one.
    /// </summary>
    IEnumerator CreateEffectFromDataAsync(EffectData data, Action<EffectItem> finished)
    {
        EffectItem item = new EffectItem(data.Id, data.BrushId, data.FollowEffectKillDelay);

        var coroutines = new CoroutineJoin(this);
        if (!string.IsNullOrEmpty(data.SpawnEffect))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(data.SpawnEffect, false, (go) => {
                if (go != null)
                {
                    item.SpawnEffect = go;
                }
                else
                {
                    Debug.LogError("Effect Spawn Effect not found: " + data.SpawnEffect);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.FollowEffect))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(data.FollowEffect, false, (go) => {
                if (go != null)
                {
                    item.FollowEffect = go;
                }
                else
                {
                    Debug.LogError("Effect Follow Effect not found: " + data.FollowEffect);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.Thumb))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(data.Thumb, false, (tex) => {
                if (tex != null)
                {
                    // The thumbnail is wrapped like LoadSpriteForData does: full texture rect and
                    // centred pivot.
                    Sprite stickerSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    item.Thumb = stickerSprite;
                }
                else
                {
                    Debug.LogError("Effect Thumb not found: " + data.Thumb);
                }
            }));
        }
        yield return coroutines.WaitForAll();

        finished(item);
    }
    /// <summary>
    /// Each effect runs its own join, and the effect is added when that inner join completes.
    /// Effects therefore enter the inventory one by one, while the outer join waits for all of
    /// them.
    /// </summary>
    IEnumerator LoadEffects()
    {
        EffectsData effectContainer = Managers.DataHub.GetData<EffectsData>();
        if (effectContainer == null)
        {
            Debug.LogError("Effects Data is not found.");
            yield break;
        }

        var coroutines = new CoroutineJoin(this);
        for (int i = 0; i < effectContainer.Effects.Count; i++)
        {
            EffectData data = effectContainer.Effects[i];
            coroutines.StartSubtask(CreateEffectFromDataAsync(data, (EffectItem item) => {

                if (item != null)
                {
                    AddItem(InvType.Effect, item);
                }
            }));
        }
        yield return coroutines.WaitForAll();
    }
    /// <summary>
    /// Releases the spawn and follow prefabs and the thumbnail texture. Each is checked for null,
    /// because CreateEffectFromDataAsync adds effects even when their assets failed.
    /// </summary>
    void UnloadEffects()
    {
        List<InventoryKey> removeList = GetInventoryKeyList(InvType.Effect);
        foreach (InventoryKey key in removeList)
        {
            EffectItem item = _inventory[key] as EffectItem;
            if (item.SpawnEffect != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.SpawnEffect.name);
            }
            if (item.FollowEffect != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.FollowEffect.name);
            }
            if (item.Thumb != null && item.Thumb.texture != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Thumb.texture.name);
            }
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// A stamp is added only when its sprite loads. The item keeps the asset name, which
    /// UnloadStamps passes back to release the texture.
    /// </summary>
    IEnumerator LoadStamps()
    {
        StampsData stampsData = Managers.DataHub.GetData<StampsData>();
        if (stampsData == null)
        {
            Debug.LogError("Stamps Data is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        for (var i = 0; i < stampsData.Stamps.Count; i++)
        {
            StampData stampData = stampsData.Stamps[i];
            coroutineJoin.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(stampData.Asset, false, (tex) =>
            {
                if (tex != null)
                {
                    Sprite stampSprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    StampItem item = new StampItem(stampData.Id, stampData.Asset, stampSprite);
                    AddItem(InvType.Stamp, item);
                }
                else
                {
                    Debug.LogWarning("Could not find Sprite for Stamp: " + stampData.Asset);
                }
            }));
        }
        yield return coroutineJoin.WaitForAll();
    }
    void UnloadStamps()
    {
        List<InventoryKey> removeList = GetInventoryKeyList(InvType.Stamp);

        foreach (InventoryKey invKey in removeList)
        {
            StampItem item = _inventory[invKey] as StampItem;
            // The name passed here is item.Name, the asset name the load used without any
            // prefix.
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Name);
            _inventory.Remove(invKey);
        }
    }

    /// <summary>
    /// Asset fields may hold paths, and Path.GetFileName keeps only the last segment; for example,
    /// "Brushes/Soft/Tip01" loads "Tip01". Up to six loads run at once, and each failure leaves its
    /// field null with a warning.
    /// </summary>
    public IEnumerator CreateBrushFromDataAsync(BrushData data, Action<BrushItem> _finished)
    {
        var item = new BrushItem();

        var coroutines = new CoroutineJoin(this);
        if (!string.IsNullOrEmpty(data.BrushMaterial))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Material>(Path.GetFileName(data.BrushMaterial), false, (mat) => {
                if (mat != null)
                {
                    item.BrushMaterial = mat;
                }
                else
                {
                    Debug.LogWarning("Could not load Brush Material: " + data.BrushMaterial);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.BrushMesh))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<GameObject>(Path.GetFileName(data.BrushMesh), false, (go) => {
                if (go != null)
                {
                    // The mesh is taken from the prefab's MeshFilter.sharedMesh. A prefab without
                    // a MeshFilter gets a warning and leaves BrushMesh null.
                    MeshFilter meshFilter = go.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        item.BrushMesh = meshFilter.sharedMesh;
                        // The prefab name is stored because the item keeps only the Mesh, not the
                        // GameObject. UnloadBrushes needs this name to release the prefab that was
                        // actually loaded.
                        item.BrushMeshPrefabName = Path.GetFileName(data.BrushMesh);
                    }
                    else
                    {
                        Debug.LogWarning("Could not load Brush Mesh Mesh Filter from GameObject: " + data.BrushMesh);
                    }
                }
                else
                {
                    Debug.LogWarning("Could not load Brush Mesh Game Object: " + data.BrushMesh);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.Tip))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(Path.GetFileName(data.Tip), false, (tex) => {
                if (tex != null)
                {
                    item.Tip = tex;
                }
                else
                {
                    Debug.LogWarning("Could not load Tip Texture: " + data.Tip);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.Pattern))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(Path.GetFileName(data.Pattern), false, (tex) => {
                if (tex != null)
                {
                    item.Pattern = tex;
                }
                else
                {
                    Debug.LogWarning("Could not load Pattern Texture: " + data.Pattern);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.ExtraImage))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(Path.GetFileName(data.ExtraImage), false, (tex) => {
                if (tex != null)
                {
                    item.ExtraImage = tex;
                }
                else
                {
                    Debug.LogWarning("Could not load Extra image Texture: " + data.ExtraImage);
                }
            }));
        }
        if (!string.IsNullOrEmpty(data.StrokeMaterial))
        {
            coroutines.StartSubtask(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Material>(Path.GetFileName(data.StrokeMaterial), false, (mat) => {
                if (mat != null)
                {
                    item.StrokeMaterial = mat;
                }
                else
                {
                    Debug.LogWarning("Could not load Stroke Material: " + data.StrokeMaterial);
                }
            }));
        }
        yield return coroutines.WaitForAll();
        // The scalar settings, Id included, are copied only after the wait. AddItem in LoadBrushes
        // keys on Id, so Id has to be set before _finished runs.
        item.Id = data.Id;
        item.Size = data.Size;
        item.Spacing = data.Spacing;
        item.AlphaMultiplier = data.AlphaMultiplier;
        item.PatternScale = data.PatternScale;
        item.TaperLength = data.TaperLength;
        // The data stores the taper ease as a number. An enum cast keeps that value as is, so a
        // number outside EaseType's members passes through unchanged.
        item.TaperEaseType = (EaseType)data.TaperEaseType;
        item.Rotation = data.Rotation;
        item.StrokeOpacity = data.StrokeOpacity;
        item.ExtraDotDabs = data.ExtraDotDabs;

        _finished(item);
    }

    /// <summary>
    /// Each brush is added as soon as its own loads settle; the outer join waits for all of them.
    /// </summary>
    IEnumerator LoadBrushes()
    {
        BrushesData brushesData = Managers.DataHub.GetData<BrushesData>();
        if (brushesData == null)
        {
            Debug.LogError("Brushes Data is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        for (var i = 0; i < brushesData.Brushes.Count; i++)
        {
            BrushData brushData = brushesData.Brushes[i];
            coroutineJoin.StartSubtask(CreateBrushFromDataAsync(brushData, (item) => {

                if (item != null)
                {
                    AddItem(InvType.Brush, item);
                }
            }));
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Each asset is checked before release, because CreateBrushFromDataAsync delivers brushes
    /// whose loads failed.
    /// </summary>
    void UnloadBrushes()
    {
        List<InventoryKey> removeList = GetInventoryKeyList(InvType.Brush);

        // Clean Brushes
        foreach (InventoryKey key in removeList)
        {
            BrushItem item = _inventory[key] as BrushItem;
            if (item.BrushMaterial != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Material>(item.BrushMaterial.name);
            }
            // The mesh prefab is released through the stored name rather than through the Mesh,
            // since the loaded asset was the prefab.
            if (!string.IsNullOrEmpty(item.BrushMeshPrefabName))
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.BrushMeshPrefabName);
            }
            if (item.Tip != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Tip.name);
            }
            if (item.Pattern != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Pattern.name);
            }
            if (item.ExtraImage != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.ExtraImage.name);
            }
            if (item.StrokeMaterial != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Material>(item.StrokeMaterial.name);
            }
            _inventory.Remove(key);
        }

    }
    IEnumerator LoadPages()
    {
        yield break;
    }
    void UnloadPages()
    {

    }
    IEnumerator LoadBooks()
    {
        yield break;
    }
    void UnloadBooks()
    {

    }
    /// <summary>
    /// Loads the base body prefab named by BaseAssetId, plus one prefab per PartList entry. Parts
    /// enter the inventory only when their prefab loads. The base part's id is the asset id itself,
    /// and its type is fixed to BASE.
    /// </summary>
    IEnumerator LoadPetParts()
    {
        PetOptionsData petOptions = Managers.DataHub.GetData<PetOptionsData>();
        if (petOptions == null)
        {
            Debug.LogError("PetOptionsData is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        LoadPrefabForData(petOptions.BaseAssetId, petOptions, coroutineJoin, (gameObj) => {
            PetPartItem item = new PetPartItem(petOptions.BaseAssetId, PetPartType.BASE, gameObj);
            AddItem(InvType.PetPart, item);
        });
        // foreach gives each iteration its own partData, so every callback builds its item from
        // the matching entry.
        foreach (PetPartData partData in petOptions.PartList)
        {
            LoadPrefabForData(partData.PrefabId, partData, coroutineJoin, (gameObj) => {
                PetPartItem item = new PetPartItem(partData.Id, partData.Type, gameObj);
                AddItem(InvType.PetPart, item);
            });
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Releases each part's prefab by its name and then drops the key.
    /// </summary>
    void UnloadPetParts()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.PetPart);

        foreach (InventoryKey key in removeKeyList)
        {
            PetPartItem item = _inventory[key] as PetPartItem;
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.PartPrefab.name);
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Each accessory is added at once, and then its icon and shadow start loading. For example,
    /// Icon "Hat01" loads "Hat01" and "Hat01_Shadow". Until the join finishes, or if a load fails,
    /// Icon or Shadow is null.
    /// </summary>
    IEnumerator LoadAccessoriesUI()
    {
        AccessoriesData accessoriesData = Managers.DataHub.GetData<AccessoriesData>();
        if (accessoriesData == null)
        {
            Debug.LogError("AccessoriesData is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        foreach (AccessoryData accessoryData in accessoriesData.Accessories)
        {
            var item = new AccessoryUIItem(accessoryData.Id, accessoryData.Type);
            AddItem(InvType.AccessoryUI, item);

            LoadSpriteForData(accessoryData.Icon, accessoryData, coroutineJoin, (sprite) => {
                item.Icon = sprite;
            });

            LoadSpriteForData(accessoryData.Icon + "_Shadow", accessoryData, coroutineJoin, (sprite) => {
                item.Shadow = sprite;
            });
        }
        yield return coroutineJoin.WaitForAll();
    }
    void UnloadAccessoriesUI()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.AccessoryUI);

        foreach (InventoryKey key in removeKeyList)
        {
            AccessoryUIItem item = _inventory[key] as AccessoryUIItem;
            // Only the icon texture is released here. Icon must not be null at this point, or
            // reading its texture throws.
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon.texture.name);
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Three assets load per instrument, named from two fields. The sprite is InstrumentId plus
    /// "_Sprite", the prefab is InstrumentId itself, and the audio comes from Audio. An empty Audio
    /// starts no load and leaves InstrumentAudio null, which UnloadInstruments checks for.
    /// </summary>
    IEnumerator LoadInstruments()
    {
        var instrumentsData = Managers.DataHub.GetData<InstrumentsData>();
        if (instrumentsData == null)
        {
            Debug.LogError("InstrumentsData is not found.");
            yield break;
        }
        var coroutineJoin = new CoroutineJoin(this);
        foreach(InstrumentData instrumentData in instrumentsData.Instruments)
        {
            var item = new InstrumentItem(instrumentData.Id);
            AddItem(InvType.Instrument, item);
            LoadSpriteForData(instrumentData.InstrumentId + "_Sprite", instrumentData, coroutineJoin, (sprite) => {
                item.Icon = sprite;
            });
            LoadPrefabForData(instrumentData.InstrumentId, instrumentData, coroutineJoin, (gameObj) => {
                item.InstrumentPrefab = gameObj;
            });
            LoadAudioForData(instrumentData.Audio, instrumentData, coroutineJoin, (audioItem) => {
                item.InstrumentAudio = audioItem;
            });
        }
        yield return coroutineJoin.WaitForAll();
    }
    void UnloadInstruments()
    {
        var removeKeyList = GetInventoryKeyList(InvType.Instrument);
        foreach (InventoryKey key in removeKeyList)
        {
            InstrumentItem item = _inventory[key] as InstrumentItem;
            // The icon and prefab are released without null checks. If either failed to load,
            // this line or the next ones throw and the key stays in the inventory.
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon.texture.name);
            if (item.InstrumentAudio != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<AudioItem>(item.InstrumentAudio.name);
            }
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.InstrumentPrefab.name);
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Each treat gets its own subtask, which loads all of its assets before the treat is added. A
    /// treat enters the inventory only after every one of its loads has settled.
    /// </summary>
    IEnumerator LoadPetTreats()
    {
        var dataContainer = Managers.DataHub.GetData<PetTreatsData>();
        if (dataContainer == null)
        {
            Debug.LogError("PetTreatsData is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        foreach (PetTreatData treatData in dataContainer.Treats)
        {
            coroutineJoin.StartSubtask(CreatePetTreatItem(treatData, (PetTreatItem item) => {
                if (item != null)
                {
                    AddItem(InvType.PetTreat, item);
                }
            }));
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Whenever finishedCallback is set, the item is reported, even if some assets failed; those
    /// fields stay null.
    /// </summary>
    IEnumerator CreatePetTreatItem(PetTreatData treatData, Action<PetTreatItem> finishedCallback)
    {
        var item = new PetTreatItem(treatData.Id);
        var coroutineJoin = new CoroutineJoin(this);
        LoadSpriteForData(treatData.Icon, treatData, coroutineJoin, (sprite) => {
            item.Icon = sprite;
        });
        LoadSpriteForData(treatData.Thumbnail, treatData, coroutineJoin, (sprite) => {
            item.Thumbnail = sprite;
        });
        LoadPrefabForData(treatData.TreatPrefab, treatData, coroutineJoin, (gameObj) => {
            item.TreatPrefab = gameObj;
            // Writes the treat's id into the PetTreat component of the loaded prefab asset itself.
            // Objects instantiated from it afterwards carry that id.
            PetTreat treatComponent = item.TreatPrefab.GetComponent<PetTreat>();
            if (treatComponent != null)
            {
                treatComponent.TypeId = item.Id;
            }
        });
        yield return coroutineJoin.WaitForAll();
        if (finishedCallback != null)
        {
            finishedCallback(item);
        }
    }
    /// <summary>
    /// Icon and TreatPrefab are both read without checks. If either is null, the loop throws and
    /// the remaining treats stay in the inventory.
    /// </summary>
    void UnloadPetTreats()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.PetTreat);

        foreach (InventoryKey key in removeKeyList)
        {
            PetTreatItem item = _inventory[key] as PetTreatItem;
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon.texture.name);
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.TreatPrefab.name);
            _inventory.Remove(key);
        }
    }
    /// <summary>
    /// Reads the same PetTreatsData as LoadPetTreats, but walks its Flavors list instead of Treats.
    /// </summary>
    IEnumerator LoadPetTreatFlavors()
    {
        var dataContainer = Managers.DataHub.GetData<PetTreatsData>();
        if (dataContainer == null)
        {
            Debug.LogError("PetTreatsData is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        foreach (PetTreatFlavorData treatFlavorData in dataContainer.Flavors)
        {
            coroutineJoin.StartSubtask(CreatePetTreatFlavorItem(treatFlavorData, (PetTreatFlavorItem item) => {
                if (item != null)
                {
                    AddItem(InvType.PetTreatFlavor, item);
                }
            }));
        }
        yield return coroutineJoin.WaitForAll();
    }
    IEnumerator CreatePetTreatFlavorItem(PetTreatFlavorData flavorData, Action<PetTreatFlavorItem> finishedCallback)
    {
        // A "#" is prepended because TryParseHtmlString expects HTML colour notation, so data
        // "FF8800" is parsed as "#FF8800". The returned bool is not checked for any of the three
        // colours.
        Color baseColor = Color.white;
        ColorUtility.TryParseHtmlString("#" + flavorData.BaseColor, out baseColor);
        Color accentColor = Color.white;
        ColorUtility.TryParseHtmlString("#" + flavorData.AccentColor, out accentColor);
        Color shadeColor = Color.white;
        ColorUtility.TryParseHtmlString("#" + flavorData.ShadeColor, out shadeColor);

        var item = new PetTreatFlavorItem(flavorData.Id, baseColor, accentColor, shadeColor);

        // Six assets load in parallel, and an empty name skips that one. Particle is loaded here
        // but is not among the assets UnloadPetTreatFlavors releases.
        var coroutineJoin = new CoroutineJoin(this);
        LoadSpriteForData(flavorData.Icon, flavorData, coroutineJoin, (sprite) => {
            item.Icon = sprite;
        });
        LoadSpriteForData(flavorData.Icon2, flavorData, coroutineJoin, (sprite) => {
            item.Icon2 = sprite;
        });
        LoadSpriteForData(flavorData.Background, flavorData, coroutineJoin, (sprite) => {
            item.Background = sprite;
        });
        LoadSpriteForData(flavorData.Particle, flavorData, coroutineJoin, (sprite) => {
            item.Particle = sprite;
        });
        LoadTextureForData(flavorData.TreatTexture, flavorData, coroutineJoin, (tex) => {
            item.TreatTexture = tex;
        });
        LoadPrefabForData(flavorData.EffectsPrefab, flavorData, coroutineJoin, (gameObj) => {
            item.EffectsPrefab = gameObj;
        });
        yield return coroutineJoin.WaitForAll();
        if (finishedCallback != null)
        {
            finishedCallback(item);
        }
    }
    void UnloadPetTreatFlavors()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.PetTreatFlavor);

        foreach (InventoryKey key in removeKeyList)
        {
            PetTreatFlavorItem item = _inventory[key] as PetTreatFlavorItem;
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon.texture.name);
            // Icon is assumed to be loaded. The other flavor assets are checked for null.
            if (item.Icon2 != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon2.texture.name);
            }
            if (item.Background != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Background.texture.name);
            }
            if (item.TreatTexture != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.TreatTexture.name);
            }
            if (item.EffectsPrefab != null)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.EffectsPrefab.name);
            }
            _inventory.Remove(key);
        }
    }

    /// <summary>
    /// Activities are added before their icons arrive. The colour is parsed like flavour colours,
    /// and the stored activity type number is cast straight to PetActivityType.
    /// </summary>
    IEnumerator LoadPetActivities()
    {
        PetActivitiesData dataContainer = Managers.DataHub.GetData<PetActivitiesData>();
        if (dataContainer == null)
        {
            Debug.LogError("PetActivitiesData is not found.");
            yield break;
        }

        var coroutineJoin = new CoroutineJoin(this);
        foreach (PetActivityData petActivityData in dataContainer.Activities)
        {
            Color itemColor = Color.black;
            // Data "00FF00" becomes "#00FF00" before parsing.
            ColorUtility.TryParseHtmlString("#" + petActivityData.Color, out itemColor);

            var item = new PetActivityItem(petActivityData.Id, (PetActivityType)petActivityData.PetActivityType, itemColor);
            AddItem(InvType.PetActivity, item);
            LoadSpriteForData(petActivityData.Icon, petActivityData, coroutineJoin, (sprite) => {
                item.Icon = sprite;
            });
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Icon is read without a check. A failed or missing icon makes this throw and stops the loop,
    /// leaving the remaining activities in place.
    /// </summary>
    void UnloadPetActivities()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.PetActivity);

        foreach (InventoryKey key in removeKeyList)
        {
            PetActivityItem item = _inventory[key] as PetActivityItem;
            Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon.texture.name);
            _inventory.Remove(key);
        }
    }

    /// <summary>
    /// Passes an empty set to the filtered overload, which reads it as "load everything". When this
    /// runs as a Unity coroutine, yielding the nested enumerator finishes it before this one ends.
    /// </summary>
    IEnumerator LoadMoldModifiers()
    {
        yield return LoadMoldModifiers(new HashSet<string>());
    }
    IEnumerator LoadMoldModifiers(HashSet<string> onlyLoadIds)
    {
        var moldsData = Managers.DataHub.GetData<MoldsData>();
        if (moldsData == null)
        {
            Debug.LogError("MoldsData is not found.");
            yield break;
        }
        var coroutineJoin = new CoroutineJoin(this);
        foreach (MoldModifierData moldModData in moldsData.MoldModifiers)
        {

            // An empty set loads every modifier; otherwise only ids in the set load. For example,
            // {"a"} loads only modifier "a". Ids in the set that match no modifier are ignored.
            if (onlyLoadIds.Count == 0 || onlyLoadIds.Contains(moldModData.Id))
            {
                var item = new MoldModifierItem(moldModData.Id, moldModData.Name);
                // Added before its four assets; the fields fill in as each load succeeds.
                AddItem(InvType.MoldModifier, item);
                LoadSpriteForData(moldModData.Icon, moldModData, coroutineJoin, (sprite) => {
                    item.Icon = sprite;
                });
                LoadPrefabForData(moldModData.Item, moldModData, coroutineJoin, (prefab) => {
                    item.ItemPrefab = prefab;
                });
                LoadPrefabForData(moldModData.TankFX, moldModData, coroutineJoin, (prefab) => {
                    item.TankFXPrefab = prefab;
                });
                LoadPrefabForData(moldModData.FX, moldModData, coroutineJoin, (prefab) => {
                    item.FXPrefab = prefab;
                });
            }
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Unity's bool conversion on Object is false for both null and destroyed objects, so only
    /// prefabs that loaded and still exist are released.
    /// </summary>
    void UnloadMoldModifiers()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.MoldModifier);

        foreach (InventoryKey key in removeKeyList)
        {
            MoldModifierItem item = _inventory[key] as MoldModifierItem;
            if (item.ItemPrefab)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.ItemPrefab.name);
            }
            if (item.TankFXPrefab)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.TankFXPrefab.name);
            }
            if (item.FXPrefab)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.FXPrefab.name);
            }
            _inventory.Remove(key);
        }
    }


    /// <summary>
    /// Same pattern as LoadMoldModifiers: an empty set means every mold.
    /// </summary>
    IEnumerator LoadMolds()
    {
        yield return LoadMolds(new HashSet<string>());
    }
    IEnumerator LoadMolds(HashSet<string> onlyLoadIds)
    {
        var moldsData = Managers.DataHub.GetData<MoldsData>();
        if (moldsData == null)
        {
            Debug.LogError("MoldsData is not found.");
            yield break;
        }
        CoroutineJoin coroutineJoin = new CoroutineJoin(this);
        foreach (MoldData moldData in moldsData.Molds)
        {
            // For example, {"m1","m2"} loads only those two molds, while an empty set loads all of
            // them.
            if (onlyLoadIds.Count == 0 || onlyLoadIds.Contains(moldData.Id))
            {
                // Added before its four sprites load, so a mold can be present with some sprite
                // fields still null.
                var item = new MoldItem(moldData.Id, moldData.Name);
                AddItem(InvType.Mold, item);
                LoadSpriteForData(moldData.Icon, moldData, coroutineJoin, (sprite) => {
                    item.Icon = sprite;
                });
                LoadSpriteForData(moldData.Shape, moldData, coroutineJoin, (sprite) => {
                    item.Shape = sprite;
                });
                LoadSpriteForData(moldData.ShapeBlur, moldData, coroutineJoin, (sprite) => {
                    item.ShapeBlur = sprite;
                });
                LoadSpriteForData(moldData.Shading, moldData, coroutineJoin, (sprite) => {
                    item.Shading = sprite;
                });
            }
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// Each sprite is checked with Unity's bool conversion before its texture name is read, so
    /// partly loaded molds unload without throwing.
    /// </summary>
    void UnloadMolds()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.Mold);

        foreach (InventoryKey key in removeKeyList)
        {
            MoldItem item = _inventory[key] as MoldItem;
            if (item.Icon)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Icon.texture.name);
            }
            if (item.Shape)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Shape.texture.name);
            }
            if (item.ShapeBlur)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.ShapeBlur.texture.name);
            }
            if (item.Shading)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(item.Shading.texture.name);
            }
            _inventory.Remove(key);
        }
    }

    /// <summary>
    /// Every shape object is added immediately; its prefab fills in if the load succeeds.
    /// </summary>
    IEnumerator LoadShapeObjects()
    {
        var shapesData = Managers.DataHub.GetData<ShapesData>();
        if (shapesData == null)
        {
            Debug.LogError("ShapesData is not found.");
            yield break;
        }
        CoroutineJoin coroutineJoin = new CoroutineJoin(this);
        foreach (ShapeObjectsData shapeObjectData in shapesData.ShapeObjects)
        {
            var item = new ShapeObjectItem(shapeObjectData.Id, shapeObjectData.Name);
            AddItem(InvType.ShapeObject, item);
            LoadPrefabForData(shapeObjectData.Object, shapeObjectData, coroutineJoin, (prefab) => {
                item.ObjectPrefab = prefab;
            });
        }
        yield return coroutineJoin.WaitForAll();
    }
    /// <summary>
    /// The prefab is checked before release, because shape objects are added whether or not their
    /// prefab loaded.
    /// </summary>
    void UnloadShapeObjects()
    {
        List<InventoryKey> removeKeyList = GetInventoryKeyList(InvType.ShapeObject);

        foreach (InventoryKey key in removeKeyList)
        {
            ShapeObjectItem item = _inventory[key] as ShapeObjectItem;
            if (item.ObjectPrefab)
            {
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<GameObject>(item.ObjectPrefab.name);
            }
            _inventory.Remove(key);
        }
    }
    #endregion

    #region Inventory Getters
    /// <summary>
    /// Returns an asset name taken from the definition data, not from loaded items, so it works for
    /// categories that are not loaded. Categories without a case return string.Empty, and Egg
    /// always gets the fixed name.
    /// </summary>
    public string GetThumbnailNameForInventory(InvType type, string id)
    {
        string thumb = string.Empty;
        switch (type) 
        {
            case InvType.AccessoryUI:
            thumb = GetAccessoryThumbName(id);
            break;

            case InvType.Mold:
            thumb = GetMoldThumbName(id);
            break;

            case InvType.MoldModifier:
            thumb = GetMoldModifierThumbName(id);
            break;

            case InvType.Instrument:
            thumb = GetInstrumentThumbName(id);
            break;

            case InvType.Pattern:
            thumb = GetPatternThumbName(id);
            break;

            case InvType.Stamp:
            thumb = GetStampThumbName(id);
            break;

            case InvType.Sticker:
            thumb = GetStickerThumbName(id);
            break;

            case InvType.LineArt:
            thumb = GetLineArtThumbName(id);
            break;
            case InvType.Egg:
            thumb = "EggIcon";
            break; 
        
        }
        return thumb;
    }

    #region Inventory Specific Getters

    /// <summary>
    /// Linear search where the first match wins, and an unknown id returns string.Empty. Unlike the
    /// loaders, it does not check GetData's result, so a missing AccessoriesData throws
    /// NullReferenceException.
    /// </summary>
    private string GetAccessoryThumbName(string accessosryId)
    {
        AccessoriesData accessories = Managers.DataHub.GetData<AccessoriesData>();
        for (int i = 0; i < accessories.Accessories.Count; i++)
        {
            if (accessories.Accessories[i].Id == accessosryId)
            {
                return accessories.Accessories[i].Icon;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Returns the mold's Icon name, the same name LoadMolds uses for the icon sprite.
    /// </summary>
    private string GetMoldThumbName(string moldId)
    {
        MoldsData molds = Managers.DataHub.GetData<MoldsData>();
        for (int i = 0; i < molds.Molds.Count; i++)
        {
            if (molds.Molds[i].Id == moldId)
            {
                return molds.Molds[i].Icon;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Searches MoldModifiers in the shared MoldsData and returns the Icon name used by
    /// LoadMoldModifiers.
    /// </summary>
    private string GetMoldModifierThumbName(string moldModId)
    {
        MoldsData molds = Managers.DataHub.GetData<MoldsData>();
        for (int i = 0; i < molds.MoldModifiers.Count; i++)
        {
            if (molds.MoldModifiers[i].Id == moldModId)
            {
                return molds.MoldModifiers[i].Icon;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Builds the same name LoadInstruments uses for the icon sprite; for example, InstrumentId
    /// "Drum" gives "Drum_Sprite".
    /// </summary>
    private string GetInstrumentThumbName(string instrumentId)
    {
        InstrumentsData instruments = Managers.DataHub.GetData<InstrumentsData>();
        for (int i = 0; i < instruments.Instruments.Count; i++)
        {
            if (instruments.Instruments[i].Id == instrumentId)
            {
                return instruments.Instruments[i].InstrumentId + "_Sprite";
            }
        }
        return string.Empty;
    }
    private string GetPatternThumbName(string patternId)
    {
        return string.Empty;
    }

    /// <summary>
    /// Prefixes "Stamp_" to the stamp's Asset; for example, Asset "Heart" gives "Stamp_Heart".
    /// </summary>
    private string GetStampThumbName(string stampId)
    {
        StampsData stamps = Managers.DataHub.GetData<StampsData>();
        for (int i = 0; i < stamps.Stamps.Count; i++)
        {
            if (stamps.Stamps[i].Id == stampId)
            {
                return "Stamp_" + stamps.Stamps[i].Asset;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Returns the same Asset name LoadStickers uses for the main sticker sprite.
    /// </summary>
    private string GetStickerThumbName(string stickerId)
    {
        StickersData stickers = Managers.DataHub.GetData<StickersData>();
        for (int i = 0; i < stickers.Stickers.Count; i++)
        {
            if (stickers.Stickers[i].Id == stickerId)
            {
                return stickers.Stickers[i].Asset;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Searches the flat LineArt list by id and ignores groups, so an entry present in several
    /// groups yields one name.
    /// </summary>
    private string GetLineArtThumbName(string lineArtId)
    {
        LineArtData lineArt = Managers.DataHub.GetData<LineArtData>();
        for (int i = 0; i < lineArt.LineArt.Count; i++)
        {
            if (lineArt.LineArt[i].Id == lineArtId)
            {
                return lineArt.LineArt[i].Asset;
            }
        }
        return string.Empty;
    }
    #endregion
    #endregion
}
#endregion
