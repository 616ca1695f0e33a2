using UnityEngine;

/// <summary>
/// An instance an EffectItem
/// </summary>
public class EffectInstance
{
    /// <summary>
    /// A reference to the base EffectItem
    /// </summary>
    public EffectItem Effect;

    /// <summary>
    /// The instantiated GameObject in the scene (contianed in the EffectSurface)
    /// </summary>
    public GameObject EffectGameObject;

    /// <summary>
    /// A standard constructor, referencing the EffectItem and instantiated GameObject
    /// </summary>
    /// <param name="effect">The effect item this effect was spawned from</param>
    /// <param name="effectGameObject">The physical instantiated object</param>
    public EffectInstance(EffectItem effect, GameObject effectGameObject)
    {
        // Component Refs
        Effect = effect;
        EffectGameObject = effectGameObject;
    }

    /// <summary>
    /// Retrieves the local position of the EffectGameObject
    /// </summary>
    /// <returns>The local position of the instance</returns>
    public Vector3 GetPos()
    {
        // Local to the spawn container. The grid and draw-order maths depend on this space.
        return EffectGameObject.transform.localPosition;
    }
}
