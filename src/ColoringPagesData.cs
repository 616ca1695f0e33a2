/*
 * Serializable data file holding the coloring pages, the ids of featured pages, and four integer
 * settings for new-release and recently-colored limits.
 */
using System;

using System.Collections.Generic;

[Serializable]
public class ColoringPagesData : DataFile
{
    public int NewReleaseThreshold;
    public int NewReleaseMinBalance;
    public int RecentlyColoredMin;
    public int RecentlyColoredMax;
    public List<ColoringPageData> Pages = new List<ColoringPageData>();
    public List<string> FeaturedPages = new List<string>();
}
