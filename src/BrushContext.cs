using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-brush state that persists across the points of one stroke, and the materials it drives.
/// </summary>
[System.Serializable]
public class BrushContext
{
    // brush options
    public BrushItem Brush = new BrushItem();

    // stroke material
    public Material BrushMaterialInstance = null;

    // stroke color
    public Color Color;

    // stroke properties
    public float SegmentLeftOverDist = 0f;

    public float StrokeDist = 0f;
    public bool StrokeEnding = false;
    public bool HaveFirstEndingPoint = false;
    public List<Vector2> StrokeSegmentPoints = new List<Vector2>();
    public Vector2 StrokeEndPoint = Vector2.zero;
    public Vector2 FirstEndingPoint = Vector2.zero;
    public Red.Easing.Function TaperEaseFunc = null;
    public StrokeData PlaceholderStrokeData = new StrokeData();

    public Material StrokeMaterialInstance = null;

    public float PatternScaleAdjustment = 1f; // takes brush item pattern scale, and modifies it every time its applied (for distribution amongst multiple dabs so they don't look too stretchy)

    public long DabCount = 0;

    public void Reset()
    {
    }

    public void StartStroke()
    {
        StrokeDist = 0f;
        // Set just above one full spacing so the first point places a dab at once; e.g. spacing
        // 0.25 and size 40 give 10.1.
        SegmentLeftOverDist = (Brush.Spacing * Brush.Size)+0.1f; // start at max space so next dab is immediately placed
        StrokeEnding = false;
        StrokeEndPoint = Vector2.zero;
        HaveFirstEndingPoint = false;
        FirstEndingPoint = Vector2.zero;
        TaperEaseFunc = Red.Easing.EaseFunction(Brush.TaperEaseType);

        ApplyBrush(Brush);
    }

    public void EndStroke(Vector2 endPoint)
    {
        // The ending point is cleared so the stroke is drawn once, then drawn again when the curve
        // supplies its first ending point.
        StrokeEnding = true;
        StrokeEndPoint = endPoint;
        // have to attempt to render first stroke
        // wait for first ending point from procedural curve
        // then rerender with it
        // procedural curve is idiotic and requires next point for ending point control,
        // but ending point overshoots push the real ending point too far
        HaveFirstEndingPoint = false;
        FirstEndingPoint = Vector2.zero;
    }

    public void FinalizeStroke()
    {
    }

    #region Parameters

    /// <summary>
    /// The pattern scale is multiplied by PatternScaleAdjustment, e.g. 2 × 0.5 gives 1, so patterns
    /// spread over many dabs don't look stretched.
    /// </summary>
    public void ApplyBrush(BrushItem brush)
    {
        float patternScale = brush.PatternScale * PatternScaleAdjustment;

        if (BrushMaterialInstance != null)
        {
            if (brush.Tip != null)
            {
                BrushMaterialInstance.SetTexture("_MainTex", brush.Tip);
            }

            // if the brush has a pattern, set it
            if (brush.Pattern != null)
            {
                BrushMaterialInstance.SetTexture("_PatternTex", brush.Pattern);
                BrushMaterialInstance.SetTextureScale("_PatternTex", new Vector2(patternScale, patternScale));
            }

            if(BrushMaterialInstance.HasProperty("_ExtraTex"))
            {
                BrushMaterialInstance.SetTexture("_ExtraTex", brush.ExtraImage);
            }

            BrushMaterialInstance.SetFloat("_AlphaScale", brush.AlphaMultiplier);
        }

        if (StrokeMaterialInstance)
        {
            StrokeMaterialInstance.SetFloat("_Opacity", brush.StrokeOpacity);

            // if the brush has a pattern, set it
            if (brush.Pattern != null)
            {
                if (StrokeMaterialInstance.HasProperty("_PatternTex"))
                {
                    // When the stroke material takes the pattern, it is cleared from the brush
                    // material so it is not applied twice, when a brush material exists.
                    if (BrushMaterialInstance != null)
                    {
                        BrushMaterialInstance.SetTexture("_PatternTex", null);
                    }
                    StrokeMaterialInstance.SetTexture("_PatternTex", brush.Pattern);
                    StrokeMaterialInstance.SetTextureScale("_PatternTex", new Vector2(patternScale, patternScale));
                }
            }
        }
    }

    public void ApplyBrushColor(Color color)
    {
        Color = color;
        if (BrushMaterialInstance != null)
        {
            BrushMaterialInstance.SetColor("_Color", color);
        }
    }

    /// <summary>
    /// Sets both materials again from the stored brush and colour.
    /// </summary>
    public void ReapplyAll()
    {
        // recall this to set all props
        ApplyBrush(Brush);

        ApplyBrushColor(Color);
    }


    #endregion
}

public class DabInfo
{
    public Vector2 Pos;
    public float Rot;
    public float Scale;

    public DabInfo(Vector2 pos, float rot, float scale)
    {
        Pos = pos;
        Rot = rot;
        Scale = scale;
    }
}
