/*
 * Records a moving point's recent path in a growable ring buffer, where each entry stores its
 * distance from the entry before it. It answers where the trail lies, and at what angle, a given
 * distance behind the newest point. HandleCurrentPosition is fed positions and either appends a
 * point or moves the newest one, keeping points about PointThreshold apart. AddPoint drops the
 * oldest entries once the trail is longer than MinimumSize + PointThreshold. GetTrailingPoint and
 * GetTrailingAngle both walk back from the newest entry.
 */
using UnityEngine;

public class TrailSpline
{
    public float MinimumSize {get;set;}
    public float PointThreshold { get; private set; }
    
    private int _start;
    private int _count;
    
    private class TrailPoint
    {
        public Vector3 Point { get;set; }
        public float Distance {get;set;}
    }
    
    /// <summary>
    /// The array starts with one slot and doubles as needed; _start indexes the oldest entry, and
    /// the _count entries wrap past the end of the array.
    /// </summary>
    private TrailPoint[] _buffer = new TrailPoint[1];

    public TrailSpline(float minimuSize, float pointThreshold)
    {
        MinimumSize = minimuSize;
        PointThreshold = pointThreshold;
    }

    /// <summary>
    /// Copies the entries oldest-first into the start of an array twice the size and resets _start
    /// to 0, which removes the wrap-around.
    /// </summary>
    private void ExpandCapacity()
    {
        TrailPoint[] newBuffer = new TrailPoint[_buffer.Length * 2];
        for (int i = 0; i < _count; i++)
        {
            newBuffer[i] = _buffer[(_start + i) % _buffer.Length];
        }

        _start = 0;
        _buffer = newBuffer;
    }

    private int GetLastIndex()
    {
        return (_start + _count - 1) % _buffer.Length;
    }

    private void AddPoint(Vector3 point, float distance)
    {
        _count++;
        // _count already includes the new point, so capacity grows before its slot is computed and
        // written.
        if (_count >= _buffer.Length)
            ExpandCapacity();

        int index = GetLastIndex();
        _buffer[index] = new TrailPoint() {Point = point, Distance = distance};

        float totalDistance = 0;
        int start = _count;
        float maxDistance = (MinimumSize + PointThreshold);
        // Walks from the newest point back, summing gaps; the bound is the count before trimming.
        // Once the sum exceeds the limit and at least two gaps have been summed, every remaining
        // older entry is removed. Example with a limit of 1.5 and gaps of 0.6: the sums run 0.6,
        // 1.2, 1.8, so the fourth-newest point and anything older are dropped.
        for (int i = 0; i < start; i++)
        {
            if (totalDistance > maxDistance && i > 1)
            {
                _buffer[index] = null;
                _start++;
                _count--;

                if (_start >= _buffer.Length)
                    _start -= _buffer.Length;
            }
            else
                totalDistance += _buffer[index].Distance;

            index--;
            if (index < 0)
                index += _buffer.Length;
        }
    }

    private TrailPoint GetPreviousPoint(int count)
    {
        if (count >= _count)
            return null;

        // The newest entry sits at _start + _count - 1, and count steps back from it; the double
        // modulo keeps the index non-negative.
        int index = _start + (_count - 1) - count;
        // -1 = wrap around index
        int bufLen = _buffer.Length;
        index = ((index % bufLen) + bufLen) % bufLen;
        return _buffer[index];
    }

    public void HandleCurrentPosition(Vector3 point)
    {
        TrailPoint prevPoint = GetPreviousPoint(0);
        if (prevPoint == null)
        {
            // The first point has no predecessor, so its gap is 0, and the second point is always
            // appended.
            AddPoint(point, 0);
            return;
        }
        
        float distance = Vector3.Distance(point, prevPoint.Point);
        
        TrailPoint prevPoint2 = GetPreviousPoint(1);
        if (prevPoint2 == null)
        {
            AddPoint(point, distance);
            return;
        }

        float distance2 = Vector3.Distance(point, prevPoint2.Point);
        
        // Far enough from the second-newest point: append. Otherwise the newest point slides to
        // the new position and its gap is re-measured from the second-newest. For example, with
        // PointThreshold 0.5 and a new position 0.4 from the second-newest, no point is added.
        if (distance2 >= PointThreshold)
            AddPoint(point, distance);
        else
        {
            prevPoint.Point = point;
            prevPoint.Distance = distance2;
        }
    }

    /// <summary>
    /// Subtracts each entry's gap while walking back; when the remainder reaches 0 or below, the
    /// target lies between this entry and the newer one, |remainder| from this entry. For example,
    /// with a gap of 1 and a request of 0.3, the remainder is -0.7 and the lerp factor 0.7 gives a
    /// point 0.3 back from the newest. Requests longer than the trail return the oldest point.
    /// </summary>
    public Vector3 GetTrailingPoint(float distance)
    {
        if (_count == 0)
            return Vector3.zero;

        int index = GetLastIndex();
        if (_count == 1 || distance <= 0)
            return _buffer[index].Point;

        TrailPoint prevPoint = null;
        for (int i = 0; i < _count; i++)
        {
            TrailPoint point = _buffer[index];
            if (distance <= 0)
                return Vector3.Lerp(point.Point, prevPoint.Point, (-distance) / prevPoint.Distance);
            
            distance -= point.Distance;
            prevPoint = point;
            
            index--;
            if (index < 0)
                index += _buffer.Length;
        }
        
        return prevPoint.Point;
    }

    private float AngleBetween(Vector3 p1, Vector3 p2)
    {
        Vector3 dif = p2 - p1;
        return Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Returns the heading from the entry at or just past the requested distance toward the next
    /// newer entry. If the walk reaches the oldest entry first, it uses the oldest segment's
    /// heading. With one point, or a distance of 0 or less, the result is 0.
    /// </summary>
    public float GetTrailingAngle(float distance)
    {
        if (_count == 0)
            return 0;
        
        int index = GetLastIndex();
        if (_count == 1 || distance <= 0)
            return 0;

        TrailPoint prevPoint = null;
        for (int i = 0; i < _count; i++)
        {
            TrailPoint point = _buffer[index];
            if (distance <= 0)
                return AngleBetween(point.Point, prevPoint.Point);
            
            if (i == _count - 1)
                return AngleBetween(point.Point, prevPoint.Point);
            
            distance -= point.Distance;
            prevPoint = point;
            
            index--;
            if (index < 0)
                index += _buffer.Length;
        }
        
        return 0;
    }
}
