/*
 * Draws one or more cubic Bezier curves through a LineRenderer, with optional sprite caps at each
 * end, and can reveal the line point by point over time. Each PathGrps entry supplies four
 * transforms whose local positions become control points. UpdatePath rebuilds the shared
 * BezierPath every frame while not animating and pushes the samples to the line. AnimatePath
 * captures the sampled points and hands per-frame work to AnimateUpdatePath, which grows a prefix
 * of them until StopAnimatePath restores normal drawing and raises OnComplete. The line and caps
 * are created lazily as child objects on first draw.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BezierPathDisplayStyle
{


    /// <summary>
    /// Material, texture mode, sorting order and cap vertices reach the LineRenderer only when
    /// UpdateLine first creates it, while width and color are reapplied on every draw.
    /// </summary>
    [Header("Line Settings:")]
    public float LineWidth = 100f;
    public Color LineColor = Color.white;
    public Material LineMaterial;
    public int LineSortingOrder = 105;
    public LineTextureMode LineTextureMode = LineTextureMode.Tile;
    public int LineCapVertices = 0;

    [Header("End Caps:")]
    public Sprite StartCap;
    public Sprite EndCap;
    public int CapSortingOrder = 110;
    /// <summary>
    /// CapScale is applied uniformly to each cap's local scale, and CapRotationOffset is added, in
    /// degrees about z, to the angle the cap points along the path.
    /// </summary>
    public float CapScale = 90f;
    public float CapRotationOffset = 90f;

    [Header("Animate Settings:")]
    public bool AnimateOnStart = false;
    public float AnimateTime = 1f;
    /// <summary>
    /// Extends the reveal window past the reveal duration; during it the full line stays drawn
    /// before the animation stops or loops.
    /// </summary>
    public float AnimateHoldTime = 1;
    public bool AnimateLoop = false;
    /// <summary>
    /// Per-second rate for easing cap rotation while the animated line grows; larger values turn
    /// the caps faster.
    /// </summary>
    public float AnimateEndCapRotationEase = 10f;
}




[System.Serializable]
public class BezierPathGroup
{
    /// <summary>
    /// Control points for one curve; UpdatePath builds a curve only when exactly four of these are
    /// non-null.
    /// </summary>
    public Transform[] Points;
}

public class BezierPathDisplay : MonoBehaviour
{

    public delegate void PathAnimateCompleteDelegate(BezierPathDisplay pathDisplay);

    /// <summary>
    /// Copied to BezierPath.PointCount, so it sets how many samples each four-point curve gets
    /// after its start point.
    /// </summary>
    public int PathSegments = 10;
    [Header("Settings:")]
    public bool ShowOnStart = false;
    public BezierPathDisplayStyle Style;
    public BezierPathGroup[] PathGrps;
    /// <summary>
    /// Shortens or lengthens the reveal around a neutral value of 1; see AnimatePath for how it
    /// combines with Style.AnimateTime.
    /// </summary>
    public float AnimateTimeScale = 1f;



    public event PathAnimateCompleteDelegate OnComplete;




    private BezierPath _path = new BezierPath();

    private LineRenderer _line;
    private SpriteRenderer _startCap;
    private SpriteRenderer _endCap;

    private bool _animating = false;
    private float _animateTime = 1f;
    private float _animateStartTime;
    private float _animateLastPointTime;
    /// <summary>
    /// _pathPoints holds the full sampled path captured at animation start; _animatePoints is the
    /// revealed prefix that is drawn, and its last entry is slid toward its true position.
    /// </summary>
    private List<Vector3> _pathPoints = new List<Vector3>();
    private List<Vector3> _animatePoints = new List<Vector3>();

    /// <summary>
    /// Smallest prefix revealed; at least two points are needed for the cap direction and for the
    /// [count - 2] lookup in AnimateUpdatePath.
    /// </summary>
    private int _minAnimatePoints = 3;
    private int _animatePointsCount = 3;


    private void Start()
    {

        UpdatePath();

        if (Style.AnimateOnStart)
        {
            AnimatePath();
        }
        else
        {
            ShowLine(ShowOnStart);
        }
    }

    /// <summary>
    /// While animating, the path stays at the captured points; otherwise it is rebuilt every frame
    /// so moving control transforms are followed.
    /// </summary>
    private void Update()
    {
        if (!gameObject.activeInHierarchy)
            return;

        
        if (_animating == true)
        {
            AnimateUpdatePath();
        }
        else
        {
            UpdatePath();
        }

    }


    private void UpdatePath()
    {
        if (_path == null)
            return;


        if (PathGrps.Length < 1)
            return;


        // CreateCurve appends, so the old samples must go first; groups are then appended one
        // after another, and each adds its own start point.
        _path.DeletePath();

        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i < PathGrps.Length; i++)
        {
            points.Clear();
            for (int j = 0; j < PathGrps[i].Points.Length; j++)
            {
                if (PathGrps[i].Points[j] != null)
                {
                    points.Add(PathGrps[i].Points[j].localPosition);
                }
            }



            // Groups with more or fewer than four usable points are skipped with a log rather than
            // merged into the path.
            if (points.Count == BezierPath.CURVE_POINTS)
            {
                _path.PointCount = PathSegments;
                _path.CreateCurve(points);
            }
            else
            {
                Debug.LogFormat("Not enough points for path! Need {0} points!", BezierPath.CURVE_POINTS);
            }

        }

        // In edit mode only the samples are rebuilt, for the gizmos; the line and caps are never
        // created there.
        if (Application.isPlaying)
            UpdateLine(_path.PathPoints, Style.LineWidth, Style.LineColor);


    }



    private void UpdateLine(List<Vector3> positions, float lineSize, Color color)
    {
        // Style values read in this block apply once, so changing them later does not affect an
        // existing line.
        if (_line == null)
        {
            GameObject line = new GameObject("PathLine");
            line.transform.SetParent(transform, false);
            _line = line.AddComponent<LineRenderer>();

            if (Style.LineMaterial)
                _line.material = Style.LineMaterial;


            _line.textureMode = Style.LineTextureMode;
            _line.sortingOrder = Style.LineSortingOrder;
            _line.numCapVertices = Style.LineCapVertices;
        }

        // A hidden line keeps its old positions, because positions are refreshed only while it is
        // enabled.
        if (_line != null && _line.enabled)
        {
            _line.useWorldSpace = false;
            _line.startWidth = _line.endWidth = lineSize;
            _line.positionCount = positions.Count;
            _line.SetPositions(positions.ToArray());
            _line.startColor = _line.endColor = color;
        }


        UpdateEndPoints();
    }


    private void ClearLine()
    {
        if (_line != null)
        {
            _line.positionCount = 0;
        }
    }

    public void ShowLine(bool show)
    {
        if (_line != null)
            _line.enabled = show;

        if (_startCap != null)
            _startCap.enabled = show;

        if (_endCap != null)
            _endCap.enabled = show;
    }


    /// <summary>
    /// Caps use the first two and last two points of whichever list is being drawn, so that list
    /// must hold at least two points when a cap sprite is set.
    /// </summary>
    private void UpdateEndPoints()
    {
        if (Style.StartCap != null)
        {
            if (_startCap == null)
            {
                GameObject start = new GameObject("PathStartCap");
                start.transform.parent = transform;
                _startCap = start.AddComponent<SpriteRenderer>();
                _startCap.sprite = Style.StartCap;
            }

            if (_startCap != null && _startCap.enabled)
            {
                // The angle is taken from the second point back toward the first, so the start cap
                // faces out of the path; the end cap does the same with the last two points.
                Vector3 start = !_animating ? _path.PathPoints[0] : _animatePoints[0];
                Vector3 mid = !_animating ? _path.PathPoints[1] : _animatePoints[1];

                UpdateEndPoint(_startCap, start, mid);
            }
        }

        if (Style.EndCap != null)
        {
            if (_endCap == null)
            {
                GameObject end = new GameObject("PathEndCap");
                end.transform.parent = transform;
                _endCap = end.AddComponent<SpriteRenderer>();
                _endCap.sprite = Style.EndCap;
            }

            if (_endCap != null && _endCap.enabled)
            {
                Vector3 end = !_animating ? _path.PathPoints[_path.PathPoints.Count - 1] : _animatePoints[_animatePoints.Count - 1];
                Vector3 mid = !_animating ? _path.PathPoints[_path.PathPoints.Count - 2] : _animatePoints[_animatePoints.Count - 2];

                UpdateEndPoint(_endCap, end, mid);
            }
        }

    }



    private void UpdateEndPoint(SpriteRenderer cap, Vector3 startPos, Vector3 endPos)
    {
        Quaternion rot = GetEndPointRotation(endPos, startPos);
        // While the line is mid-growth, the cap eases toward the new angle by deltaTime *
        // AnimateEndCapRotationEase each frame; for example, 10 at 60 fps moves about a sixth of
        // the way. Otherwise it snaps.
        if (_animating == true && _animatePointsCount > _minAnimatePoints + 1 && _animatePointsCount < _animatePoints.Count - 1)
        {
            cap.transform.localRotation = Quaternion.Slerp(cap.transform.rotation, rot, Time.deltaTime * Style.AnimateEndCapRotationEase);
        }
        else
        {
            cap.transform.localRotation = rot;
        }

        cap.transform.localPosition = startPos;
        cap.transform.localScale = Vector3.one * Style.CapScale;

        cap.sortingOrder = Style.CapSortingOrder;
    }


    private Quaternion GetEndPointRotation(Vector3 point1, Vector3 point2)
    {
        // Gives the angle in degrees of the vector from point1 to point2. From (0,0) to (0,1) this
        // is 90, and with the default offset of 90 the cap ends up rotated 180 about z.
        float angle = Mathf.Atan2(point2.y - point1.y, point2.x - point1.x) * 180 / Mathf.PI;
        Quaternion newRot = Quaternion.AngleAxis(angle, Vector3.forward);
        Vector3 angles = newRot.eulerAngles;
        angles.z += Style.CapRotationOffset;

        return Quaternion.Euler(angles);
    }

    private void OnDrawGizmos()
    {

        if (_path == null)
            return;


        Gizmos.color = Color.blue;
        Vector3 start = Vector3.zero;
        Vector3 end = Vector3.zero;
        // Points are local, so they are scaled by the x component of lossyScale and offset by the
        // object position to place the gizmo lines.
        float scale = transform.lossyScale.x;

        if (_animating == false)
        {
            if (!Application.isPlaying)
                UpdatePath();

            for (int i = 1; i < _path.PathPoints.Count; i++)
            {
                start = transform.position + scale * _path.PathPoints[i - 1];
                end = transform.position + scale * _path.PathPoints[i];
                Gizmos.DrawLine(start, end);
            }
        }
        else
        {
            for (int i = 1; i < _animatePoints.Count; i++)
            {
                start = transform.position + scale * _animatePoints[i - 1];
                end = transform.position + scale * _animatePoints[i];
                Gizmos.DrawLine(start, end);
            }
        }


    }



    /// <summary>
    /// Does nothing while an animation is already running.
    /// </summary>
    public void AnimatePath()
    {
        if (_animating == false && _path != null)
        {
            UpdatePath();

            _animating = true;
            _animateStartTime = Time.time;
            _animateLastPointTime = _animateStartTime;
            _animatePointsCount = _minAnimatePoints;
            // Shares the list with _path rather than copying it; the list stays fixed because
            // Update stops calling UpdatePath while animating.
            _pathPoints = _path.PathPoints;
            _animatePoints.Clear();
            // GetRange requires the path to hold at least three sampled points.
            _animatePoints.AddRange(_pathPoints.GetRange(0, _animatePointsCount));

            // With AnimateTime 1 and AnimateTimeScale 0.5 this is 1 + 1 * 0.5 = 1.5 seconds; a
            // scale of 1 leaves it unchanged, and the result is kept within 0 to 2.
            _animateTime = Mathf.Clamp(Style.AnimateTime + Style.AnimateTime * (1f - AnimateTimeScale), 0f, 2f);


            // The line stays hidden until the prefix grows past the minimum.
            ClearLine();
            ShowLine(false);
        }
    }



    private void AnimateUpdatePath()
    {
        if (_animating == false)
            return;


        // The window covers the reveal and the hold time together.
        if (Time.time - _animateStartTime <= _animateTime + Style.AnimateHoldTime)
        {
            // Rebuilds the prefix only when the target count changed, and restarts the per-point
            // timer so the new tip starts near the previous point.
            if (_animatePointsCount != _animatePoints.Count)
            {
                _animatePoints.Clear();
                _animatePoints.AddRange(_pathPoints.GetRange(0, _animatePointsCount));
                _animateLastPointTime = Time.time;
            }


            if (_animatePointsCount > _minAnimatePoints)
                ShowLine(true);

            if (_animatePointsCount < _pathPoints.Count)
            {
                Vector3 start = _pathPoints[_animatePointsCount - 2];
                Vector3 end = _pathPoints[_animatePointsCount - 1];
                // This is the fraction of per-point time elapsed; for example, 11 points over 1
                // second gives about 0.091 s per point. The floor of 0.01 keeps the tip off the
                // previous point.
                float lerp2 = Mathf.Clamp((Time.time - _animateLastPointTime) / (_animateTime / _pathPoints.Count), .01f, 1f);

                Vector3 lerpPoint = start + ((end - start) * lerp2);
                _animatePoints[_animatePointsCount - 1] = lerpPoint;

                UpdateLine(_animatePoints, Style.LineWidth, Style.LineColor);

                float lerp = Mathf.Clamp((Time.time - _animateStartTime) / _animateTime, 0f, 1f);
                // The count follows overall progress: 11 points at 0.4 s of 1 s gives round(4.4) =
                // 4, held between the minimum and the full count.
                _animatePointsCount = Mathf.Clamp(Mathf.RoundToInt(((float)_pathPoints.Count) * lerp), _minAnimatePoints, _pathPoints.Count);
            }
            else
            {
                // Once every point is revealed, keeps redrawing through the hold so the caps stay
                // in place.
                UpdateLine(_animatePoints, Style.LineWidth, Style.LineColor);
            }
        }
        else
        {
            if (Style.AnimateLoop == true)
            {
                // Resetting the count makes the next frame rebuild the prefix from the first
                // points.
                _animateStartTime = Time.time;
                _animatePointsCount = _minAnimatePoints;
                ShowLine(false);
            }
            else
            {
                StopAnimatePath();
            }
        }

    }




    /// <summary>
    /// Returns to normal drawing; the next Update rebuilds and refills the line through UpdatePath.
    /// </summary>
    public void StopAnimatePath()
    {
        _animating = false;

        ShowLine(ShowOnStart);
        ClearLine();

        if (OnComplete != null)
        {
            OnComplete(this);
        }
    }
}
