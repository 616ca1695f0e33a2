/*
 * Serializable pair of float Point and Range set by the constructor, which leaves the inherited Id
 * unset.
 */
using System;

[Serializable]
public class ColorMapData : BaseData
{
    public float Point;
    public float Range;

    public ColorMapData(float pt, float range)
    {
        Point = pt;
        Range = range;
    }
}
