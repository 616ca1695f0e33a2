/*
 * Holds one stroke as saved data: tool, color, optional pattern and stamp ids, and the stroke's
 * points.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StrokeData
{
	public string ToolId; // Required for lookup on load
	public Color StrokeColor;
	public string PatternId;
	public string StampId;
	public List<Vector2> StrokePoints; // Zoom/Pan invariant

	public StrokeData()
	{
		// Load defaults
		ToolId = null;
		StrokeColor = Color.clear;
		PatternId = null;
		StampId = null;
		StrokePoints = new List<Vector2>();
	}

	/// <summary>
	/// Copies the points into a new list, so changing the copy's points leaves the source
	/// unchanged.
	/// </summary>
	public StrokeData( StrokeData other)
	{
		ToolId = other.ToolId;
		StrokeColor = other.StrokeColor;
		PatternId = other.PatternId;
		StampId = other.StampId;
		StrokePoints = new List<Vector2>( other.StrokePoints);
	}

	public void SetTool( string toolId)
	{
		ToolId = toolId;
		PatternId = null;
		StampId = null;
	}
}
