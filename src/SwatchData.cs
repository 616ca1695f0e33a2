/*
 * Serializable swatch whose Color is a hex string; the Color overload writes RGB hex without alpha
 * or a leading '#'. Both constructors store the name argument in Id, not Name.
 */
using System;
using UnityEngine;

[Serializable]
public class SwatchData : BaseData
{
    public string Name;
    public string Color;

    public SwatchData(Color c, string name)
    {
        Color = ColorUtility.ToHtmlStringRGB(c);
        Id = name;
    }

    public SwatchData(string hex, string name)
    {
        Color = hex;
        Id = name;
    }
}
