/*
 * Tints one splat effect a single colour. It sets the start colour of the plain particle systems,
 * and a named colour property on the material of each mesh particle renderer and each mesh. Each
 * shader name array is matched by index to its list and must be at least as long. Reading
 * Renderer.material gives each renderer its own material instance, so the tint does not change the
 * shared material.
 */
using UnityEngine;
using Red;

public class RoboLogicBallSplatFX : SimpleEffect
{
    public ParticleSystem[] ColoredParticles;
    public ParticleSystem[] ColoredMeshParticles;
    public string[] ColoredMeshParticleShaderNames;
    public MeshRenderer[] ColoredMeshes;
    public string[] ColoredMeshesShaderNames;

    public void SetColor(Color color)
    {
        for (int i = 0; i < ColoredParticles.Length; i++)
        {
            if(ColoredParticles[i])
            {
                ParticleSystem.MainModule main = ColoredParticles[i].main;
                main.startColor = color;
            }
        }
        for (int i = 0; i < ColoredMeshParticles.Length; i++)
        {
            if(ColoredMeshParticles[i])
            {
                ParticleSystemRenderer rend = ColoredMeshParticles[i].GetComponent<ParticleSystemRenderer>();
                if(rend)
                {
                    rend.material.SetColor(ColoredMeshParticleShaderNames[i], color);
                }
            }
        }
        for (int i = 0; i < ColoredMeshes.Length; i++)
        {
            if(ColoredMeshes[i])
            {
                ColoredMeshes[i].material.SetColor(ColoredMeshesShaderNames[i], color);
            }
        }
    }
}
