/*
 * Pattern record built from a pattern entry and its rough data: id, brush, color map, input colors
 * and scale. Sprites and textures are set later.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class PatternItem : BaseData
{
	public Sprite Thumbnail;
	public Sprite Roller;
	public string BrushId;
	public List<ColorMapData> ColorMap;
    public List<Color> InputColors;
	public Texture TemplateImage;
	public Texture GradientImage;
	public bool BasicType;
	public string Name;
	public float PatternScale;


    public PatternItem(PatternData pat, RoughPatternData rough)
    {
        Name = pat.TextureThumb;
        Id = pat.Id;
        BrushId = rough.BushPresetId;
        ColorMap = rough.ColorMap;
        InputColors = pat.InputColors;
        // Patterns that were not user generated count as basic.
        BasicType = !pat.UserGenerated;
        PatternScale = rough.PatternScale;
    }
	
	/// <summary>
	/// Two-line debug text with the name, id and brush.
	/// </summary>
	public override string ToString ()
	{
		StringBuilder s = new StringBuilder();
		s.AppendLine("Pattern: " + Name + " - ID: " + Id);
		s.AppendLine("    Brush: " + BrushId);
		return s.ToString();
	}
}
