using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Remote data which is downloaded from the cloud. We may want to split this up and download pieces later
/// But at the moment this whole class is just serialized.
/// </summary>
[Serializable]
public class RemoteData
{
    public string vendorId;
    public string DataVersion = "1.0.0";
    public string PrevDataVersion = "1.0.0";
    public string PendingDataVersion = "1.0.0";

    /// <summary>
    /// A missing file creates and saves defaults; an unreadable file returns defaults without
    /// saving, leaving the bad file in place.
    /// </summary>
    public static RemoteData LoadOrCreate()
    {
        string pathBase = Path.Combine(Application.persistentDataPath, "remotedata.json");
        if (!File.Exists(pathBase))
        {
            var r = Create();
            r.Save();
            return r;
        }

        string loadData = File.ReadAllText(pathBase);

        try
        {
            RemoteData data = JsonUtility.FromJson<RemoteData>(loadData);
            return data ?? Create();
        }
        catch
        {
            return Create();
        }
    }

    private static RemoteData Create()
    {
        var rawData = new RemoteData();
        return rawData;
    }

    /// <summary>
    /// Write failures are only logged, so the in-memory versions can differ from disk until the
    /// next successful save.
    /// </summary>
    public void Save()
    {
        try
        {
            string path = Path.Combine(Application.persistentDataPath, "remotedata.json");
            var saveData = JsonUtility.ToJson(this);
            Debug.Log("Save Remote Data " +DateTime.Now.Minute+ " "+  DateTime.Now.Second);
            File.WriteAllText(path, saveData);
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }
    }
}
