/*
 * Turns pointer positions into brush stamps inside the page rectangle of a scene ArtCanvas.
 * Construction runs Reset, which builds the stamp shapes and caches the page's position and size.
 * A stroke starts with StartDraw. Each ContinueDraw then compares the new point with the last
 * stamped one and either stamps once, fills a straight line, or fills a quadratic Bezier bent
 * along the previous direction. EditTempCanvas is the one place that records the last position, so
 * every path passes its points through it.
 */
using UnityEngine;

public class TestBrush
{
    private RectTransform ArtRect;

    private IntVec2 RectPos;
    private IntVec2 RectSize;

    public bool IsDrawing
    {
        get { return _drawing; }
    }
    private bool _drawing = false;
    private IntVec2 LastIntPos;
    private Vector3 LastScreenPos;
    private ArtCanvas _page;
    private Vector3 LastDirection;

    private Stamp FadedCircle;

    private Stamp CircleBrush;

    public TestBrush()
    {
        Reset();
    }

    public void Reset()
    {
        DefineCircleBrush();
        DefineSmallFadedCircle();
        // Requires an active GameObject named Canvas carrying an ArtCanvas; GameObject.Find
        // returns null otherwise and the GetComponent call throws. Position and size are truncated
        // to whole pixels.
        GameObject canvasGO = GameObject.Find("Canvas");
        _page = canvasGO.GetComponent<ArtCanvas>();
        _page.Initialize();

        RectPos = new IntVec2((int) _page.PageRect.anchoredPosition.x, (int) _page.PageRect.anchoredPosition.y);
        RectSize = new IntVec2((int) _page.PageRect.sizeDelta.x, (int) _page.PageRect.sizeDelta.y);
    }

    public void ClearArtCanvas()
    {
        // A zero LastDirection forces the next long gap through DrawLine, since a curve needs a
        // previous direction.
        LastScreenPos = Vector3.zero;
        LastDirection = Vector3.zero;
    }

    public void StartDraw(Vector3 originalPos)
    {
        _drawing = true;
        EditTempCanvas(originalPos, Color.blue, true);
    }

    public void ContinueDraw(Vector3 endPoint)
    {
        IntVec2 intPos = new IntVec2((int) endPoint.x, (int) endPoint.y);
        // Points inside the same whole pixel as the last stamp are skipped.
        if (intPos == LastIntPos)
        { return; }
        float deltaX = Mathf.Abs(endPoint.x - LastScreenPos.x );
        float deltaY = Mathf.Abs(endPoint.y - LastScreenPos.y);

        // The gap is the larger axis distance. Example: last (100,100) and new (103,110) give
        // deltaX 3, deltaY 10 and gap 10. A gap under 4 stamps once; under 16, or with no
        // direction yet, draws a line; 16 and above draws a curve.
        float gap =  deltaX > deltaY ? deltaX : deltaY;
        if (gap < 4f)
        {
            EditTempCanvas(endPoint, Color.blue, true);
            return;
        }

        if (gap < 16f || LastDirection == Vector3.zero)
        {
            DrawLine(endPoint, gap);
        }
        else
        {
            DrawCurve(endPoint, gap);
        }
    }

    public void DrawCurve(Vector3 endPoint, float gap)
    {
        int splits = Mathf.FloorToInt(gap);

        int pointCount = splits * 2;
        // The control point sits 0.4 times the gap along the previous direction, so the curve
        // leaves the last point following the stroke; with gap 20 it lies 8 pixels ahead.
        float mod = gap * 0.4f;
        double[] inputPoints = new double[6];
        // Start
        inputPoints[0] = LastScreenPos.x;
        inputPoints[1] = LastScreenPos.y;

        // Control Point
        inputPoints[2] = LastScreenPos.x + (LastDirection.x * mod);
        inputPoints[3] = LastScreenPos.y + (LastDirection.y * mod);

        // End
        inputPoints[4] = endPoint.x;
        inputPoints[5] = endPoint.y;
        double[] curve = new double[pointCount];
        BezierCurve bezier = new BezierCurve();

        // Asks for pointCount/2 points, one per whole pixel of gap, into the array of pointCount
        // doubles; the final two pairs set LastDirection for the next segment.
        bezier.Bezier2D(inputPoints, pointCount/ 2, ref curve);

        for (int i = 1; i != pointCount - 1; i += 2 )
        {
            Vector3 fillPoint = new Vector3((float)curve[i + 1], (float)curve[i], 0f);
            EditTempCanvas(fillPoint, Color.blue, false);
        }
        Vector3 point1 = new Vector3((float)curve[pointCount-4], (float)curve[pointCount - 3], 0f);
        Vector3 point2 = new Vector3((float)curve[pointCount - 2], (float)curve[pointCount - 1], 0f);

        LastDirection = (point2 -point1).normalized;
    }

    public void DrawLine(Vector3 endPoint, float gap)
    {
        int splits = Mathf.FloorToInt(gap);
        float lerpMod = 1f/gap;

        // The start is copied first because each EditTempCanvas call moves LastScreenPos.
        Vector3 startPoint = LastScreenPos;
            // Steps t = i/gap for i up to floor(gap). Example: gap 10.5 gives 11 stamps, with t
            // ending at about 0.95, just short of the end point.
            for (int i = 0; i <= splits; i++)
            {
                Vector3 fillPoint = Vector3.Lerp(startPoint, endPoint, lerpMod * i);
                EditTempCanvas(fillPoint, Color.blue, false);
            }
            LastDirection = (endPoint - startPoint).normalized;
    }

