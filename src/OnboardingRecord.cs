/*
 * Keeps the list of onboarding items the player has viewed and merges it with a server copy as a
 * set union.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class OnboardingRecord : BaseRecord {

    [SerializeField]
    private List<string> _viewed = new List<string>();

    public override SaveRecordType RecordType { get { return SaveRecordType.Onboarding; } }
    public List<string> ViewedList { get { return _viewed; } }

    public override void Merge(BaseRecord serverRecord, out bool serverChanged, out bool localChanged, ref StringBuilder log)
    {
        log.AppendLine("    Merge Onboarding:");
        localChanged = false;
        serverChanged = false;

        OnboardingRecord server = serverRecord as OnboardingRecord;

        if(server == null) { return; }
        log.AppendLine("        Server Changes:");
        // A local entry missing on the server only flags serverChanged; nothing is written to the
        // server record here.
        for (int i = 0; i < _viewed.Count; i++)
        {
            if(server.ViewedList.Contains(_viewed[i]) == false)
            {
                serverChanged = true;
                log.AppendLine("            Add:" + _viewed[i]);
            }
        }

        log.AppendLine("        Local Changes:");
        // Server entries missing locally are appended, so after the merge the local list holds the
        // union. Example: local [a,b] and server [b,c] flags serverChanged because of a and leaves
        // local as [a,b,c]. Each Contains is a linear scan.
        for (int i = 0; i < server.ViewedList.Count; i++)
        {
            if (_viewed.Contains(server.ViewedList[i]) == false)
            {
                _viewed.Add(server.ViewedList[i]);
                log.AppendLine("            Add:" + server.ViewedList[i]);
                localChanged = true;
                _dirty = true;
            }
        }
        log.AppendLine("    ----------");
    }

    /// <summary>
    /// Ignores duplicates, so an item added through here appears at most once.
    /// </summary>
    public void AddViewed(string tutorial)
    {
        if(_viewed.Contains(tutorial) == false)
        {
            _viewed.Add(tutorial);
            _dirty = true;
        }
    }

    public void RemoveViewed(string tutorial)
    {
        _viewed.Remove(tutorial);
    }

    /// <summary>
    /// Returns a fresh set copy; changes to it do not reach the record.
    /// </summary>
    public HashSet<string> LoadViewed()
    {
        HashSet<string> viewedSet = new HashSet<string>();
        for (int i = 0; i < _viewed.Count; i++)
        {
            viewedSet.Add(_viewed[i]);
        }
        return viewedSet;
    }
}
