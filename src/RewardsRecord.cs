/*
 * Stores a player's reward progress: counters, plus per-inventory-type lists of unlocked and newly
 * unlocked item ids, reconciled with a server copy. Numeric fields merge by keeping the larger
 * value, and unlock lists merge by type. Every change made through the properties or unlock
 * methods marks the record dirty for the save file. Merge builds its own local and server change
 * logs and appends both to the shared log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class RewardsRecord : BaseRecord {
    [SerializeField]
    private int _eggs = 0;
    [SerializeField]
    private int _lastRewardIndex = 0;
    [SerializeField]
    private int _creativityMeter = 0;
    [SerializeField]
    private int _rewardsToday = 0;
    [SerializeField]
    private long _lastRewardTime = 0;

    /// <summary>
    /// One UnlockData per inventory type is expected. The add helpers and Merge append a new entry
    /// only when no entry of that type exists, and GetPlayerUnlocks relies on this.
    /// </summary>
    [SerializeField]
    private List<UnlockData> _playerUnlocks = new List<UnlockData>();
    /// <summary>
    /// Ids unlocked but not yet used; UnlockItem adds to both lists, and UseUnlockable removes only
    /// from this one.
    /// </summary>
    [SerializeField]
    private List<UnlockData> _newUnlocks = new List<UnlockData>();

    public override SaveRecordType RecordType { get { return SaveRecordType.Rewards; } }

    public List<UnlockData> PlayerUnlocks { get { return _playerUnlocks; } }
    public List<UnlockData> NewUnlocks {  get { return _newUnlocks; } }

    public override void Merge(BaseRecord serverRecord, out bool serverChanged, out bool localChanged, ref StringBuilder log)
    {
        log.AppendLine("    Merge Rewards:");
        localChanged = false;
        serverChanged = false;

        RewardsRecord server = serverRecord as RewardsRecord;
        if (server == null) { return; }

        StringBuilder localLog = new StringBuilder("        Local Changes:\n");
        StringBuilder serverLog = new StringBuilder("        Server Changes:\n");

        // Each counter keeps the higher side. Example: local eggs 5 and server 3 flags
        // serverChanged; local 3 and server 5 sets local eggs to 5 and flags localChanged. Backing
        // fields are written directly, so this record's own dirty flag stays as it is and
        // localChanged carries the change to the caller. RewardsToday and LastRewardTime are not
        // merged.
        if (_eggs > server.Eggs)
        {
            serverChanged = true;
            serverLog.AppendLine("            Eggs To:" + _eggs);
        }
        else if (server.Eggs > _eggs)
        {
            _eggs = server.Eggs;
            localChanged = true;
            localLog.AppendLine("            Eggs To:" + server.Eggs);
        }

        if (_lastRewardIndex > server.LastRewardIndex)
        {
            serverChanged = true;
            serverLog.AppendLine("            LastRewardIndex To:" + LastRewardIndex);
        }
        else if (_lastRewardIndex < server.LastRewardIndex)
        {
            _lastRewardIndex = server.LastRewardIndex;
            localChanged = true;
            localLog.AppendLine("            LastRewardIndex To:" + server.LastRewardIndex);
        }
        if(_creativityMeter > server.CreativityMeter)
        {
            serverChanged = true;
            serverLog.AppendLine("            Creativity Meter To:" + _creativityMeter);
        }
        else if(_creativityMeter < server.CreativityMeter)
        {
            _creativityMeter = server.CreativityMeter;
            localChanged = true;
            localLog.AppendLine("            Creativity Meter To:" + server.CreativityMeter);
        }
        

        

        // Player Unlocks - Merge in and log changes
        localLog.AppendLine("            Player Unlocks:");
        for (int i = 0; i < server.PlayerUnlocks.Count; i++)
        {
            // When no local list has this type, the server's UnlockData instance itself is
            // appended, not a copy. Otherwise UnlockData.Merge folds the server ids in, and its
            // result decides whether a local change is logged.
            var playerList = GetPlayerUnlock(server.PlayerUnlocks[i].Type);
            if (playerList == null)
            {
                _playerUnlocks.Add(server.PlayerUnlocks[i]);
                localLog.AppendLine("            Added:" + server.PlayerUnlocks[i].Type + " List");
                localChanged = true;
            }
            else if (playerList.Merge(server.PlayerUnlocks[i].Unlocked))
            {
                localLog.AppendLine("            Added Items To :" + server.PlayerUnlocks[i].Type + " List");
                localChanged = true;
            }
        }

        // NewUnlocks - Merge in and log changes
        localLog.AppendLine("            New Unlocks:");
        for (int i = 0; i < server.NewUnlocks.Count; i++)
        {
            var newUnlockList = GetNewUnlock(server.NewUnlocks[i].Type);
            if (newUnlockList == null)
            {
                _newUnlocks.Add(server.NewUnlocks[i]);
                localLog.AppendLine("            Added:" + server.NewUnlocks[i].Type + " List");
                localChanged = true;
            }
            else if (newUnlockList.Merge(server.NewUnlocks[i].Unlocked))
            {
                localLog.AppendLine("            Added Items To :" + server.NewUnlocks[i].Type + " List");
                localChanged = true;
            }
        }

        // Server changes are written before local ones, each under its own heading.
        log.AppendLine(serverLog.ToString());
        log.AppendLine(localLog.ToString());
        log.AppendLine("    ----------");
    }


    public int Eggs
    {
        get { return _eggs; }
        set {
            _eggs = value;
            _dirty = true;
        }
    }

    public int LastRewardIndex
    {
        get { return _lastRewardIndex; }
        set
        {
            _lastRewardIndex = value;
            _dirty = true;
        }
    }

    public int CreativityMeter
    {
        get { return _creativityMeter; }
        set
        {
            _creativityMeter = value;
            _dirty = true;
        }
    }

    public int RewardsToday
    {
        get { return _rewardsToday; }
        set
        {
            _rewardsToday = value;
            _dirty = true;
        }
    }

    public long LastRewardTime
    {
        get { return _lastRewardTime; }
        set
        {
            _lastRewardTime = value;
            _dirty = true;
        }
    }

    /// <summary>
    /// List.Add does not check for an existing id, so unlocking the same id twice stores it twice
    /// in each list; the dictionaries built by GetPlayerUnlocks and GetNewUnlocks collapse such
    /// repeats.
    /// </summary>
    public void UnlockItem(InvType type, string id)
    {
        AddToUnlocked(type, id);
        AddUnlockedToNew(type, id);
        _dirty = true;
    }

    /// <summary>
    /// Only the first list of a matching type is touched, and the record is marked dirty even if
    /// the id was not in it; with no list of that type nothing changes.
    /// </summary>
    public void UseUnlockable(InvType type, string id)
    {
        for (int i = 0; i < _newUnlocks.Count; i++)
        {
            if (_newUnlocks[i].Type == type)
            {
                _newUnlocks[i].Unlocked.Remove(id);
                _dirty = true;
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds a type-to-id-set lookup from the serialized lists. Dictionary.Add throws if two
    /// entries share a Type, so the one-entry-per-type rule must hold.
    /// </summary>
    public Dictionary<InvType, HashSet<string>> GetPlayerUnlocks()
    {
        Dictionary<InvType, HashSet<string>> rebuilt = new Dictionary<InvType, HashSet<string>>();
        for (int i = 0; i < _playerUnlocks.Count; i++)
        {
            rebuilt.Add(_playerUnlocks[i].Type, new HashSet<string>());
            for (int j = 0; j < _playerUnlocks[i].Unlocked.Count; j++)
            {
                rebuilt[_playerUnlocks[i].Type].Add(_playerUnlocks[i].Unlocked[j]);
            }
        }
        return rebuilt;
    }

    public Dictionary<InvType, HashSet<string>> GetNewUnlocks()
    {
        Dictionary<InvType, HashSet<string>> rebuilt = new Dictionary<InvType, HashSet<string>>();
        for (int i = 0; i < _newUnlocks.Count; i++)
        {
            rebuilt.Add(_newUnlocks[i].Type, new HashSet<string>());
            for (int j = 0; j < _newUnlocks[i].Unlocked.Count; j++)
            {
                rebuilt[_newUnlocks[i].Type].Add(_newUnlocks[i].Unlocked[j]);
            }
        }
        return rebuilt;
    }

    /// <summary>
    /// Linear search returning the first entry of the type, or null, which Merge treats as no local
    /// list yet.
    /// </summary>
    private UnlockData GetPlayerUnlock(InvType type)
    {
        for (int i = 0; i < _playerUnlocks.Count; i++)
        {
            if(_playerUnlocks[i].Type == type)
            {
                return _playerUnlocks[i];
            }
        }
        return null;
    }

    private UnlockData GetNewUnlock(InvType type)
    {
        for (int i = 0; i < _newUnlocks.Count; i++)
        {
            if (_newUnlocks[i].Type == type)
            {
                return _newUnlocks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Appends to the existing list for the type, or creates a new entry whose Id is the enum
    /// value's name.
    /// </summary>
    private void AddToUnlocked(InvType type, string id)
    {
        for (int i = 0; i < _playerUnlocks.Count; i++)
        {
            if (_playerUnlocks[i].Type == type)
            {
                _playerUnlocks[i].Unlocked.Add(id);
                return;
            }
        }

        UnlockData data = new UnlockData();
        data.Type = type;
        data.Id = type.ToString();
        data.Unlocked = new List<string>();
        data.Unlocked.Add(id);
        _playerUnlocks.Add(data);
    }

    private void AddUnlockedToNew(InvType type, string id)
    {
        for (int i = 0; i < _newUnlocks.Count; i++)
        {
            if (_newUnlocks[i].Type == type)
            {
                _newUnlocks[i].Unlocked.Add(id);
                return;
            }
        }

        UnlockData data = new UnlockData();
        data.Type = type;
        data.Id = type.ToString();
        data.Unlocked = new List<string>();
        data.Unlocked.Add(id);
        _newUnlocks.Add(data);
    }
}
