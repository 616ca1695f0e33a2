/*
 * Generates points in a rectangle so that no two of them are closer than a minimum distance.
 * SamplePoints builds a single-use instance that holds the rectangle and grid geometry. Sample
 * seeds one random point, then repeatedly picks a random active point and tries candidates in a
 * ring around it; an active point is retired once none of its candidates fit. A background grid,
 * with cells small enough that each cell holds at most one point, limits each distance check to
 * nearby cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class PoissonDiskSampler
{
    /// <summary>
    /// Sample stops adding points once the output reaches this count, so a large region with a tiny
    /// distance is cut short instead of growing without bound.
    /// </summary>
    public static int MAX_POINTS = 100000;
    
    int pointsToGenerate = 0;
    Vector2 p0;
    Vector2 p1;
    Vector2 dimensions;
    float cellSize;
    float minDist;
    int gridWidth;
    int gridHeight;

    private PoissonDiskSampler(float x0, float y0, float x1, float y1, float minDist, int pointsToGenerate)
    {
        p0 = new Vector2(x0, y0);
        p1 = new Vector2(x1, y1);
        dimensions = new Vector2(x1 - x0, y1 - y0);

        this.minDist = minDist;
        this.pointsToGenerate = pointsToGenerate;

        // With sides of minDist/√2, a cell's diagonal equals minDist, so two accepted points can
        // never share a cell; a minDist of 1 gives cells about 0.707 wide.
        cellSize = minDist / Mathf.Sqrt(2);

        // The +1 covers the partial cell at the far edge. For example, a width of 30 with a
        // minDist of 1 gives (int)(30/0.707)+1 = 43 columns.
        gridWidth = (int)(dimensions.x / cellSize) + 1;
        gridHeight = (int)(dimensions.y / cellSize) + 1;
    }
    
    /// <summary>
    /// Public function for creating points inside a rectangular region, with a given minimum distance.
    /// </summary>
    /// <returns>The points.</returns>
    /// <param name="region">The region to fill with points.</param>
    /// <param name="minimumDistance">Minimum distance between two generated points.</param>
    /// <param name="pointsToGenerate">Number of candidate points tried around each active point.</param>
    public static List<Vector2> SamplePoints(Rect region, float minimumDistance, int pointsToGenerate = 30)
    {
        PoissonDiskSampler instance = new PoissonDiskSampler(region.xMin, region.yMin, region.xMax, region.yMax, minimumDistance, pointsToGenerate);
        return instance.Sample();
    }

    List<Vector2> Sample()
    {
        var activeList = new List<Vector2>();
        var pointList = new List<Vector2>();

        // A jagged grid of per-cell point lists, indexed by column and then by row.
        List<Vector2>[][] grid = new List<Vector2>[gridWidth][];
        for (int i = 0; i < gridWidth; i++)
        {
            grid[i] = new List<Vector2>[gridHeight];
            for (int j = 0; j < gridHeight; j++)
            {
                grid[i][j] = new List<Vector2>();
            }
        }

        AddFirstPoint(grid, activeList, pointList);

        // Every try runs even after a success, so one pass can add several points; the active
        // point is removed only when all of its tries fail.
        while ((activeList.Count > 0) && (pointList.Count < MAX_POINTS))
        {
            int index = Random.Range(0, activeList.Count);
            Vector2 point = activeList[index];
            bool found = false;
            for (int tries = 0; tries < pointsToGenerate; tries++)
            {
                found |= AddNextPoint(grid, activeList, pointList, point);
            }

            if (!found)
            {
                // The index is still valid here because new points are only ever appended to the
                // end of the list.
                activeList.RemoveAt(index);
            }
        }

        return pointList;
    }

    bool AddNextPoint(List<Vector2>[][] grid, List<Vector2> activeList, List<Vector2> pointList, Vector2 point)
    {
        bool found = false;
        Vector2 q = GenerateRandomAround(point, minDist);

        // Keeping the candidate below p1 keeps its cell index under gridWidth and gridHeight. The
        // lower x bound is inclusive and the lower y bound is exclusive.
        if (q.x >= p0.x && q.x < p1.x && q.y > p0.y && q.y < p1.y)
        {
            int qx, qy;
            PointDoubleToInt(q, p0, cellSize, out qx, out qy);
            bool close = false;

            // check 2 cells from the new point
            for (int x = Mathf.Max(0, qx - 2); x < Mathf.Min(gridWidth, qx + 3) && !close; x++)
            {
                // A conflicting point lies within minDist, which is about 1.41 cells, so a 5x5
                // block of cells around the candidate, clamped at the grid edges, is enough.
                for (int y = Mathf.Max(0, qy - 2); y < Mathf.Min(gridHeight, qy + 3) && !close; y++)
                {
                    foreach (Vector2 r in grid[x][y])
                    {
                        if (Vector2.Distance(r, q) < minDist)
                        {
                            close = true;
                            break;
                        }
                    }
                }
            }

            if (!close)
            {
                found = true;
                activeList.Add(q);
                pointList.Add(q);
                grid[qx][qy].Add(q);
            }
        }

        return found;
    }

    void AddFirstPoint(List<Vector2>[][] grid, List<Vector2> activeList, List<Vector2> pointList)
    {
        // The seed point is uniform over the rectangle. Random.value can return 1, which lands on
        // the far edge and still maps inside the grid because of the extra column and row.
        float d = Random.value;
        float xr = p0.x + dimensions.x * d;
        d = Random.value;
        float yr = p0.y + dimensions.y * d;

        Vector2 p = new Vector2(xr, yr);

        int x, y;
        PointDoubleToInt(p, p0, cellSize, out x, out y);
        grid[x][y].Add(p);
        activeList.Add(p);
        pointList.Add(p);
    }

    static void PointDoubleToInt(Vector2 pointDouble, Vector2 origin, float cellSize, out int x, out int y)
    {
        // Casting truncates toward zero, which equals floor here because accepted points never lie
        // left of or below the origin.
        x = (int)((pointDouble.x - origin.x) / cellSize);
        y = (int)((pointDouble.y - origin.y) / cellSize);
    }

    static Vector2 GenerateRandomAround(Vector2 center, float minDist)
    {
        float d = Random.value;
        // Candidates land in the ring between minDist and 2*minDist from the centre, at a
        // uniformly random angle; using sin for x and cos for y only changes where angle zero
        // points.
        float radius = minDist + minDist * d;
        d = Random.value;
        float angle = d * Mathf.PI * 2;

        float newX = radius * Mathf.Sin(angle);
        float newY = radius * Mathf.Cos(angle);

        Vector2 point = new Vector2(center.x + newX, center.y + newY);
        return point;
    }

}
