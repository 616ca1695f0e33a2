using UnityEngine;

/// <summary>
/// Moves this object to one of nine screen edge or centre points at its current depth from the
/// camera, using ViewportToWorldPoint. It repaints in Update or LateUpdate when it has not aligned
/// yet, when the alignment setting changed, when AlwaysUpdate is set, or when the screen size or
/// the camera's local z changed. Per-axis constraints keep the current x or y, and Offset is added
/// only in play mode.
/// </summary>
public class SnapToScreenEdge : MonoBehaviour 
{
	public Alignment ScreenAlignment;
	public Vector3 Offset = Vector3.zero;
	public bool AlignOnScreenSizeChange = true;
	public bool AlignOnLateUpdate;
	public bool AlwaysUpdate;

	public Vector3Constraints Constraints;

	public Camera CameraRef;

	private bool 			_setup;
	private Alignment 		_lastAlignment;
	private IntVec2		 	_lastScrenSize;

	private Camera			_mainCam;

	/// <summary>
	/// This becomes true only once a camera exists, so CheckAlignment retries Align every frame
	/// until one is found.
	/// </summary>
	private bool			_aligned;
	private float			_lastCamZ;

	private void Awake ()
	{
		Setup();
		Align();
	}

	private void Setup ()
	{
		if (!_setup)
		{
			_setup = true;

			_lastAlignment = ScreenAlignment;
			GetScreenSize();
			GetCamera();
		}
	}

	private void OnEnable ()
	{
		Setup();
		Align();
	}

	private void Update()
	{
		if (!AlignOnLateUpdate)
		{
			CheckAlignment();
		}
	}

	private void LateUpdate ()
	{
		if (AlignOnLateUpdate)
		{
			CheckAlignment();
		}
	}

	private void CheckAlignment ()
	{
		if (!_aligned || _lastAlignment != ScreenAlignment || AlwaysUpdate)
		{
			Align();
		}
		if (AlignOnScreenSizeChange)
		{
			// Compares against the size recorded by the last Align. The camera's local z is also
			// checked because moving the camera changes the depth the object is placed at.
			if (_lastScrenSize.x != Screen.width || _lastScrenSize.y != Screen.height ||
			    (_mainCam != null && !Mathf.Approximately(_mainCam.transform.localPosition.z, _lastCamZ)))
			{
				Align();
			}
		}
	}

	private void Align ()
	{
		GetScreenSize();
		GetCamera();

		if (_mainCam != null)
		{	
			// Get alignment
			Vector2 viewAlignment = GetViewportBasedOnAlignment(ScreenAlignment);

			// Get distance to object
			float dist = (transform.position - _mainCam.transform.position).z;

			// Get the position to be the same as it is not
			Vector3 pos = new Vector3(viewAlignment.x, viewAlignment.y, dist);
			// The z gap between object and camera is used as the viewport depth, which keeps the
			// object's depth; e.g. a camera at z -10 and an object at z 0 give a depth of 10.
			Vector3 vec = _mainCam.ViewportToWorldPoint(pos);

			if (Constraints.IgnoreX)
			{
				vec.x = transform.position.x;
			}
			if (Constraints.IgnoreY)
			{
				vec.y = transform.position.y;
			}

			if (Application.isPlaying)
			{
				vec += Offset;
			}
			
			transform.position = vec;
		}

		if (_mainCam != null)
		{
			_lastAlignment = ScreenAlignment;
			_lastCamZ = _mainCam.transform.localPosition.z;
			_aligned = true;
		}
	}

	private void GetCamera ()
	{
		// The camera is cached once, so later changes to CameraRef or Camera.main are ignored
		// while a camera is held.
		if (_mainCam == null)
		{
			if (CameraRef != null)
			{
				_mainCam = CameraRef;
			}
			else
			{
				_mainCam = Camera.main;
			}
		}
	}

	private void GetScreenSize ()
	{
		_lastScrenSize = new IntVec2(Screen.width, Screen.height);
	}

	/// <summary>
	/// Returns normalized viewport coordinates from (0,0) at the bottom-left to (1,1) at the
	/// top-right. Any unlisted value falls back to (0,0).
	/// </summary>
	private Vector2 GetViewportBasedOnAlignment (Alignment alignment)
	{
		Vector2 viewport = Vector2.zero;
		switch (alignment)
		{
			case Alignment.TopLeft:
			{
				viewport = new Vector2(0, 1);
			} break;
			case Alignment.Left:
			{
				viewport = new Vector2(0, .5f);
			} break;
			case Alignment.BottomLeft:
			{
				viewport = new Vector2(0, 0);
			} break;
			case Alignment.Top:
			{
				viewport = new Vector2(.5f, 1);
			} break;
			case Alignment.Center:
			{
				viewport = new Vector2(.5f, .5f);
			} break;
			case Alignment.Bottom:
			{
				viewport = new Vector2(.5f, 0);
			} break;
			case Alignment.TopRight:
			{
				viewport = new Vector2(1, 1);
			} break;
			case Alignment.Right:
			{
				viewport = new Vector2(1f, .5f);
			} break;
			case Alignment.BottomRight:
			{
				viewport = new Vector2(1, 0);
			} break;
		}

		return viewport;
	}

	public enum Alignment
	{
		TopLeft,
		Left,
		BottomLeft,
		Top,
		Center,
		Bottom,
		TopRight,
		Right,
		BottomRight
	}

	[System.Serializable]
	public class Vector3Constraints
	{
		public bool IgnoreX;
		public bool IgnoreY;
		public bool IgnoreZ;
	}
}
