using System.Collections.Generic;

/// <summary>
/// The contents of a DataFile, used to hold EffectData
/// </summary>
[System.Serializable]
public class EffectsData : DataFile
{
    /// <summary>
    /// The effect data
    /// </summary>
    public List<EffectData> Effects = new List<EffectData>();
}
