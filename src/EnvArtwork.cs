/*
 * Shows a sprite on the Artwork renderer at a uniform Scale, 0.33 by default, and does nothing
 * without a renderer.
 */
using Red;
using UnityEngine;

public class EnvArtwork : MonoBehaviour
{
	public SpriteRenderer Artwork;

	public float Scale = 0.33f;

	public EnvArtwork()
	{
	}

	public void DisplayArtwork(Sprite image)
	{
		if (Artwork != null)
		{
			Artwork.sprite = image;
			Artwork.transform.localScale = Vector3.one * Scale;
		}
	}
}
