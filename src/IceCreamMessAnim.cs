/*
 * Plays a one-shot splat animation with a random flavor, either when Play is called or once the
 * object comes into the environment camera's horizontal view. Setup arms that view check, Update
 * starts playback once, and the coroutine shifts, reveals and then restores the animator.
 * OnDisable returns the animator to idle, undoes any shift still pending and disarms the check, so
 * a reused instance starts clean.
 */
using UnityEngine;
using System.Collections;
using Red;

public class IceCreamMessAnim : MonoBehaviour
{
  public MeshRenderer SpineMesh;
  public Animator SpineAnimator;

  public int TotalAnimFlavors = 5;
  public float PlayDelay = 1f;

  private bool _checkForOnScreen = false;
  private Camera _envCam;
  private bool _playing = false;
  private bool _posShifted = false;
  private Vector3 _savedPos;

  /// <summary>
  /// Restoring _savedPos matters when the object is disabled mid-coroutine, before the 100 unit
  /// shift has been undone.
  /// </summary>
  void OnDisable()
  {
    SpineAnimator.SetInteger("Flavor", -1);
    SpineAnimator.speed = 1;

    if (_posShifted)
    {
      SpineAnimator.transform.localPosition = _savedPos;
      _posShifted = false;
    }

    SpineAnimator.gameObject.SetActive(false);

    _playing = false;
    _checkForOnScreen = false;
  }

  public void Setup(Camera envCam)
  {
    _envCam = envCam;
    _checkForOnScreen = true;
  }

  void Update()
  {
    if (_checkForOnScreen && gameObject.activeInHierarchy && !_playing && _envCam != null)
    {
      Vector2 viewPos = _envCam.WorldToViewportPoint(transform.position);
      // Only x is tested, so an object above or below the view still counts as visible once its
      // viewport x lies in [0,1].
      if (viewPos.x >= 0 && viewPos.x <= 1)
      {
        Play(false);
      }
    }
  }

  public void Play(bool instant = false, float delay = 0)
  {
    StartCoroutine(PlayAnim(instant, delay));
  }

  IEnumerator PlayAnim(bool instant = false, float delay = 0)
  {
    // This is set before the first yield, so Update's check blocks a second start on the same
    // frame and on every later frame.
    _playing = true;

    // fast play if instant
    SpineAnimator.speed = instant?10:1;

    Vector3 pos = SpineAnimator.transform.localPosition;
    _savedPos = pos;
    _posShifted = true;
    SpineAnimator.transform.localPosition += new Vector3(-100, 0, 0);

    SpineAnimator.gameObject.SetActive(true);

    yield return new WaitForSeconds(delay + PlayDelay);

    // Integer Random.Range excludes the max, so a TotalAnimFlavors of 5 gives flavors 0 to 4.
    SpineAnimator.SetInteger("Flavor", Random.Range(0, TotalAnimFlavors));

    yield return new WaitForEndOfFrame();

    SpineAnimator.transform.localPosition = pos;
    _posShifted = false;

    // Instant plays run at 10x speed and skip the splat sound.
    if (!instant)
    {
      yield return new WaitForSeconds(0.3f);

      Managers.SoundManager.PlaySound(SoundId.IceCream_Score_Splat);
    }
  }
}
