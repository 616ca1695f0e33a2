/*
 * Runs one pooled scoop through its falling, stacked and fell states. While it falls, each
 * collision goes to the location, which decides whether it stacks. OnStacked then enables the
 * spring joint, and Update tilts the scoop toward its jointed body each frame. When the lean
 * passes the location's limit, Update asks the location to break it off. Falling scoops far below
 * the camera despawn, and disabling resets the physics and releases any topping.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Rigidbody2D))]

public class IceCreamScoop : MonoBehaviour
{
  public enum IceCreamScoopState
  {
    Falling,
    Stacked,
    Fell
  }

  public SpriteRenderer Scoop;
  public Collider2D ColliderRef;
  public Rigidbody2D RigidbodyRef;
  public SpringJoint2D Joint;
  public SpriteMask Mask;

  [ EditorReadOnly() ]
  public IceCreamScoopState State;
  [ EditorReadOnly() ]
  public bool IsTop;
  [ EditorReadOnly() ]
  public Color FlavorColor;

  [ EditorReadOnly() ]
  public IceCreamTopping Topping;

  private IceCreamLocation _location;
  private SpawnPool _spawnPool;

  /// <summary>
  /// A null pool makes Despawn destroy the object instead of pooling it.
  /// </summary>
  public void Setup(IceCreamLocation location, SpawnPool spawnPool)
  {
    _location = location;
    _spawnPool = spawnPool;

    Reset();
  }

  /// <summary>
  /// This restores a fresh falling state: a dynamic body with normal gravity, no drag, high angular
  /// drag, the joint and mask off, and not the top.
  /// </summary>
  void Reset()
  {
    State = IceCreamScoopState.Falling;

    RigidbodyRef.bodyType = RigidbodyType2D.Dynamic;
    RigidbodyRef.gravityScale = 1;
    RigidbodyRef.drag = 0;
    RigidbodyRef.angularDrag = 1000;

    Mask.gameObject.SetActive(false);
    Joint.enabled = false;

    IsTop = false;
  }

  void OnCollisionEnter2D(Collision2D collision)
  {
    if (_location != null)
    {
      if (State == IceCreamScoopState.Falling)
      {
        _location.OnScoopHit(this, collision.collider);
      }
    }
  }

  // for landing toppings on top scoop
  void OnTriggerEnter2D(Collider2D collision)
  {
    // Toppings stick only to the scoop marked top once it is stacked. IsTop is cleared by Reset
    // but set elsewhere.
    if (IsTop && State == IceCreamScoopState.Stacked)
    {

      IceCreamTopping topping = collision.GetComponent<IceCreamTopping>();

      if (topping)
      {
        topping.OnLanded(this);
      }
    }
  }

  public void OnStacked()
  {
    State = IceCreamScoopState.Stacked;

    Joint.enabled = true;
  }

  /// <summary>
  /// Fell stops Update from despawning or lean-checking the scoop. The joint's enabled state is
  /// left as it is.
  /// </summary>
  public void BreakOff()
  {
    State = IceCreamScoopState.Fell;

    RigidbodyRef.bodyType = RigidbodyType2D.Dynamic;
    RigidbodyRef.gravityScale = 1;
    RigidbodyRef.drag = 0;
    RigidbodyRef.angularDrag = 1000;
  }

  public void Update()
  {
    if (_location == null || !gameObject.activeInHierarchy)
    {
      return;
    }

    if (State == IceCreamScoopState.Falling)
    {
      // Example: with the camera at y 10 and a SpawnScoopYPos of 6, a falling scoop despawns below
      // y -2.
      if (transform.position.y < _location.EnvCamera.transform.position.y - (_location.SpawnScoopYPos * 2))
      {
        Despawn();
      }
    }
    else if (State == IceCreamScoopState.Stacked && Joint != null)
    {
      // Scoops whose body is static skip both the tilt and the lean test.
      if (Joint.connectedBody != null && RigidbodyRef.bodyType != RigidbodyType2D.Static)
      {
        // calc angle to see if lean is too much
        Vector3 dir = Vector3.Normalize(Joint.connectedBody.transform.position - transform.position);
        dir.x *= -1;	// flip for up

        // A connected body straight below gives no rotation.
        transform.rotation = Quaternion.FromToRotation(dir, Vector3.down);

        float angle = transform.rotation.eulerAngles.z;
        // eulerAngles.z lies in [0,360), so it is folded to a lean in [0,180]: 350 becomes 10 and
        // 20 stays 20.
        float absAngle = angle > 180 ? Mathf.Abs(360 - angle) : Mathf.Abs(angle);

        if (absAngle > _location.LeanBreakAngle)
        {
          // This is called on every frame the lean exceeds LeanBreakAngle while the state stays
          // Stacked.
          _location.OnScoopBreakOff();
        }
      }
    }
  }

  void DespawnTopping()
  {
    if (Topping != null)
    {
      Topping.Despawn();
      Topping = null;
    }
  }

  void OnDisable()
  {
    // A disabled scoop that is enabled again starts falling with no old topping.
    Reset();
    DespawnTopping();
  }

  void OnDestroy()
  {
    DespawnTopping();
  }

  // resets and removes it from the game, so it can be reused when needed via pool
  public void Despawn()
  {
    // The topping is released first so it does not stay parented to a pooled or destroyed scoop.
    DespawnTopping();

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
