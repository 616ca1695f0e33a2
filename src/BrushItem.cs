/*
 * Brush settings in two forms: BrushItem holds loaded Unity assets (materials, mesh, textures)
 * with numeric stroke settings, while BrushData keeps the same settings with assets named by
 * strings and the ease type as a plain int. BrushesData groups the brush list with
 * ReplacementBrushData entries, each pairing a graphics device type name with a brush id and a
 * replacement brush id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Red;
using GameTools;

#region Brush Data

[Serializable]
public class BrushItem : BaseData
{
  public Material BrushMaterial;
  public Mesh BrushMesh;
  public string BrushMeshPrefabName;
  public Texture Tip;
  public Texture Pattern;
  public Texture ExtraImage;
  public Material StrokeMaterial;

  public float Size;
  public float Spacing;
  public float AlphaMultiplier;
  public float PatternScale;
  public float TaperLength;
  public EaseType TaperEaseType;
  public float Rotation;
  public float StrokeOpacity = 1.0f;
  public int ExtraDotDabs;

  /// <summary>
  /// Shallow copy: the clone shares the same Material, Mesh and Texture objects rather than
  /// duplicating them.
  /// </summary>
  public BrushItem Copy()
  {
    return MemberwiseClone() as BrushItem;
  }

  /// <summary>
  /// Overwrites this item in place with every brush field of the other, including Id, so anything
  /// holding this object sees the new settings. Asset references end up shared with the other item.
  /// </summary>
  public void ApplyItem(BrushItem other)
  {
    // copy over all the fields from the other item
    Id = other.Id;
    BrushMaterial = other.BrushMaterial;
    BrushMesh = other.BrushMesh;
    Tip = other.Tip;
    Pattern = other.Pattern;
    ExtraImage = other.ExtraImage;
    StrokeMaterial = other.StrokeMaterial;

    Size = other.Size;
    Spacing = other.Spacing;
    AlphaMultiplier = other.AlphaMultiplier;
    PatternScale = other.PatternScale;
    TaperLength = other.TaperLength;
    TaperEaseType = other.TaperEaseType;
    Rotation = other.Rotation;
    StrokeOpacity = other.StrokeOpacity;

    BrushMeshPrefabName = other.BrushMeshPrefabName;
    ExtraDotDabs = other.ExtraDotDabs;
  }
}
#endregion

#region Brush Data Objects

[Serializable]
public class BrushData : BaseData  
{
  public string Name;
  public string Icon;

  public string BrushMaterial;
  public string BrushMesh;
  public string Tip;
  public string Pattern;
  public string ExtraImage;
  public string StrokeMaterial;

  public float Size;
  public float Spacing;
  public float AlphaMultiplier;
  public float PatternScale;
  public float TaperLength;
  public int TaperEaseType;
  public float Rotation;
  public float StrokeOpacity = 1.0f;
  public int ExtraDotDabs;
}

[Serializable]
public class BrushesData : DataFile
{
  public List<BrushData> Brushes;
  public List<ReplacementBrushData> ReplacementBrushes;
}

[Serializable]
public class ReplacementBrushData
{
  public string GraphicsDeviceType;
  public string BrushId;
  public string ReplacementBrushId;
}

#endregion
