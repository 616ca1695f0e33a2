/*
 * Moves this object vertically against the environment camera's vertical movement each frame,
 * scaled by Depth, to make a parallax layer. Without a camera from the current location, or with a
 * Depth of 0, nothing moves.
 */
using UnityEngine;

public class IceCreamParallax : MonoBehaviour
{
  public float Depth;

  Camera _camera = null;
  Vector3 _lastCamPos = Vector3.zero;
  float _depthFactor = 0.075f;

  void Start()
  {
    IceCreamLocation loc = Managers.LocationManager.GetCurrentLocation<IceCreamLocation>();

    if (loc != null)
    {
      _camera = loc.EnvCamera;
    }
  }

  void LateUpdate()
  {
    if (_camera != null)
    {
      if (Depth < 0 || Depth > 0)
      {
        // A zero position is treated as unset, so the first frame causes no shift.
        if (_lastCamPos == Vector3.zero)
        {
          _lastCamPos = _camera.transform.position;
        }

        float yDiff = _camera.transform.position.y - _lastCamPos.y;

        Vector3 pos = transform.localPosition;

        // Example: a camera rise of 2 with a Depth of 10 gives 2 * (10 * -0.075) = -1.5. A
        // negative Depth moves the object with the camera.
        pos.y += yDiff * (Depth * -_depthFactor);

        transform.localPosition = pos;

        _lastCamPos = _camera.transform.position;
      }
    }
  }
}
