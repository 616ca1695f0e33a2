/*
 * Moves an orthographic camera toward a target on each physics step. Rays cast from the target
 * along both axes, each as long as the visible half-extent minus a margin, push the goal point so
 * that any terrain hit sits at that inset edge of the view. The camera then smooth-damps to the
 * goal at a fixed z of -10.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class SeekingCamera : MonoBehaviour {
	public Transform Target;
	public LayerMask TerrainMask;

	public Vector2 Margin = new Vector2(1.0f, 1.0f);
	public float SmoothTime = 0.3f;
	
	private Camera _camera;
	public   Camera Camera => _camera;
	
	private Vector2 _velocity;

	private void Awake () {
		_camera = GetComponent<Camera>();
	}

	public void Reset() {
		// Zeroes the damping velocity so the next move starts from rest; Unity also calls a method
		// named Reset when the component is reset in the editor.
		_velocity = default(Vector3);
	}

	private void FixedUpdate () {
		if (Target == null)
			return;

		var verticalExtent = _camera.orthographicSize - Margin.y;
		// The half-width is aspect times orthographic size; for example, a size of 5, an aspect of
		// 16/9 and a margin of 1 give about 7.89.
		var horizontalExtent = _camera.aspect * _camera.orthographicSize - Margin.x;

		var point = (Vector2)Target.transform.position;
			
		{
			var left = Physics2D.Raycast(point, new Vector2(-1.0f, 0.0f), horizontalExtent, TerrainMask);
			var right = Physics2D.Raycast(point, new Vector2(1.0f, 0.0f), horizontalExtent, TerrainMask);

			// Left is checked first, so when both sides hit, only the left wall decides; the goal
			// then moves right until that wall is exactly horizontalExtent away.
			if (left.collider != null)
				point.x = left.point.x + horizontalExtent;
			else if (right.collider != null)
				point.x = right.point.x - horizontalExtent;
		}
		
		{
			// These rays start from the x already corrected above, so the horizontal correction
			// feeds into the vertical one.
			var down = Physics2D.Raycast(point, new Vector2(0.0f, -1.0f), verticalExtent, TerrainMask);
			var up = Physics2D.Raycast(point, new Vector2(0.0f, 1.0f), verticalExtent, TerrainMask);
			
			if (down.collider != null)
				point.y = down.point.y + verticalExtent;
			else if (up.collider != null)
				point.y = up.point.y - verticalExtent;
		}
		
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, which matches how often
		// this code runs.
		var pos = Vector2.SmoothDamp(transform.position, point, ref _velocity, SmoothTime, float.MaxValue, Time.deltaTime);
		transform.position = new Vector3(pos.x, pos.y, -10.0f);
	}
}
