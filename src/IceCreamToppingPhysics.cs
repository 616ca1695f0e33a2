/*
 * A topping variant that tilts toward a random angle while falling. On landing it briefly lets
 * physics settle it on the scoop, then freezes it. While landing, gravity fades out and the body
 * is made kinematic and put to sleep, and a second track eases its rotation back upright over 1.5
 * seconds. It skips the base snap onto the scoop and can turn on the scoop's mask so only the
 * parts outside that mask show.
 */
using UnityEngine;
using Red;

public class IceCreamToppingPhysics : IceCreamTopping
{
  public bool UseScoopMask;
  public SpriteRenderer Sprite;
  public Rigidbody2D RigidbodyRef;
  public float RandomFallRotation = 30;

  private RedTween.Set _animatePhysics;

  private float _targetRotation;

  public override void Setup(IceCreamLocation location, SpawnPool spawnPool)
  {
    base.Setup(location, spawnPool);

    // The body is kinematic while falling, so only the base fall code moves it.
    RigidbodyRef.bodyType = RigidbodyType2D.Kinematic;
    Sprite.maskInteraction = SpriteMaskInteraction.None;

    transform.rotation = Quaternion.identity;

    // With a RandomFallRotation of 30, the target angle lies in [-30, 30].
    _targetRotation = Random.Range(-RandomFallRotation, RandomFallRotation);
  }

  protected override void OnFalling()
  {
    base.OnFalling();

    // Using frame time as the slerp fraction closes about 1/60 of the remaining gap per frame at
    // 60 fps, so the tilt eases in.
    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0,0,_targetRotation), Time.deltaTime);
  }

  public override void OnLanded(IceCreamScoop scoop, bool animate = true)
  {
    // Passing false skips the base snap to the scoop's origin and its landing effect.
    base.OnLanded(scoop, false);

    if (UseScoopMask)
    {
      scoop.Mask.gameObject.SetActive(true);
      Sprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
    }

    // Any earlier tween set is killed before a new one starts.
    StopAnimatingPhysics();

    RigidbodyRef.bodyType = RigidbodyType2D.Dynamic;

    RigidbodyRef.gravityScale = 1;

    _animatePhysics = RedTween.CreateSet("AnimatePhysics");
    _animatePhysics.Track(0, true)
      .AddStepFunction(delegate (float val)
      {
        // Gravity fades as val rises. The completion callback then makes the body kinematic,
        // zeroes its gravity and sleeps it so it stays put.
        RigidbodyRef.gravityScale = 1 - val;
      }, 0.5f, EaseType.Linear, delegate ()
      {
        RigidbodyRef.bodyType = RigidbodyType2D.Kinematic;
        RigidbodyRef.gravityScale = 0;
        RigidbodyRef.Sleep();
      });

    _animatePhysics.Track(1, true)
      .AddStepFunction(delegate (float val)
      {
        // The start rotation is read fresh on each step, so each step slerps from the current
        // rotation toward upright by val.
        AnimateRotation(val, transform, transform.localRotation, Quaternion.identity);
      }, 1.5f, EaseType.Linear, null);

    _animatePhysics.Play();
  }

  void AnimateRotation(float val, Transform obj, Quaternion startRotation, Quaternion targetRotation)
  {
    obj.localRotation = Quaternion.Slerp(startRotation, targetRotation, val);
  }

  public override void Despawn()
  {
    base.Despawn();

    // Stopping the physics tween keeps it from changing a despawned copy's gravity or rotation.
    StopAnimatingPhysics();
  }

  void StopAnimatingPhysics()
  {
    if (_animatePhysics != null)
    {
      _animatePhysics.Kill();
      _animatePhysics = null;
    }
  }
}
