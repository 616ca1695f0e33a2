/*
 * Serializable record for one coloring book. Its constructor takes the Id, name, cover and release
 * day, marks the book active, and starts both tag lists empty rather than null.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class ColoringBookData : BaseData
{
    public string Name;
    public int ReleaseDay;
    public string Cover;
    public bool Active;
    public List<string> PageTags;
    public List<string> GroupTags;

    public ColoringBookData(string id, string name, string asset, int day)
    {
        Id = id;
        Cover = asset;
        Name = name;
        ReleaseDay = day;
        Active = true;
        GroupTags = new List<string>();
        PageTags = new List<string>();
    }
}
