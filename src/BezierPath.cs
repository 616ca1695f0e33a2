/*
 * Evaluates cubic Bezier curves and appends sampled points to PathPoints. CreateCurve walks the
 * control list in overlapping groups of four, where each group shares its last point with the
 * next. It adds the t=0 point once, then PointCount / _segments samples per group. It never
 * clears, so callers set PointCount and call DeletePath before rebuilding.
 */
using System.Collections.Generic;
using UnityEngine;



public class BezierPath
{
    public const int CURVE_POINTS = 4;

    public List<Vector3> PathPoints;
    public int PointCount;
    private int _segments = 10;

    public BezierPath()
    {
        PathPoints = new List<Vector3>();
    }



    /// <summary>
    /// Uses the Bernstein form (1-t)^3 p0 + 3(1-t)^2 t p1 + 3(1-t) t^2 p2 + t^3 p3, so t=0 returns
    /// p0 and t=1 returns p3.
    /// </summary>
    private Vector3 CalculateBezierPath(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        Vector3 point = new Vector3();

        float t2 = t * t;
        float oneMinT = 1f - t;
        float oneMinT2 = oneMinT * oneMinT;

        point = oneMinT2 * oneMinT * p0;
        point += 3 * oneMinT2 * t * p1;
        point += 3 * oneMinT * t2 * p2;
        point += t2 * t * p3;

        return point;
    }
    

    public void CreateCurve(List<Vector3> controlPoints)
    {
        if(controlPoints.Count < CURVE_POINTS)
        {
            Debug.LogErrorFormat("BezierPath requires {0} points!", CURVE_POINTS);
            return;
        }

        // With exactly four control points this is 1, so PointCount 10 gives samples at t = 0.1
        // through 1.0, which makes eleven points with the t=0 one.
        _segments = Mathf.RoundToInt(controlPoints.Count / 3);

        for (int i = 0; i < controlPoints.Count - 3; i += 3)
        {
            Vector3 p0 = controlPoints[i];
            Vector3 p1 = controlPoints[i + 1];
            Vector3 p2 = controlPoints[i + 2];
            Vector3 p3 = controlPoints[i + 3];


            if (i == 0)
                PathPoints.Add(CalculateBezierPath(p0, p1, p2, p3, 0));

            for (int j = 1; j <= PointCount / _segments; j++)
            {
                float segt = 1f / (PointCount / _segments) * j;
                Vector3 pix = new Vector3();
                pix = CalculateBezierPath(p0, p1, p2, p3, segt);
                PathPoints.Add(pix);
            }

        }

    }



    public void DeletePath()
    {
        PathPoints.Clear();
    }

}
