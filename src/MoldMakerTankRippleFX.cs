/*
 * Tints a ripple effect. Standard particle systems get the color as their start color. Mesh
 * particle systems get it on their renderer's material instead. Empty array slots and systems
 * without a renderer are skipped.
 */
using UnityEngine;

public class MoldMakerTankRippleFX : SimpleEffect
{
    public ParticleSystem[] ColoredParticles;

    public ParticleSystem[] ColoredMeshParticles;
    public void SetColor(Color color)
    {
        for (int i = 0; i < ColoredParticles.Length; i++)
        {
            if (ColoredParticles[i])
            {
                ParticleSystem.MainModule main = ColoredParticles[i].main;
                main.startColor = color;
            }
        }

        for (int i = 0; i < ColoredMeshParticles.Length; i++)
        {
            if (ColoredMeshParticles[i])
            {
                ParticleSystemRenderer renderer = ColoredMeshParticles[i].GetComponent<ParticleSystemRenderer>();
                if (renderer)
                    renderer.material.color = color;
            }
        }
    }
}
