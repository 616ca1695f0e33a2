/*
 * Plain sound data types. SpatializeInfo holds serialized 3D audio settings plus a runtime-only
 * position, and AudioInstance links a playing sound's id to its instance key, source index, play
 * count and end callback.
 */
using UnityEngine;

[System.Serializable]
public class SpatializeInfo
{
    public bool     Enabled;
    public float    SpatialBlend;
    public float    MinDist;
    public float    MaxDist             = 500;
    public AudioRolloffMode RolloffMode;

    [System.NonSerialized]
    public Vector3  Position            = Vector3.zero;
}


public class AudioInstance
{
    public SoundId SoundType;
    public string InstanceId;
    public int SourceIndex;
    public int PlayCount;
    public System.Action EndAction;

    public AudioInstance(SoundId sound, string instanceKey, int index, System.Action end)
    {
        SoundType = sound;
        InstanceId = instanceKey;
        SourceIndex = index;
        PlayCount = 0;
        EndAction = end;
    }
}
