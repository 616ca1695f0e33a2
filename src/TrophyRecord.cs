/*
 * Stores the player's trophies as serializable TrophyData and converts them to and from
 * MoldMakerCastData. Merging treats both sides as sets keyed on the trophy Id. Ids only the local
 * side has count as server changes, and ids only the server has are added locally. The list and
 * its count are then rebuilt from the union.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[System.Serializable]
public class TrophiesRecord : BaseRecord
{
    [SerializeField]
    private int _trophyCount = 0;
    [SerializeField]
    private List <TrophyData> _trophies = new List<TrophyData>();
    public override SaveRecordType RecordType { get { return SaveRecordType.Trophies; } }

    public List<TrophyData> Trophies { get { return _trophies; } }

    public override void Merge(BaseRecord serverRecord, out bool serverChanged, out bool localChanged, ref StringBuilder log)
    {
        log.AppendLine("    Merge Trophies:");
        localChanged = false;
        serverChanged = false;

        TrophiesRecord server = serverRecord as TrophiesRecord;

        if (server == null) { return; }



        // HashSet lookups go through TrophyData.Equals and GetHashCode, so membership is decided
        // by Id alone.
        HashSet<TrophyData> serverCraftySet = new HashSet<TrophyData>(server.Trophies);
        log.AppendLine("        Server Trophies Changes:");


        for (int i = 0; i < _trophies.Count; i++)
        {
            if(serverCraftySet.Contains(_trophies[i]) == false)
            {
                serverChanged = true;
                log.AppendLine("            Added:" + _trophies[i].ToString());
            }
        }

        HashSet<TrophyData> localCraftySet = new HashSet<TrophyData>(_trophies);

        log.AppendLine("        Local Trophies Changes:");

        for (int i = 0; i < server.Trophies.Count; i++)
        {
            // Add returns false for an Id already present, so only server trophies new to this
            // side count as local changes. Example: local {a,b} and server {b,c} flag
            // serverChanged for a and localChanged for c, leaving {a,b,c} with count 3.
            if (localCraftySet.Add(server.Trophies[i]))
            {
                localChanged = true;
                _dirty = true;
                log.AppendLine("            Added:" + server.Trophies[i].ToString());
            }
        }
        // Rebuilding from the set collapses any repeated Ids and takes the set's enumeration
        // order, which need not match the earlier list order.
        _trophies = new List<TrophyData>(localCraftySet);
        _trophyCount = _trophies.Count;

        log.AppendLine("    ----------");
        
    }

    /// <summary>
    /// The setter stores any value, independent of the list length; only Merge syncs it to the list
    /// count.
    /// </summary>
    public int TrophyCount
    {
        get { return _trophyCount; }
        set { _trophyCount = value; _dirty = true;}
    }

    /// <summary>
    /// Appends without an Id check and leaves TrophyCount as it is.
    /// </summary>
    public void AddTrophy(MoldMakerCastData cast)
    {
        TrophyData trophy = new TrophyData(cast.Id, cast.CastColor, cast.MoldId, cast.ModifierId, cast.Date);
        _trophies.Add(trophy);
    }

    public List<MoldMakerCastData> GetTrophies()
    {
        List<MoldMakerCastData> rebuilt = new List<MoldMakerCastData>();
        for (int i = 0; i < _trophies.Count; i++)
        {
            Color c = Color.white;
            // Stored colours lack the leading '#' that TryParseHtmlString expects, so one is
            // added. The list index becomes the second argument of each rebuilt cast.
            string colorString = string.Format("#{0}", _trophies[i].Color);
            ColorUtility.TryParseHtmlString(colorString, out c);
            rebuilt.Add(new MoldMakerCastData(_trophies[i].CastId, i, c, _trophies[i].MoldId, _trophies[i].ModifierId, _trophies[i].Date));
        }
        return rebuilt;
    }
}

[Serializable]
public class TrophyData
{
    [SerializeField]
    private string Id;
    public string Color;
    public string MoldId;
    public string ModifierId;
    public long Date;

    public TrophyData(string id, Color c, string mold, string modifier, long date)
    {
        Id = id;
        // Stored as RGBA hex without '#'; for example, Color.red becomes FF0000FF.
        Color = ColorUtility.ToHtmlStringRGBA(c);
        MoldId = mold;
        ModifierId = modifier;
        Date = date;
    }

    public string CastId {get{return Id;}}

    /// <summary>
    /// Two trophies are equal when their Ids match; other fields are ignored.
    /// </summary>
    public override bool Equals(object obj)
    {
        var data = obj as TrophyData;
        if (data == null)
        {
            return false;
        }
        return Id.Equals(data.Id);
    }
    public override int GetHashCode()
    {
        // A null Id is replaced by MoldId and kept, so hashing can change the stored Id.
        if(Id == null)
        {
            Id = MoldId;
        }
        return Id.GetHashCode();
    }
}
