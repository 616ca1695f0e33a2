using System.Collections.Generic;
using UnityEngine;
using Red;

public static class ColoringUtils
{
    /// <summary>
    /// Places dabs along the points at spacing proportional to the current size, carrying leftover
    /// distance between calls so spacing stays even across segments.
    /// </summary>
    public static void CalculateDabs(List<Vector2> strokePoints, List<DabInfo> dabs, BrushContext brushContext)
    {
        if (strokePoints.Count < 2)
        {
            return;
        }

        // Stops adding dabs once the list passes this count.
        const int maxDabCount = 5000000;

        // start with leftover distance from last segment
        float segmentLeftOverDist = brushContext.SegmentLeftOverDist;

        // setup starting point
        Vector2 currP = strokePoints[0];

        // loop over all points
        for (int i = 0; i < strokePoints.Count;)
        {
            Vector2 nextP = strokePoints[i];

            Vector2 delta = nextP - currP;

            // Figure out distance between current point and next point
            float dist = delta.magnitude;

            // calculate the brush size to use
            float brushSize = brushContext.Brush.Size;
            if (brushContext.Brush.TaperLength > 0.0f)
            {
                // Taper length scales with brush size, with a floor of 0.25 so the division below
                // never uses zero.
                float taperLength = Mathf.Max(0.25f, brushContext.Brush.TaperLength * brushContext.Brush.Size);
                float taperSize = 1.0f;

                // if we are still near the beginning of the stroke, lerp smaller
                if (brushContext.StrokeDist < taperLength)
                {
                    // Size grows from 0 at the stroke start to full at taperLength, e.g. a length
                    // of 10 and a distance of 4 give 0.4.
                    taperSize = 1.0f - Mathf.Clamp01((taperLength - brushContext.StrokeDist) / taperLength);
                }

                // if we are near the end of the stroke, lerp smaller
                if (brushContext.StrokeEnding)
                {
                    // The first point seen while ending fixes the start of the end taper.
                    if (!brushContext.HaveFirstEndingPoint)
                    {
                        brushContext.FirstEndingPoint = currP;
                        brushContext.HaveFirstEndingPoint = true;
                    }

                    Vector2 strokeEnd = brushContext.StrokeEndPoint;
                    float distToStrokeEnd = (currP - strokeEnd).magnitude;

                    // only taper at the end if this is a short stroke
                    float taperDistToUse = Mathf.Min(taperLength, (strokeEnd - brushContext.FirstEndingPoint).magnitude);

                    if (distToStrokeEnd < taperDistToUse)
                    {
                        taperSize = Mathf.Min(taperSize, 1.0f - Mathf.Clamp01((taperDistToUse - distToStrokeEnd) / taperDistToUse));
                    }
                }

                // adjust it by the taper amount
                if (taperSize < 1.0f)
                {
                    if (brushContext.TaperEaseFunc != null)
                    {
                        taperSize = brushContext.TaperEaseFunc(0.0f, 1.0f, taperSize);
                    }

                    brushSize = Mathf.Lerp(0.0f, brushContext.Brush.Size, taperSize);
                    // Size and spacing both have a floor of 0.25 so dabs never vanish and the loop
                    // always advances.
                    brushSize = Mathf.Max(0.25f, brushSize);
                }
            }

            // calculate the real brush dab spacing
            float dabSpacing = Mathf.Max(0.25f, brushContext.Brush.Spacing * brushSize);

            // The index advances only when no dab fits, so one segment can produce many dabs.
            if (dist + segmentLeftOverDist < dabSpacing)
            {
                // not far enough yet, increase the distance and move on
                segmentLeftOverDist += dist;
                currP = nextP;

                i++;
            }
            else
            {
                // Determine how far along between the two points you
                // actually want to move along the line before rendering the
                // dab.  Note that if there is "left over" distance from the
                // last segment, we want to bring that into account as well.

                float progressDist = dabSpacing - segmentLeftOverDist;
                if (!Mathf.Approximately(dist, 0.0f))
                {
                    // Steps exactly one spacing along the segment from the current position,
                    // subtracting distance already carried over.
                    currP = currP + ((delta / dist) * progressDist);
                }

                // get rotation and scale
                float rotationInDegrees = brushContext.Brush.Rotation;

                float dabSize = Mathf.Approximately(brushContext.Brush.Size, 0.0f) ? 0.0f : brushSize / brushContext.Brush.Size;
                dabs.Add(new DabInfo(currP, rotationInDegrees, dabSize));
                brushContext.StrokeDist += dabSpacing;
                segmentLeftOverDist = 0f;

                if (dabs.Count > maxDabCount)
                {
                    break;
                }
            }
        }

        // save left over distance
        brushContext.SegmentLeftOverDist = segmentLeftOverDist;

        bool addExtraDots = false;

        // Very short ending strokes get extra dabs stacked at the end point so a tap leaves a
        // visible dot.
        if (brushContext.Brush.Size > 0.0f && brushContext.StrokeEnding && brushContext.StrokeDist <= 10f)
        {
            addExtraDots = true;
        }

        if (addExtraDots && brushContext.Brush.ExtraDotDabs > 0)
        {
            Vector3 surfacePoint = brushContext.StrokeEndPoint;
            float rotationInDegrees = brushContext.Brush.Rotation;
            float dabSize = Mathf.Approximately(brushContext.Brush.Size, 0.0f) ? 0.0f : 1.0f;
            for (int i = 0; i < brushContext.Brush.ExtraDotDabs; i++)
            {
                dabs.Add(new DabInfo(surfacePoint, rotationInDegrees, dabSize));
            }
        }
    }
}
