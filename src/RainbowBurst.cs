using UnityEngine;

/// <summary>
/// The sparkle burst at the tip of the reward meter. Burst moves it to the given position and plays
/// its particle systems, scaled from MinScale to MaxScale by the share of the meter that the reward
/// fills (0 to 1).
/// </summary>
public class RainbowBurst : MonoBehaviour
{
	public float MinScale = 0.5f;
	public float MaxScale = 1.5f;

	public void Burst(Vector3 position, float percent)
	{
		transform.position = position;
		transform.localScale = Vector3.one * Mathf.Lerp(MinScale, MaxScale, Mathf.Clamp01(percent));
		gameObject.SetActive(true);

		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
		{
			particles.Play();
		}
	}
}
