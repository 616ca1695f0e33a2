/*
 * Serializable record pairing a shape name with an Object string, plus the inherited Id.
 */
using System;

[Serializable]
public class ShapeObjectsData : BaseData
{
    public string Name;
    public string Object;
}