    public void EditTempCanvas(Vector3 originalPos, Color c, bool apply)
    {
        IntVec2 pos = new IntVec2((int)originalPos.x, (int)originalPos.y);
        // Points below the page origin, or within 10 pixels of its far edges, are dropped,
        // matching the 10-by-10 CircleBrush. Example: a page at (0,0) sized 500 by 400 accepts x
        // from 0 to 490 and y from 0 to 390.
        if (pos.x < RectPos.x || pos.y < RectPos.y)
        {
            return;
        }
        if (pos.x > RectPos.x + RectSize.x - 10 || pos.y > RectPos.y + RectSize.y - 10)
        {
            return;
        }
        // Converts to page-local coordinates before stamping.
        IntVec2 localPos = new IntVec2(pos.x - RectPos.x, pos.y - RectPos.y);
        DrawStamp(localPos, CircleBrush, c);

        // Rejected points return before reaching here, so the next segment is measured from the
        // last stamp that landed.
        LastScreenPos = originalPos;
        LastIntPos = pos;
        if (apply)
        {
        }
    }

    public void EndDraw(Vector3 originalPos)
    {
        _drawing = false;
    }

    public void DrawSquare(IntVec2 pos)
    {
        for (int i = pos.x; i < pos.x + 10; i++)
        {
            for (int j = pos.y; j < pos.y + 10; j++)
            {
            }
        }
    }

    public void DrawStamp(IntVec2 pos, Stamp stamp, Color c)
    {
        for (int i = 0; i < stamp.Size.x; i++)
        {
            for (int j = 0; j < stamp.Size.y; j++)
            {
            }
        }
    }

    public void DrawBrush(Vector3 center, Stamp stamp, Color c)
    {
        int radius = 4;
        int centerX = (int) center.x;
        int centerY = (int) center.y;
        IntVec2 boxStart = new IntVec2(centerX - radius, centerY - radius);

        // d = 2 * 4 + 1 = 9 columns, starting radius pixels left of the centre.
        int d = radius*2+1;
        for (int i = boxStart.x; i < boxStart.x + d; i++)
        {
            for (int j = 0; j < boxStart.y + d; j++)
            {
                float dis = Vector2.Distance(center, new Vector2(i, j));
                if (dis < radius)
                {
                }
            }
        }
    }

    public void DefineSmallFadedCircle()
    {
        // Weights fall off linearly from 1 at the centre cell (3,3) over a distance of 4. Edge
        // cell (0,3) gets 0.25, and corner (0,0), about 4.24 away, gets slightly below zero.
        FadedCircle = new Stamp(new IntVec2(7,7));
        Vector2 anchor = new Vector2(3f, 3f);
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                float dist = Vector2.Distance(anchor, new Vector2(i, j));
                float fade = 1f - (dist/4f);
                FadedCircle.Shape[i, j] = fade;
            }            
        }


    }

    public void DefineCircleBrush()
    {
        CircleBrush = new Stamp(new IntVec2(10,10));

        // Starts fully opaque; the border rows and columns set below then taper toward zero to
        // round the corners, symmetric on both axes.
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                CircleBrush.Shape[i, j] = 1f;
            }
        }

        CircleBrush.Shape[0, 0] = 0f;
        CircleBrush.Shape[1, 0] = 0f;
        CircleBrush.Shape[2, 0] = 0.36f;
        CircleBrush.Shape[3, 0] = 0.67f;
        CircleBrush.Shape[4, 0] = 0.9f;
        CircleBrush.Shape[5, 0] = 0.9f;
        CircleBrush.Shape[6, 0] = 0.67f;
        CircleBrush.Shape[7, 0] = 0.36f;
        CircleBrush.Shape[8, 0] = 0f;
        CircleBrush.Shape[9, 0] = 0f;


        CircleBrush.Shape[0, 9] = 0f;
        CircleBrush.Shape[1, 9] = 0f;
        CircleBrush.Shape[2, 9] = 0.36f;
        CircleBrush.Shape[3, 9] = 0.67f;
        CircleBrush.Shape[4, 9] = 0.9f;
        CircleBrush.Shape[5, 9] = 0.9f;
        CircleBrush.Shape[6, 9] = 0.67f;
        CircleBrush.Shape[7, 9] = 0.36f;
        CircleBrush.Shape[8, 9] = 0f;
        CircleBrush.Shape[9, 9] = 0f;

        CircleBrush.Shape[0, 1] = 0f;
        CircleBrush.Shape[1, 1] = 0.5f;
        CircleBrush.Shape[8, 1] = 0.5f;
        CircleBrush.Shape[9, 1] = 0f;
        CircleBrush.Shape[0, 8] = 0f;
        CircleBrush.Shape[1, 8] = 0.5f;
        CircleBrush.Shape[8, 8] = 0.5f;
        CircleBrush.Shape[9, 8] = 0f;

        CircleBrush.Shape[0, 2] = 0.36f;
        CircleBrush.Shape[0, 3] = 0.67f;
        CircleBrush.Shape[0, 4] = 0.9f;
        CircleBrush.Shape[0, 5] = 0.9f;
        CircleBrush.Shape[0, 6] = 0.67f;
        CircleBrush.Shape[0, 7] = 0.36f;

        CircleBrush.Shape[9, 2] = 0.36f;
        CircleBrush.Shape[9, 3] = 0.67f;
        CircleBrush.Shape[9, 4] = 0.9f;
        CircleBrush.Shape[9, 5] = 0.9f;
        CircleBrush.Shape[9, 6] = 0.67f;
        CircleBrush.Shape[9, 7] = 0.36f;
        
    }



}
