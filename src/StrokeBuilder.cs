using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StrokeBuilder
{
	[SerializeField]
	private int CurveSteps = 8;

	private List<Vector2> _segmentInputPoints   = new List<Vector2>();
	private List<Vector2> _strokeInputPoints    = new List<Vector2>();

	private bool _startingStroke;
	private bool _endingStroke;
	private bool _strokeActive;
	
	public void StartStroke(Vector3 surfacePoint)
	{
		_startingStroke = true;
		_endingStroke   = false;
		_strokeActive   = true;
		
		_segmentInputPoints.Clear();
		
		// Seed the segment input strokes.
		_segmentInputPoints.Add(surfacePoint);
		_segmentInputPoints.Add(surfacePoint);
		
		_strokeInputPoints.Clear();
		_strokeInputPoints.Add(surfacePoint);
	}
	
	public void AddToStroke(Vector3 surfacePoint)
	{
		if (_strokeActive && !_endingStroke)
		{
			_segmentInputPoints.Add(surfacePoint);
			_strokeInputPoints.Add(surfacePoint);
		}
	}
	
	public void EndingStroke(Vector3 surfacePoint)
	{
		_endingStroke = true;
		
		// Add the final point that clears out all of the inputted points.
		_segmentInputPoints.Add(surfacePoint);
		// The last point is added twice, so the final segment reaches the end point.
		_segmentInputPoints.Add(surfacePoint);
		
		// Add the final point for the outgoing stroke input points.
		_strokeInputPoints.Add(surfacePoint);
	}
	
	public void FinalizeStroke()
	{
		_strokeActive = false;
	}
	
	public bool StrokeActive()
	{
		return _strokeActive;
	}
	
	public bool StrokeNeedsFinalizing()
	{
		// This is true only after the end has been marked and every segment point has been drained
		// by GetAvailableStrokePoints.
		if (_strokeActive && _endingStroke && (_segmentInputPoints.Count == 0))
		{
			return true;
		}

		return false;
	}
	
	// Keep this immutable while in use by strokes.
	public void GetAvailableStrokePoints(List<Vector2> strokePoints)
	{
		// Edge case to ensure the stroke has an end cap.
		if (_endingStroke && (_segmentInputPoints.Count < 4) && (_segmentInputPoints.Count >= 2))
		{
			// No more points to calculate. Add final points to the stroke.
			strokePoints.AddRange(_segmentInputPoints);
			_segmentInputPoints.Clear();
		}
		else if (_segmentInputPoints.Count >= 4)
		{
			Vector2 p0 = Vector2.zero;
			Vector2 p1 = Vector2.zero;
			Vector2 p2 = Vector2.zero;
			Vector2 p3 = Vector2.zero;
			
			if (_startingStroke)
			{
				// Add the starting point, as it cannot be interpolated.
				strokePoints.Add(_segmentInputPoints[0]);
				_startingStroke = false;
			}
			
			// Each window p0 to p3 gives the curve between p1 and p2, as CurveSteps+1 points
			// including both ends; with 8 steps that is 9 points per window.
			for (int i = 0; i <= (_segmentInputPoints.Count - 4); ++i)
			{
				p0 = _segmentInputPoints[i];
				p1 = _segmentInputPoints[i + 1];
				p2 = _segmentInputPoints[i + 2];
				p3 = _segmentInputPoints[i + 3];
				
				CatmullRomSpline.CubicPoly xSpline = new CatmullRomSpline.CubicPoly();
				CatmullRomSpline.CubicPoly ySpline = new CatmullRomSpline.CubicPoly();
				CatmullRomSpline.InitCentripetalCR(p0, p1, p2, p3, xSpline, ySpline);
				
				int    curveSteps = CurveSteps;
				float  step       = 1.0f / curveSteps;

				Vector2 prevPoint = p1;
				
				for (int k = 0; k <= curveSteps; ++k)
				{
					float incT = k * step;
					
					Vector2 nextPoint = new Vector2( xSpline.eval(incT), ySpline.eval(incT) );
					
					strokePoints.Add(nextPoint);
					
					prevPoint = nextPoint;
				}
			}
			
			if (_endingStroke)
			{
				// Add the ending point.
				strokePoints.Add(p3);
			}
			
			// Clear out the points whose interpolated positions have been issued.
			_segmentInputPoints.Clear();
			
			if (_strokeActive && !_endingStroke)
			{
				// Keep the final points for the next swath calculation.
				// Retain the runoff points as they now no longer have any cached neighbor.
				_segmentInputPoints.Add(p1);
				_segmentInputPoints.Add(p2);
				_segmentInputPoints.Add(p3);
			}
		}
	}

	public void GetStrokeInputPoints(List<Vector2> strokeInputPoints)
	{
		strokeInputPoints.AddRange(_strokeInputPoints);
	}
}
