/*
 * Turns pointer callbacks into strokes: a press inside the surface starts a stroke, moves add
 * points, release ends it, and a pinch cancels a started stroke. Screen positions are converted to
 * surface points by the SurfaceManager before reaching the IStrokeHandler; drag callbacks do
 * nothing.
 */
using UnityEngine;

public class ColoringInputHandler : MonoBehaviour, ISurfaceInputHandler
{
  public IStrokeHandler StrokeHandler;

  [SerializeField]
  private SurfaceManager SurfaceManager;

  private Vector3 _prevStrokeInput;

  [SerializeField]
  private float StrokeMoveThreshold = 1.0f;

  private bool _inputActive = true;

  void Start()
  {

  }

  void OnDestroy()
  {

  }

  public void EnableColoringInput(bool enabled)
  {
    // Ends any stroke in progress at the last accepted point before the flag changes, because OnUp
    // only acts while input is active.
    if(StrokeHandler.StrokeStarted())
    {
      OnUp(_prevStrokeInput);
    }

    _inputActive = enabled;
  }

  public void OnDown(Vector3 position)
  {
    if(_inputActive)
    {
      Vector3 conversion = SurfaceManager.ConvertScreenPointToSurfacePoint(position);
      if(SurfaceManager.IsPointInsideSurface(conversion))
      {
        StrokeHandler.StartStroke(conversion);
        _prevStrokeInput = position;
      }
    }
  }

  public void OnUp(Vector3 position)
  {
    if(_inputActive)
    {
      Vector3 conversion = SurfaceManager.ConvertScreenPointToSurfacePoint(position);
      // Not gated on StrokeStarted, so it reaches the handler even after a press outside the
      // surface.
      StrokeHandler.EndingStroke(conversion);
    }
  }

  public void OnUpdate(Vector3 position)
  {
    if(_inputActive)
    {
      // _prevStrokeInput is in screen space and only advances when a point is accepted. With a
      // threshold of 1, a move of 0.6 is dropped, and a second 0.6 move in the same direction is
      // accepted at a total of 1.2.
      if(Mathf.Abs(Vector3.Distance(_prevStrokeInput, position))  < StrokeMoveThreshold)
        return;

      Vector3 conversion = SurfaceManager.ConvertScreenPointToSurfacePoint(position);
      _prevStrokeInput = position;
      StrokeHandler.AddToStroke(conversion);
    }
  }

  public void OnDragStart(Vector3 position)
  {

  }

  public void OnDragUpdate(Vector3 position, Vector3 delta)
  {

  }

  public void OnDragEnd(Vector3 position)
  {

  }

  public void OnPinchStart(Vector3 firstPosition, Vector3 secondPosition)
  {
    // If pinch is detected, cancel out the current stroke input!
    if(StrokeHandler.StrokeStarted())
    {
      StrokeHandler.CancelStroke();
    }
  }

  public void OnPinchUpdate(Vector3 firstPosition, Vector3 secondPosition)
  {

  }

  public void OnPinchEnd(Vector3 firstPosition, Vector3 secondPosition)
  {

  }
}
