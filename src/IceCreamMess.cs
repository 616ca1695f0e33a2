/*
 * Holds a reference to the sprite renderer that draws one mess.
 */
using UnityEngine;

public class IceCreamMess : MonoBehaviour
{
  public SpriteRenderer Mess;
}
