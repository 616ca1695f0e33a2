/*
 * Applies one colour as the start colour of every assigned particle system that is not null.
 */
using UnityEngine;

public class ColorPopBallSplatFX : SimpleEffect
{
    public ParticleSystem[] ColoredParticles;

    public void SetColor(Color color)
    {
        for (int a = 0; a < ColoredParticles.Length; a++)
        {
            if (ColoredParticles[a])
            {
                // The main module is a struct handle, but assigning through it still writes to the
                // particle system.
                var main = ColoredParticles[a].main;
                main.startColor = color;
            }
        }
    }
}
