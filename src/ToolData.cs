/*
 * Serializable tool record; the constructor sets only the integer type and brush flag, leaving
 * Asset, Brushes, MainBrushId and Id null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ToolData : BaseData
{
    public int ToolType;
    public string Asset;
    public bool IsBrush;
    public List<string> Brushes;
    public string MainBrushId;

    public ToolData(int type, bool brush)
    {
        this.ToolType = type;
        IsBrush = brush;
    }
}
