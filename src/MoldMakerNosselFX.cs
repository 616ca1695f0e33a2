/*
 * Nozzle spray effect. SetColor gives each non-null particle system in ColoredParticles the new
 * start color, and other settings stay as authored.
 */
using UnityEngine;

/// <summary>
/// MoldMakerNosselFX
/// </summary>
public class MoldMakerNosselFX : SimpleEffect
{
    public ParticleSystem[] ColoredParticles;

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
    }
}
