/*
 * Holds inspector references to a cone's 2D collider and rigidbody.
 */
using UnityEngine;

[ RequireComponent(typeof(Collider2D)) ]
public class IceCreamCone : MonoBehaviour
{
  public Collider2D ColliderRef;
  public Rigidbody2D RigidbodyRef;
}
