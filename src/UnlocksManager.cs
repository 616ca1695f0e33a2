/*
 * Tracks, per inventory type, which item ids are unlocked, which are still locked, and which are
 * newly unlocked but not yet used, rebuilding all of it from game data and save data.
 * Initialization and RefreshSaveData run the same four loads in order, yielding a frame between
 * each. Defaults from UnlocksData create the per-type sets, saved player unlocks are merged in,
 * catalog items not yet unlocked become locked, and the new-unlock sets are read from the save.
 * UnlockItem moves an id from locked to unlocked and saves it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameTools;
using System.Linq;

[Serializable]
public class UnlocksData : DataFile
{
    public List<UnlockData> Unlocks;
    public List<InvType> UnlockableTypes;
}

[Serializable]
public class UnlockData : BaseData
{
    public InvType Type;
    public List<string> Unlocked;

    /// <summary>
    /// Adds the ids not already present and reports whether any were added: with Unlocked [a,b] and
    /// data [b,c] it returns true and holds a, b, c. Rebuilding the list from the set also drops
    /// duplicates, and the order follows the set's enumeration.
    /// </summary>
    public bool Merge(List<string> data)
    {
        bool added = false;
        HashSet<string> unlockedSet = new HashSet<string>(Unlocked);
        for (int i = 0; i < data.Count; i++)
        {
            if (unlockedSet.Add(data[i]))
            {
                added = true;
            }
        }
        Unlocked = new List<string>(unlockedSet);
        return added;
    }
}


public class UnlocksManager : ManagerBase
{
    /// <summary>
    /// Every unlocked id per type, combining defaults and player unlocks; _locked is built with the
    /// same keys.
    /// </summary>
    Dictionary<InvType, HashSet<string>> Unlocked;
    /// <summary>
    /// Only the ids the save reports as earned by the player, which PrintUnlocks marks with PU.
    /// </summary>
    Dictionary<InvType, HashSet<string>> _playerUnlocks;
    /// <summary>
    /// Catalog ids that are not in Unlocked; ReserveLockedReward also takes ids out of here.
    /// </summary>
    Dictionary<InvType, HashSet<string>> _locked;
    HashSet<InvType> _unlockableTypes;
    /// <summary>
    /// Ids unlocked but not yet used; UseUnlockable clears them.
    /// </summary>
    Dictionary<InvType, HashSet<string>> _newUnlocked;
    public override IEnumerator RunInitialization()
    {
        LoadDefaultUnlocks();
        yield return null;
        LoadUserUnlocks();
        yield return null;
        LoadLocked();
        yield return null;
        LoadNewUnlocks();
        // RunSetup later moves the state on to Complete.
        InitState = InitState.Initialized;
        yield return null;
    }

    public override IEnumerator RunSetup()
    {
        InitState = InitState.Complete;
        yield return null;
    }

    /// <summary>
    /// Rebuilds everything by rerunning initialization, which also sets the state back to
    /// Initialized, then passes an empty string to the callback.
    /// </summary>
    public override IEnumerator Reset(Action<string> _finished = null)
    {
        UnityEngine.Debug.Log("Reset UnlocksManager");
        yield return RunInitialization();
        _finished?.Invoke(string.Empty);
    }

    /// <summary>
    /// Runs the same load sequence as RunInitialization but leaves InitState as it is.
    /// </summary>
    public IEnumerator RefreshSaveData()
    {
        LoadDefaultUnlocks();
        yield return null;
        LoadUserUnlocks();
        yield return null;
        LoadLocked();
        yield return null;
        LoadNewUnlocks();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Recreates every dictionary, so it must run first; the later loads index Unlocked and _locked
    /// by the types added here.
    /// </summary>
    void LoadDefaultUnlocks()
    {
        _unlockableTypes = new HashSet<InvType>();
        _playerUnlocks = new Dictionary<InvType, HashSet<string>>();
        _locked = new Dictionary<InvType, HashSet<string>>();
        Unlocked = new Dictionary<InvType, HashSet<string>>();
        _newUnlocked = new Dictionary<InvType, HashSet<string>>();

        UnlocksData unlocksData = Managers.DataHub.GetData<UnlocksData>();
        // With no UnlocksData every dictionary stays empty, and IsUnlocked then returns true for
        // any item.
        if (unlocksData == null)
        {
            return;
        }
        
        for (int i = 0; i < unlocksData.UnlockableTypes.Count; i++)
        {
            _unlockableTypes.Add(unlocksData.UnlockableTypes[i]);
            // Each type must appear only once, since Dictionary.Add throws on a repeated key.
            Unlocked.Add(unlocksData.UnlockableTypes[i], new HashSet<string>());
            _playerUnlocks.Add(unlocksData.UnlockableTypes[i], new HashSet<string>());
            _locked.Add(unlocksData.UnlockableTypes[i], new HashSet<string>());
            _newUnlocked.Add(unlocksData.UnlockableTypes[i], new HashSet<string>());
        }

        for (int i = 0; i < unlocksData.Unlocks.Count; i++)
        {
            InvType type = unlocksData.Unlocks[i].Type;
            for (int j = 0; j < unlocksData.Unlocks[i].Unlocked.Count; j++)
            {
                // Every Unlocks entry's Type must also be in UnlockableTypes, because Unlocked is
                // indexed directly.
                Unlocked[type].Add(unlocksData.Unlocks[i].Unlocked[j]);
            }
        }
    }

    /// <summary>
    /// Replaces the empty player sets with the save's dictionary and merges its ids into Unlocked.
    /// It then adds empty sets for unlockable types the save lacks, so later indexing by type finds
    /// a set.
    /// </summary>
    void LoadUserUnlocks()
    {
        _playerUnlocks = SaveUtil.Rewards.GetPlayerUnlocks();

        foreach (KeyValuePair<InvType, HashSet<string>> kvp in _playerUnlocks)
        {
            foreach (string key in kvp.Value)
            {
                Unlocked[kvp.Key].Add(key);
            }
        }

        foreach (InvType type in _unlockableTypes)
        {
            if (!_playerUnlocks.ContainsKey(type))
            {
                _playerUnlocks.Add(type, new HashSet<string>());
            }
        }
    }

    /// <summary>
    /// Replaces the sets made by the defaults with the save's new-unlock dictionary, then fills in
    /// empty sets for any unlockable type it lacks.
    /// </summary>
    void LoadNewUnlocks()
    {
        _newUnlocked = SaveUtil.Rewards.GetNewUnlocks();

        foreach (InvType type in _unlockableTypes)
        {
            if (!_newUnlocked.ContainsKey(type))
            {
                _newUnlocked.Add(type, new HashSet<string>());
            }
        }
    }

    /// <summary>
    /// For each catalog that exists, every id absent from Unlocked goes into _locked: instruments
    /// A, B and C with A unlocked leave B and C locked. Types without an Unlocked entry are
    /// skipped. This must run after both unlock loads, because it reads the merged Unlocked.
    /// </summary>
    void LoadLocked()
    {
        InstrumentsData instrumentsData = Managers.DataHub.GetData<InstrumentsData>();
        if (instrumentsData != null)
        {
            for (int i = 0; i < instrumentsData.Instruments.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.Instrument) && !Unlocked[InvType.Instrument].Contains(instrumentsData.Instruments[i].Id))
                {
                    _locked[InvType.Instrument].Add(instrumentsData.Instruments[i].Id);
                }
            }
        }

        MoldsData moldsData = Managers.DataHub.GetData<MoldsData>();
        if (moldsData != null)
        {
            for (int i = 0; i < moldsData.Molds.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.Mold) && !Unlocked[InvType.Mold].Contains(moldsData.Molds[i].Id))
                {
                    _locked[InvType.Mold].Add(moldsData.Molds[i].Id);
                }
            }
            for (int i = 0; i < moldsData.MoldModifiers.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.MoldModifier) && !Unlocked[InvType.MoldModifier].Contains(moldsData.MoldModifiers[i].Id))
                {
                    _locked[InvType.MoldModifier].Add(moldsData.MoldModifiers[i].Id);
                }
            }
        }

        PatternsData patternsData = Managers.DataHub.GetData<PatternsData>();
        if (patternsData != null)
        {
            for (int i = 0; i < patternsData.Patterns.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.Pattern) && !Unlocked[InvType.Pattern].Contains(patternsData.Patterns[i].Id))
                {
                    _locked[InvType.Pattern].Add(patternsData.Patterns[i].Id);
                }
            }
        }

        AccessoriesData accessoriesData = Managers.DataHub.GetData<AccessoriesData>();
        if (accessoriesData != null)
        {
            for (int i = 0; i < accessoriesData.Accessories.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.AccessoryUI) && !Unlocked[InvType.AccessoryUI].Contains(accessoriesData.Accessories[i].Id))
                {
                    _locked[InvType.AccessoryUI].Add(accessoriesData.Accessories[i].Id);
                }
            }
        }

        StickersData stickersData = Managers.DataHub.GetData<StickersData>();
        if (stickersData != null)
        {
            for (int i = 0; i < stickersData.Stickers.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.Sticker) && !Unlocked[InvType.Sticker].Contains(stickersData.Stickers[i].Id))
                {
                    _locked[InvType.Sticker].Add(stickersData.Stickers[i].Id);
                }
            }
        }

        StampsData stampsData = Managers.DataHub.GetData<StampsData>();
        if (stampsData != null)
        {
            for (int i = 0; i < stampsData.Stamps.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.Stamp) && !Unlocked[InvType.Stamp].Contains(stampsData.Stamps[i].Id))
                {
                    _locked[InvType.Stamp].Add(stampsData.Stamps[i].Id);
                }
            }
        }

        LineArtData artData = Managers.DataHub.GetData<LineArtData>();
        if (artData != null)
        {
            for (int i = 0; i < artData.LineArt.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.LineArt) && !Unlocked[InvType.LineArt].Contains(artData.LineArt[i].Id))
                {
                    _locked[InvType.LineArt].Add(artData.LineArt[i].Id);
                }
            }
        }

        ColoringPagesData pageData = Managers.DataHub.GetData<ColoringPagesData>();
        if (pageData != null)
        {
            for (int i = 0; i < pageData.Pages.Count; i++)
            {
                if (Unlocked.ContainsKey(InvType.Page) && !Unlocked[InvType.Page].Contains(pageData.Pages[i].Id))
                {
                    _locked[InvType.Page].Add(pageData.Pages[i].Id);
                }
            }
        }
    }

    /// <summary>
    /// Types not tracked at all count as unlocked; for tracked types the id must be in Unlocked.
    /// </summary>
    public bool IsUnlocked(InvType type, string id)
    {
        if (!Unlocked.ContainsKey(type))
        {
            return true;
        }
        return Unlocked[type].Contains(id);
    }

    /// <summary>
    /// Marks the id as new, saves it, moves it from locked to unlocked and records it as a player
    /// unlock. The type must be one loaded from UnlockableTypes.
    /// </summary>
    public void UnlockItem(string rewardId, InvType rewardType)
    {
        _newUnlocked[rewardType].Add(rewardId);
        SaveUtil.Rewards.UnlockItem(rewardType, rewardId);
        Unlocked[rewardType].Add(rewardId);
        _locked[rewardType].Remove(rewardId);

        if (!_playerUnlocks[rewardType].Contains(rewardId))
        {
            _playerUnlocks[rewardType].Add(rewardId);
        }

        UnityEngine.Debug.Log("Unlocked: " + rewardType + ":" + rewardId);
    }

    public void UnlockAllItems()
    {
        Managers.RewardManager.UnlockQueue();

        foreach (KeyValuePair<InvType, HashSet<string>> kvp in _locked)
        {
            // Copies the ids first, because UnlockItem removes from the same set and enumerating a
            // set while it changes throws InvalidOperationException.
            List<string> temp = new List<string>(kvp.Value);
            for (int i = 0; i < temp.Count; i++)
            {
                UnlockItem(temp[i], kvp.Key);
            }
        }
    }

    /// <summary>
    /// Removing the id clears its new mark. The save is written only when the id was actually new,
    /// so repeated calls write nothing.
    /// </summary>
    public void UseUnlockable(InvType type, string id)
    {
        if (!_newUnlocked.ContainsKey(type))
        {
            return;
        }

        if (_newUnlocked[type].Remove(id))
        {
            SaveUtil.Rewards.UseUnlockable(type, id);
        }
    }

    /// <summary>
    /// Eggs count as new when RewardManager reports new eggs, not through _newUnlocked. Returns
    /// true on the first type with anything new, and false for an empty list.
    /// </summary>
    public bool HasNewContent(List<InvType> types)
    {
        for (int i = 0; i < types.Count; i++)
        {
            if (types[i] == InvType.Egg && Managers.RewardManager.NewEggs > 0)
            {
                return true;
            }

            if (_newUnlocked.ContainsKey(types[i]) && _newUnlocked[types[i]].Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For eggs, any new egg makes every egg id count as new.
    /// </summary>
    public bool IsNewContent(InvType type, string id)
    {
        if (type == InvType.Egg && Managers.RewardManager.NewEggs > 0)
            return true;

        if (!_newUnlocked.ContainsKey(type))
            return false;

        return _newUnlocked[type].Contains(id);
    }

    /// <summary>
    /// Builds a report of unlocked, locked and new items, logs it and returns it. Player unlocks
    /// get a PU suffix, and the egg entry in the new section shows a count instead of ids.
    /// </summary>
    public string PrintUnlocks()
    {
        StringBuilder displayText = new StringBuilder();
        displayText.AppendLine("Unlocked Items:");
        foreach (KeyValuePair<InvType, HashSet<string>> kvp in Unlocked)
        {
            displayText.AppendLine("    " + kvp.Key);

            if (!_playerUnlocks.ContainsKey(kvp.Key))
            {
                foreach (string item in kvp.Value)
                {
                    displayText.AppendLine("        " + item);
                }
            }
            else
            {
                foreach (string item in kvp.Value)
                {
                    // Empty ids are skipped only in this branch.
                    if (string.IsNullOrEmpty(item))
                    {
                        continue;
                    }
                    displayText.AppendLine("        " + item + (_playerUnlocks[kvp.Key].Contains(item) ? " - PU" : string.Empty));
                }
            }
        }

        displayText.AppendLine("\nLocked Items:");
        foreach (KeyValuePair<InvType, HashSet<string>> kvp in _locked)
        {
            displayText.AppendLine("    " + kvp.Key);
            foreach (string item in kvp.Value)
            {
                displayText.AppendLine("        " + item);
            }
        }

        displayText.AppendLine("\nNew Content:");
        foreach (KeyValuePair<InvType, HashSet<string>> kvp in _newUnlocked)
        {
            displayText.AppendLine("    " + kvp.Key);
            if (kvp.Key == InvType.Egg)
            {
                if (Managers.RewardManager.NewEggs > 0)
                {
                    displayText.AppendLine("        " + Managers.RewardManager.NewEggs + " New Eggs");
                }
            }
            else
            {
                foreach (string item in kvp.Value)
                {
                    displayText.AppendLine("        " + item);
                }
            }
        }

        UnityEngine.Debug.Log(displayText.ToString());
        return displayText.ToString();
    }

    /// <summary>
    /// Eggs can always be rewarded; other types need at least one locked id, and untracked types
    /// return false.
    /// </summary>
    internal bool CanUnlockType(InvType type)
    {
        if (type == InvType.Egg)
        {
            return true;
        }

        if (!_locked.ContainsKey(type))
        {
            return false;
        }

        return _locked[type].Count > 0;
    }

    /// <summary>
    /// Picks a random locked id by walking the set to a random position, since a HashSet has no
    /// index: with 3 locked ids, Range(0, 3) gives 0, 1 or 2. The id leaves _locked but does not
    /// enter Unlocked, so it can't be reserved again until the sets reload. With no locked ids,
    /// Range returns 0, the loop finds nothing and the reward stays unchanged.
    /// </summary>
    internal void ReserveLockedReward(ref Reward reward)
    {
        int pick = UnityEngine.Random.Range(0, _locked[reward.Type].Count);
        int index = 0;
        string item = string.Empty;

        foreach(string id in _locked[reward.Type])
        {
            if (index == pick)
            {
                item = id;
                break;
            }
            index++;
        }

        // An empty id from the data also leaves the reward unchanged.
        if (string.IsNullOrEmpty(item))
        {
            return;
        }

        _locked[reward.Type].Remove(item);
        reward.Id = item;
    }
}
