/*
 * Recolors a tank effect. SetColor sets the start color of each plain colored particle system,
 * then writes the color into the material of each mesh particle system. For each mesh system it
 * uses the shader property name at the same index. Null entries are skipped.
 */
using UnityEngine.Rendering;

using UnityEngine;

/// <summary>
/// MoldMakerModifierTankFX
/// </summary>
public class MoldMakerModifierTankFX : SimpleEffect
{
    public ParticleSystem[] ColoredParticles;
    public ParticleSystem[] ColoredMeshParticles;
    /// <summary>
    /// This array runs parallel to ColoredMeshParticles and needs an entry at each of its indices.
    /// </summary>
    public string[] ColoredMeshShaderNames;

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

        for (int i = 0; i < ColoredMeshParticles.Length; i++)
        {
            if (ColoredMeshParticles[i])
            {
                var renderer = ColoredMeshParticles[i].GetComponent<ParticleSystemRenderer>();
                if (renderer)
                {
                    renderer.material.SetColor(ColoredMeshShaderNames[i], color);
                }
            }
        }
    }
}
