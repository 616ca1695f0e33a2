/*
 * Lets callers set a reward's icon sprite and the tint of one image through write-only virtual
 * properties that subclasses may override. Each setter does nothing when its image is not
 * assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseReward : MonoBehaviour
{
    public InvType Type;

    [SerializeField]
    protected Image RewardIcon;

    [SerializeField]
    protected Image PrimaryTintable;

    public virtual Color RewardTint
    {
        set
        {
            if (PrimaryTintable != null)
            {
                PrimaryTintable.color = value;
            }
        }
    }

    public virtual Sprite RewardSprite
    {
        set
        {
            if (RewardIcon != null)
            {
                RewardIcon.sprite = value;
            }
        }
    }

    private void Start()
    {
    }
}
