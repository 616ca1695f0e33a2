/*
 * Gives every HousePart found under this object the wall or the door sprite, according to its
 * type.
 */
using UnityEngine;

public class House : MonoBehaviour
{

    public void SetSprites(Sprite wall, Sprite door)
    {
        // GetComponentsInChildren is called without includeInactive, so inactive parts keep their
        // old sprites.
        HousePart[] parts = GetComponentsInChildren<HousePart>();
        foreach (HousePart part in parts)
        {
            switch (part.Type)
            {
                case HousePart.PartType.Wall:
                    part.SetSprite(wall);
                    break;
                case HousePart.PartType.Door:
                    part.SetSprite(door);
                    break;
            }
        }
    }
}
