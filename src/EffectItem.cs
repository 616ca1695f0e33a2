using UnityEngine;

/// <summary>
/// An effect that will paint using a spawn effect and brush.
/// </summary>
public class EffectItem : BaseData
{
    /// <summary>
    /// An effect to spawn at the surface points while dragging
    /// </summary>
    public GameObject SpawnEffect;

    /// <summary>
    /// An effect to spawn at the mouse position while dragging
    /// </summary>
    public GameObject FollowEffect;

    /// <summary>
    /// The asset bundle brush this effect will use while painting
    /// </summary>
    public string BrushId;

    /// <summary>
    /// A thumbnail displaying a preview of the effect
    /// </summary>
    public Sprite Thumb;

    /// <summary>
    /// How long to wait before deleting the followEffect
    /// </summary>
    public float FollowEffectKillDelay;

    /// <summary>
    /// A complex constructor, containing all the info to display an Effect
    /// </summary>
    /// <param name="id">The asset bundle id of the effect</param>
    /// <param name="spawn">The object to spawn on the surface when a stroke point updates</param>
    /// <param name="follow">The item to display at the cursor when in an active updating stroke</param>
    /// <param name="thumb">An image to use to help visualize the effect</param>
    /// <param name="brush">The brush containing paint data to display</param>
    /// <param name="followEffectKillDelay">How long to display the follow effect on end stroke</param>
    public EffectItem(string id, GameObject spawn, GameObject follow, Sprite thumb, string brush, float followEffectKillDelay)
    {
        // Spawn, follow and thumb objects are given directly here. The shorter constructor leaves
        // them null to be filled in later.
        Id = id;
        SpawnEffect = spawn;
        FollowEffect = follow;
        BrushId = brush;
        Thumb = thumb;
        FollowEffectKillDelay = followEffectKillDelay;
    }

    /// <summary>
    /// A constructor where the id is registered however the objects will be loaded later
    /// </summary>
    /// <param name="id"></param>
    /// <param name="brush"></param>
    /// <param name="followEffectKillDelay"></param>
    public EffectItem(string id, string brush, float followEffectKillDelay)
    {
        // SpawnEffect and FollowEffect stay null until assigned. Until then, StartFollowEffect and
        // AddSpawnEffect do nothing with this item.
        Id = id;
        BrushId = brush;
        FollowEffectKillDelay = followEffectKillDelay;
    }
}
