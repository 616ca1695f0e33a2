using UnityEngine;

/// <summary>
/// Holds the colour gradient drawn over a UI background (the loading screen, the coloring room).
/// Callers swap EffectGradient to change the look.
/// </summary>
public class GradientEffect : MonoBehaviour
{
	public Gradient EffectGradient;
}
