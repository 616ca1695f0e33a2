using UnityEngine;

/// <summary>
/// Contains save data for an EffectInstance in the EffectSurface.  Helps with serializing the surface and deserializing the surface
/// </summary>
[System.Serializable]
public class EffectSaveData
{
    /// <summary>
    /// The asset bundle id of the EffectItem this EffectInstance was created from
    /// </summary>
    public string EffectId;

    /// <summary>
    /// The surface position of the effect
    /// </summary>
    public Vector3 Pos;

    /// <summary>
    /// A complex constructor, loading an EffectSaveData from an existing EffectInstance
    /// </summary>
    /// <param name="effectInstance">The instance to obtain the data from</param>
    public EffectSaveData(EffectInstance effectInstance)
    {
        // Only the id and position are kept. Loading looks the item up again by id and respawns
        // it.
        EffectId = effectInstance.Effect.Id;
        Pos = effectInstance.GetPos();
    }

    /// <summary>
    /// A simple constructor for high-performance scenarios where skipping the EffectItem instancing is required
    /// </summary>
    /// <param name="pos">The surface position of the effect</param>
    public EffectSaveData(Vector3 pos)
    {
        // A null id has no matching item when loaded, so that entry only clears its cell.
        EffectId = null;
        Pos = pos;
    }
}
