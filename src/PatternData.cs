/*
 * Serializable pattern record with a thumbnail, the id of the rough pattern it links to, a
 * user-generated flag and input colors. The constructor leaves InputColors and Id null.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

[Serializable]
public class PatternData : BaseData
{
    public string TextureThumb;
    public string RoughPatternId;
    public bool UserGenerated;
    public List<Color> InputColors;

    public PatternData(string thumb, string roughId, bool user)
    {
        TextureThumb = thumb;
        RoughPatternId = roughId;
        UserGenerated = user;
    }
}
