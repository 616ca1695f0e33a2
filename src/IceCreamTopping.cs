/*
 * Moves a pooled topping straight down until it touches the stacked top scoop. On landing it
 * records itself on that scoop and parents to it. It then draws above the scoop, plays its land
 * sound and can snap into place with a landing effect. Setup must run first: it stores the
 * location and pool and re-arms the trigger collider, and Update moves the topping only while it
 * has not landed. Subclasses can change the falling, landing and despawn steps.
 */
using UnityEngine;
using Red;

public class IceCreamTopping : MonoBehaviour
{
  public bool Flippable;
  public Animator AnimatorRef;
  public Renderer RendererRef;
  public Collider2D ColliderRef;
  public SimpleEffect LandOnScoopFX;
  public SoundId LandSound;
  public float FallAnimSpeed = 1.0f;
  public float LandAnimSpeed = 1.0f;

  [ EditorReadOnly() ]
  public bool Landed = false;

  private IceCreamLocation _location;
  private SpawnPool _spawnPool;
  private RedTween.Set _animateTopping;

  public virtual void Setup(IceCreamLocation location, SpawnPool spawnPool)
  {
    _location = location;
    _spawnPool = spawnPool;

    Landed = false;

    ColliderRef.enabled = true;
    // The collider is a trigger so the scoop's OnTriggerEnter2D detects the topping.
    ColliderRef.isTrigger = true;

    if (AnimatorRef)
    {
      AnimatorRef.speed = FallAnimSpeed;
    }
  }

  void Update()
  {
    if (_location != null && gameObject.activeInHierarchy)
    {
      if (!Landed)
      {
        OnFalling();
      }
    }
  }

  public virtual void SetSortOrder(int sortIndex)
  {
    RendererRef.sortingOrder = sortIndex;
  }

  protected virtual void OnFalling()
  {
    // The location's fall speed is scaled by frame time, so the fall rate does not depend on frame
    // rate.
    transform.position += Vector3.down * _location.ToppingsFallSpeed * Time.deltaTime;

    // Toppings use the same cutoff below the camera as falling scoops.
    if (transform.position.y < _location.EnvCamera.transform.position.y - (_location.SpawnScoopYPos * 2))
    {
      Despawn();
    }
  }

  public virtual void OnLanded(IceCreamScoop scoop, bool animate = true)
  {
    Landed = true;

    // Recording itself on the scoop lets the scoop despawn this topping along with itself.
    scoop.Topping = this;

    // move above scoop
    SetSortOrder(scoop.Scoop.sortingOrder + 1);

    if (AnimatorRef)
    {
      AnimatorRef.speed = LandAnimSpeed;
      AnimatorRef.SetTrigger("Landed");
    }

    // Turning the collider off stops later trigger overlaps from landing the topping again.
    ColliderRef.enabled = false;

    // attach to scoop
    transform.SetParent(scoop.transform, true);

    Managers.SoundManager.PlaySound(LandSound);

    if (Flippable)
    {
      // Flippable toppings are mirrored horizontally half of the time.
      transform.localScale = new Vector3(MathUtils.RandomChance(50) ? -1 : 1, 1, 1);
    }

    if (animate)
    {
      AnimateOntoScoop(scoop);
    }
  }

  void SpawnLandFX()
  {
    if (LandOnScoopFX)
    {
      // The effect draws one sort order above the topping.
      _location.SpawnEffect(LandOnScoopFX, transform.position, transform.rotation, RendererRef.sortingOrder + 1);
    }
  }

  void AnimateOntoScoop(IceCreamScoop scoop)
  {
    // snap onto scoop
    transform.localPosition = Vector3.zero;
    transform.localRotation = Quaternion.identity;

    SpawnLandFX();
  }

  void AnimateRotation(float val, Transform obj, Quaternion startRotation, Quaternion targetRotation)
  {
    obj.localRotation = Quaternion.Slerp(startRotation, targetRotation, val);
  }

  void StopAnimatingTopping()
  {
    if (_animateTopping != null)
    {
      _animateTopping.Kill();
      _animateTopping = null;
    }
  }

  void OnDestroy()
  {
    StopAnimatingTopping();
  }

  // resets and removes it from the game, so it can be reused when needed via pool
  public virtual void Despawn()
  {
    // The tween is killed before the object goes back to the pool or is destroyed.
    StopAnimatingTopping();

    if (_spawnPool != null)
    {
      _spawnPool.Despawn(gameObject);
    }
    else
    {
      Destroy(gameObject);
    }
  }
}
