/*
 * Serializable rough-pattern record. The constructor stores the name argument as Id along with the
 * pattern id, which leaves PatternScale at zero and BushPresetId and ColorMap null.
 */
using System;

using System.Collections.Generic;


[Serializable]
public class RoughPatternData : BaseData
{
    public string PatternId;
    public string BushPresetId;
    public float PatternScale;
    public List<ColorMapData> ColorMap;

    public RoughPatternData(string name, string pattern)
    {
        Id = name;
        PatternId = pattern;
    }
}
