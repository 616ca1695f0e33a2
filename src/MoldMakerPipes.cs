/*
 * Colors and animates the pipes. SetColor pushes one color to particle start colors, mesh
 * materials and sprites, then sends a darkened copy to a second group of meshes. Drain fires the
 * animator's "Drain" trigger.
 */
using UnityEngine;

/// <summary>
/// MoldMakerPipes
/// </summary>
public class MoldMakerPipes : MonoBehaviour
{
    public Animator PipesAnimator;

    public ParticleSystem[] ColoredParticles;
    public MeshRenderer[] ColoredMeshes;
    public string[] ColoredMeshShaderNames;
    public SpriteRenderer[] ColoredSprites;
    public MeshRenderer[] ColoredDarkerMeshes;
    public float ColorDarkenAmount = 0.5f;

    /// <summary>
    /// SetColor
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        for (int i = 0; i < ColoredParticles.Length; i++)
        {
            if (ColoredParticles[i])
            {
                var main = ColoredParticles[i].main;
                main.startColor = color;
            }
        }

        for (int i = 0; i < ColoredMeshes.Length; i++)
        {
            if (ColoredMeshes[i])
            {
                var renderer = ColoredMeshes[i];
                // Property names come from ColoredMeshShaderNames by the same index as the mesh.
                // The darker meshes below reuse that array by their own index, so it needs an
                // entry for each index used in either loop.
                renderer.material.SetColor(ColoredMeshShaderNames[i], color);
            }
        }

        for (int i = 0; i < ColoredSprites.Length; i++)
        {
            if (ColoredSprites[i])
            {
                var renderer = ColoredSprites[i];
                renderer.color = color;
            }
        }

        // Darken
        color = DarkenColor(color, ColorDarkenAmount);
        for (int i = 0; i < ColoredDarkerMeshes.Length; i++)
        {
            if (ColoredDarkerMeshes[i])
            {
                var renderer = ColoredDarkerMeshes[i];
                renderer.material.SetColor(ColoredMeshShaderNames[i], color);
            }
        }
    }

    /// <summary>
    /// Scales red, green and blue by darkness and keeps alpha. With darkness 0.5, (0.8, 0.4, 0.2,
    /// 1) becomes (0.4, 0.2, 0.1, 1). A value above 1 brightens instead.
    /// </summary>
    Color DarkenColor(Color color, float darkness)
    {
        var r = color.r;
        var g = color.g;
        var b = color.b;

        // Darken
        r *= darkness;
        g *= darkness;
        b *= darkness;

        return new Color(r, g, b, color.a);
    }

    /// <summary>
    /// Drain
    /// </summary>
    public void Drain()
    {
        PipesAnimator.SetTrigger("Drain");
    }
}
