/*
 * Serializable data tying a shape type to a sprite icon and a decoy flag.
 */
using UnityEngine;

[System.Serializable]
public class ShapesSetting
{
    public ShapesType Shape;
    public Sprite Icon;
    public bool IsDecoy;
}
