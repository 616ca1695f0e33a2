/*
 * Pairs a shape type with a color in serializable form, and compares two pairs by exact shape and
 * by ColorUtils color comparison.
 */
using UnityEngine;

[System.Serializable]
public class ShapeColorSetting
{
    public ShapesType Shape;
    public Color Color;

    public ShapeColorSetting(ShapesType Shape, Color Color)
    {
        this.Shape = Shape;
        this.Color = Color;
    }

    public bool Equals(ShapeColorSetting shapeColor)
    {
        // A null argument never matches.
        if (shapeColor == null)
            return false;

        return ((Shape == shapeColor.Shape) && ColorUtils.CompareColors(Color, shapeColor.Color, false));
    }
}
