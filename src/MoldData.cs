/*
 * Serializable mold record of string fields: Name, Icon, Shape, ShapeBlur and Shading.
 */
using System;

[Serializable]
public class MoldData : BaseData
{
    public string Name;
    public string Icon;
    public string Shape;
    public string ShapeBlur;
    public string Shading;
}
