/*
 * Tags a sprite-rendered object as a wall or a door and lets House replace its sprite;
 * RequireComponent guarantees the SpriteRenderer that SetSprite uses.
 */
using UnityEngine;


[RequireComponent(typeof(SpriteRenderer))]
public class HousePart : MonoBehaviour {

    public enum PartType { Wall, Door}

    [SerializeField]
    PartType _type;
    public PartType Type
    {
        get{ return _type; }
    }

    public void SetSprite(Sprite sprite)
    {
        GetComponent<SpriteRenderer>().sprite = sprite;
    }
}
