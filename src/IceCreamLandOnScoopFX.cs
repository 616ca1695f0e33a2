/*
 * Sets the start color of each assigned particle system, skipping empty slots, so landing
 * particles can take on a given color.
 */
using UnityEngine;

public class IceCreamLandOnScoopFX : SimpleEffect
{
  public ParticleSystem[] ColoredParticles;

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
  }
}
