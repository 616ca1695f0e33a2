/*
 * Lets a modifier's effect follow the item it is attached to. Each MoldMakerModifierFXItem names
 * one visual, a particle system, sprite or sprite mask, and flags whether it takes the shape and
 * the color. SetShape, SetColor and SetSpriteOrder walk all the items. For each item they use only
 * the first visual that is set, checked in the order particles, sprite, mask.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// MoldMakerModifierFXItem
/// </summary>
[System.Serializable]
public class MoldMakerModifierFXItem
{
    public bool Colored = false;
    public string ColorShaderName;

    public bool UseShape = false;
    public string ShapeShaderName;

    //
    // Visual items
    //
    public ParticleSystem Particles;
    public SpriteRenderer Sprite;
    public SpriteMask SpriteMask;
}

/// <summary>
/// MoldMakerModifierFX
/// </summary>
public class MoldMakerModifierFX : SimpleEffect
{
    public bool LayerAbove = false;
    public MoldMakerModifierFXItem[] FXItems;

    public int SortRange = 2;

    /// <summary>
    /// SetShape
    /// </summary>
    /// <param name="shape"></param>
    public void SetShape(Sprite shape)
    {
        for (int i = 0; i < FXItems.Length; i++)
        {
            if (FXItems[i].UseShape)
            {
                if (FXItems[i].Particles)
                {
                    var renderer = FXItems[i].Particles.GetComponent<ParticleSystemRenderer>();
                    // Accessing renderer.material gives this renderer its own material instance,
                    // so the shape texture set under ShapeShaderName affects only this effect.
                    renderer.material.SetTexture(FXItems[i].ShapeShaderName, shape.texture);
                }
                else if (FXItems[i].Sprite)
                {
                    FXItems[i].Sprite.sprite = shape;
                }
                else if (FXItems[i].SpriteMask)
                {
                    FXItems[i].SpriteMask.sprite = shape;
                }
            }
        }
    }

    /// <summary>
    /// SetColor
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        for (int i = 0; i < FXItems.Length; i++)
        {
            // Sprite masks are never colored. Particle items take the start color, and also that
            // material property when ColorShaderName is non-empty.
            if (FXItems[i].Colored)
            {
                if (FXItems[i].Particles)
                {
                    var main = FXItems[i].Particles.main;
                    main.startColor = color;

                    // Do we have a mesh shader? (UModular Colored/Core/Smoke)
                    if (!FXItems[i].ColorShaderName.Equals(string.Empty))
                    {
                        var renderer = FXItems[i].Particles.GetComponent<ParticleSystemRenderer>();
                        if (renderer)
                        {
                            renderer.material.SetColor(FXItems[i].ColorShaderName, color);
                        }
                    }
                }
                else if (FXItems[i].Sprite)
                {
                    FXItems[i].Sprite.color = color;
                }
            }
        }
    }

    /// <summary>
    /// SetSpriteOrder
    /// </summary>
    /// <param name="layerIndex"></param>
    public override void SetSpriteOrder(int layerIndex)
    {
        base.SetSpriteOrder(layerIndex);

        // Effect visuals sit SortRange orders above or below the given order. For example,
        // layerIndex 30 with SortRange 2 gives 32 when LayerAbove is set and 28 otherwise.
        int index = LayerAbove ? layerIndex + SortRange : layerIndex - SortRange;

        for (int i = 0; i < FXItems.Length; i++)
        {
            if (FXItems[i].Particles)
            {
                var renderer = FXItems[i].Particles.GetComponent<ParticleSystemRenderer>();
                if (renderer)
                {
                    renderer.sortingOrder = index;
                }
            }
            else if (FXItems[i].Sprite)
            {
                FXItems[i].Sprite.sortingOrder = index;
            }
            else if (FXItems[i].SpriteMask)
            {
                // A mask item spans SortRange either side of that index. With index 28 and
                // SortRange 2, its back order is 26 and its front order is 30.
                FXItems[i].SpriteMask.frontSortingOrder = index + SortRange;
                FXItems[i].SpriteMask.backSortingOrder = index - SortRange;
            }
        }
    }
}
