/*
 * Serializable records: AudioData holds a list of AudioItemData, each holding a list of strings.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioData : DataFile
{
	public List<AudioItemData> Bundles;
}

[System.Serializable]
public class AudioItemData : BaseData
{
    public List<string> Items;
}
