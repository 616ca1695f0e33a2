using UnityEngine;

/// <summary>A location that has a drawing surface; LocationManager.FindSurfaceManager asks it for it.</summary>
public interface ISurfaceManagerReference
{
	SurfaceManager SurfaceManager { get; }
}

/// <summary>
/// Takes the input that SurfaceManager passes on to a surface, in screen positions: touches
/// (down, move, up), drags and two-finger pinches.
/// </summary>
public interface ISurfaceInputHandler
{
	void OnDown(Vector3 position);
	void OnUp(Vector3 position);
	void OnUpdate(Vector3 position);
	void OnDragStart(Vector3 position);
	void OnDragUpdate(Vector3 position, Vector3 delta);
	void OnDragEnd(Vector3 position);
	void OnPinchStart(Vector3 firstPosition, Vector3 secondPosition);
	void OnPinchUpdate(Vector3 firstPosition, Vector3 secondPosition);
	void OnPinchEnd(Vector3 firstPosition, Vector3 secondPosition);
}

/// <summary>Draws strokes in surface positions: one is started, added to, and then ended or cancelled.</summary>
public interface IStrokeHandler
{
	bool StrokeStarted();
	void StartStroke(Vector3 surfacePoint);
	void AddToStroke(Vector3 surfacePoint);
	void EndingStroke(Vector3 surfacePoint);
	void CancelStroke();
}

/// <summary>The filters ImageProcessor can apply to an image. No code names one yet.</summary>
public enum ImageFilter
{
}
