using UnityEngine;

[System.Serializable]
public class ColorBotsColorPattern
{
	public Color Color;
	public int ColorIndex;					// grabbing the parts of the colorPattern for faster 'Equals' check
	public int PatternIndex;

	// Equals compares only the two indices - and not the color itself or the sprite
	// the only reason we use the color data is because we find the sprites by index in the palette
	public bool Equals(ColorBotsColorPattern colorPattern)
	{
		if (colorPattern == null)
			return false;

		return (ColorIndex == colorPattern.ColorIndex && PatternIndex == colorPattern.PatternIndex);
	}
}
