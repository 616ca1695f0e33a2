/*
 * Tints the start color of each assigned particle system; empty slots in the array are skipped.
 */
using UnityEngine;

public class ColorPopSuckFX : SimpleEffect
{
    public ParticleSystem[] ColoredParticles;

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
