/// <summary>
/// The data structure of an EffectItem.  Used on-load to store all of the Effect Data
/// </summary>
[System.Serializable]
public class EffectData : BaseData
{
    /// <summary>
    /// The asset bundle prefab name of the object to spawn when a spawn effect is called
    /// </summary>
    public string SpawnEffect;

    /// <summary>
    /// The asset bundle prefab name of the object to spawn when a followEffect is called
    /// </summary>
    public string FollowEffect;

    /// <summary>
    /// The asset bundle brush name this EffectItem uses to set the draw parameters on the surface
    /// </summary>
    public string BrushId;

	/// <summary>
    /// The asset bundle 2D image name of the thumbnail to use to represent this EffectItem
    /// </summary>
    public string Thumb;

    /// <summary>
    /// How long to wait to delete the followEffect
    /// </summary>
    public float FollowEffectKillDelay;
}
