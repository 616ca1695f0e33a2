using System;

using System.Collections.Generic;

/// <summary>
/// One colouring page and its assets and tags.
/// </summary>
[Serializable]
public class ColoringPageData : BaseData
{
    public string Name;
    public int ReleaseDay;
    public string PageThumb;
    public string PageAsset;
    public string RegionsAsset;
    public bool Vector;
    public List<int> Features;
    public List<string> Tags;

    /// <summary>
    /// ReleaseDay is taken from the day argument and Features starts with only None.
    /// </summary>
    public ColoringPageData(string id, string name, string thumb, string asset, float day)
    {
        Id = id;
        Name = name;
        PageThumb = thumb;
        PageAsset = asset;
        ReleaseDay = (int)day;

        Features = new List<int>();
        Features.Add((int)ColoringPageFeature.None);

        Tags = new List<string>();
    }
}
