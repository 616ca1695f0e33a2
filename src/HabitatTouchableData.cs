using UnityEngine;

/// <summary>
/// Serializable pair of a touchable's tag and its per-instance setting string.
/// </summary>
[System.Serializable]
public class HabitatTouchableData
{
    // Tag passed to the touchable
    public string Tag;      

    // The setting of the one-off instance
    public string Setting;  

    /// <summary>
    /// Constructor.
    /// </summary>
    public HabitatTouchableData(string tag, string setting)
    {
        // Setting is passed to ApplySaveSettings after the object loads.
        Tag = tag;
        Setting = setting;
    }
}
