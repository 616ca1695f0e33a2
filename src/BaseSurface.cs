/*
 * Base for drawing surfaces. Initialize stores the SurfaceManager, and SurfaceSetup, through
 * ResetSize, copies the manager's surface position and size onto this object; the other hooks are
 * empty for subclasses.
 */
using UnityEngine;

public class BaseSurface : MonoBehaviour
{
  public ISurfaceInputHandler SurfaceInputHandler;

  protected RectTransform _rectTransform;
  protected SurfaceManager _manager;
  protected bool _active;

  public virtual void Initialize(SurfaceManager manager)
  {
    _manager = manager;
  }

  public virtual void Terminate()
  {

  }

  public virtual void SurfaceSetup()
  {
    ResetSize();
  }

  public void ResetSize()
  {
    // Needs Initialize first, since _manager is read here.
    _rectTransform = GetComponent<RectTransform>();
    _rectTransform.position = _manager.SurfaceRectTransform.position;
    _rectTransform.sizeDelta = _manager.SurfaceRectTransform.sizeDelta;
  }

  public virtual void Activate()
  {

  }

  public virtual void Deactivate()
  {

  }
}
