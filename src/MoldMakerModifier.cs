/*
 * Controls a draggable modifier piece that sits on a belt. Setup records its parent and local
 * start position, and every later return goes back to those. OnDrag detaches the piece, leaves its
 * base sprite on the belt, raises its sort order and rescales it. After that, OnDropped tweens it
 * back, OnDroppedOnBelt drops it in from above, and OnDroppedInTank shuts off its collider,
 * particles and mask. SetSpriteOrder keeps the icon, shadow, extra sprites, effect and particles
 * layered around one base order.
 */
using Red;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// MoldMakerModifier
/// </summary>
public class MoldMakerModifier : MonoBehaviour
{
    [Header("Settings:")]
    public float DefaultScale = 1.5f;
    public int DefaultSpriteOrder = 2;
    public float DragScale = 1.0f;
    public int DragSpriteOrder = 30;
    public float DropOnBeltAnimateTime = 1.0f;
    public EaseType DropOnBeltBeltAnimateEase = EaseType.EaseOutQuad;
    public float ReturnToBeltAnimateTime = 1.0f;
    public EaseType ReturnToBeltBeltAnimateEase = EaseType.EaseOutQuad;

    [Header("References:")]
    public SpriteRenderer Icon;
    public SpriteRenderer IconBase;
    public SpriteRenderer IconShadow;
    public Collider ColliderRef;
    public MoldMakerModifierFX ModifierFX;
    public ParticleSystem[] DragOnlyParticles;
    public ParticleSystem[] Particles;

    public SortingGroup SortingGrp;
    public SpriteMask Mask;

    public SpriteRenderer[] ColorFillSprites;
    public SpriteRenderer[] AdditionalAboveSprites;
    public SpriteRenderer[] AdditionalBelowSprites;

    [EditorReadOnly]
    public string Id;

    [EditorReadOnly]
    public MoldModifierItem ModifierItem;

    //
    // Private
    //
    private Transform _parent;
    private Vector3 _startPos = Vector3.zero;
    /// <summary>
    /// Holds the belt-drop tween so that a new drop, or destruction, can kill it first.
    /// </summary>
    private RedTween.Set _animate;

    /// <summary>
    /// Setup
    /// </summary>
    public void Setup()
    {
        // Setup must run before any Reset or drop call, because those calls move the piece back to
        // the parent and position stored here.
        _parent = transform.parent;
        _startPos = transform.localPosition;

        Reset();
    }

    /// <summary>
    /// Reset
    /// </summary>
    public void Reset(bool animate = false)
    {
        // Animated return: the piece is reparented keeping its world position, so it starts from
        // where it was dropped, and then tweens to its slot. The collider stays off until
        // OnReturnAnimateDone turns it back on, so the piece can't be grabbed mid-flight.
        if (animate)
        {
            if (_animate != null)
            {
                _animate.Kill();
                _animate = null;
            }

            transform.SetParent(_parent, true);
            transform.localRotation = Quaternion.identity;

            ColliderRef.enabled = false;

            RedTween.LocalMoveTo(gameObject, _startPos, ReturnToBeltAnimateTime, ReturnToBeltBeltAnimateEase, () => { OnReturnAnimateDone(true); });
        }
        else
        {
            // The instant path snaps the piece into place and finishes at once. It plays no drop
            // sound, which only plays after the animated return.
            transform.SetParent(_parent, false);
            transform.localPosition = _startPos;
            transform.localRotation = Quaternion.identity;

            OnReturnAnimateDone();
        }

        // This runs right away on both paths, so the icon is already back at DefaultScale while
        // the tween is still moving.
        SetScale(DefaultScale);

        ToggleDragOnlyParticles(false);
        ToggleParticles(true);

        if (Mask)
        {
            Mask.enabled = true;
        }
    }

    /// <summary>
    /// OnReturnAnimateDone
    /// </summary>
    private void OnReturnAnimateDone(bool fromAnimate = false)
    {
        ColliderRef.enabled = true;
        IconShadow.enabled = true;
        // Reattaches the base that OnDrag left on the belt, centred on the piece and scaled to
        // DefaultScale.
        IconBase.transform.SetParent(transform, false);
        IconBase.transform.localPosition = Vector3.zero;
        IconBase.transform.localScale = Vector3.one * DefaultScale;

        SetSpriteOrder(DefaultSpriteOrder);

        //
        if (fromAnimate)
        {
            Managers.SoundManager.PlaySound(SoundId.General_ObjectDrop);
        }
    }

    /// <summary>
    /// OnDrag
    /// </summary>
    public void OnDrag()
    {
        // The base sprite moves to the belt parent at the start slot, so it stays behind while the
        // piece is dragged. OnReturnAnimateDone takes it back.
        IconBase.transform.SetParent(_parent, false);
        IconBase.transform.localPosition = _startPos;
        IconBase.transform.localScale = Vector3.one * DefaultScale;

        IconShadow.enabled = false;
        // The piece is detached to the scene root, so the belt's transform no longer affects it
        // while it is dragged.
        transform.parent = null;

        //
        SetSpriteOrder(DragSpriteOrder);
        SetScale(DragScale);

        ToggleDragOnlyParticles(true);
    }

    /// <summary>
    /// OnDroppedInTank
    /// </summary>
    public void OnDroppedInTank()
    {
        // Turns the piece into a passive visual inside the tank: the collider is off, the modifier
        // effect is hidden, both particle groups are stopped and the mask is off.
        ColliderRef.enabled = false;
        if (ModifierFX)
        {
            ModifierFX.gameObject.SetActive(false);
        }

        ToggleDragOnlyParticles(false);
        ToggleParticles(false);

        if (Mask)
        {
            Mask.enabled = false;
        }
    }

    /// <summary>
    /// OnDroppedOnBelt
    /// </summary>
    public void OnDroppedOnBelt()
    {
        // Reset
        SetSpriteOrder(DefaultSpriteOrder);
        SetScale(DefaultScale);

        // Set to parent
        transform.SetParent(_parent, false);

        // The piece starts 10 units above its slot in local y and falls into it. For example, a
        // start of (3, 0, 0) begins at (3, 10, 0).
        var pos = _startPos;
        pos.y += 10;
        transform.localPosition = pos;
        transform.localRotation = Quaternion.identity;

        if (ModifierFX)
        {
            ModifierFX.gameObject.SetActive(true);
        }

        ToggleParticles(true);

        // Animate
        if (_animate != null)
        {
            _animate.Kill();
            _animate = null;
        }

        // Any earlier drop tween was killed above, so two tweens never move the piece at once. The
        // collider stays off until OnDroppedOnBeltDone calls Reset, which turns it back on.
        ColliderRef.enabled = false;

        _animate = RedTween.LocalMoveTo(gameObject, _startPos, DropOnBeltAnimateTime, DropOnBeltBeltAnimateEase, OnDroppedOnBeltDone);
    }

    /// <summary>
    /// OnDroppedOnBeltDone
    /// </summary>
    private void OnDroppedOnBeltDone()
    {
        // The non-animated Reset snaps the piece exactly into its slot and turns the collider back
        // on. The sound is played here because that path plays none.
        Reset();
        Managers.SoundManager.PlaySound(SoundId.General_ObjectDrop);
    }

    /// <summary>
    /// OnDropped
    /// </summary>
    public void OnDropped()
    {
        Reset(true);
    }

    /// <summary>
    /// SetSpriteOrder
    /// </summary>
    /// <param name="layerIndex"></param>
    public void SetSpriteOrder(int layerIndex)
    {
        // The icon's order is read before it is overwritten, so each particle keeps its old
        // distance from the icon. For example, an icon at 2 with a particle at 1 gives an offset
        // of 1, so a new order of 30 puts that particle at 29. Reading it after the assignment
        // would misplace every particle.
        var dragParticlesLayerIndex = Icon.sortingOrder;

        // Set icon sprite order
        Icon.sortingOrder = layerIndex;

        // Set mold effect
        if (ModifierFX)
        {
            ModifierFX.SetSpriteOrder(layerIndex);
        }

        // SortingGroup
        if (SortingGrp)
        {
            SortingGrp.sortingOrder = layerIndex;
        }

        //
        //  Additional Sprites
        //

        // above sprites
        if (AdditionalAboveSprites.Length > 0)
        {
            for (int i = 0; i < AdditionalAboveSprites.Length; i++)
            {
                if (AdditionalAboveSprites[i])
                {
                    // Above sprites stack upward by array position. With layerIndex 30, elements 0
                    // and 1 get 31 and 32.
                    AdditionalAboveSprites[i].sortingOrder = (layerIndex + (i + 1));
                }
            }
        }

        // below sprites
        var layerBelowIndex = layerIndex;

        if (AdditionalBelowSprites.Length > 0)
        {
            for (int i = 0; i < AdditionalBelowSprites.Length; i++)
            {
                if (AdditionalBelowSprites[i])
                {
                    // Below sprites stack downward, and layerBelowIndex ends at the value of the
                    // last non-null one. With layerIndex 30 and two below sprites, they get 29 and
                    // 28.
                    layerBelowIndex = layerIndex - (i + 1);
                    AdditionalBelowSprites[i].sortingOrder = layerBelowIndex;
                }
            }
        }

        // The shadow goes one below the lowest below sprite, which is 27 in that example, or
        // layerIndex minus 1 when there are no below sprites.
        IconShadow.sortingOrder = layerBelowIndex - 1;

        // Particles
        var sortingOrderOffset = 0;
        for (int i = 0; i < DragOnlyParticles.Length; i++)
        {
            if (DragOnlyParticles[i])
            {
                var particleRenderer = DragOnlyParticles[i].GetComponent<ParticleSystemRenderer>();
                if (particleRenderer)
                {
                    sortingOrderOffset = dragParticlesLayerIndex - particleRenderer.sortingOrder;
                    particleRenderer.sortingOrder = layerIndex - sortingOrderOffset;
                }
            }
        }
        for (int i = 0; i < Particles.Length; i++)
        {
            if (Particles[i])
            {
                var particleRenderer = Particles[i].GetComponent<ParticleSystemRenderer>();
                if (particleRenderer)
                {
                    sortingOrderOffset = dragParticlesLayerIndex - particleRenderer.sortingOrder;
                    particleRenderer.sortingOrder = layerIndex - sortingOrderOffset;
                }
            }
        }
    }

    /// <summary>
    /// SetColor
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        if (ColorFillSprites.Length > 0)
        {
            // The fill color is passed to ColorUtils.ShiftColor with a factor of 1.2 when it
            // compares equal to black and 0.8 otherwise. With no fill sprites, nothing changes.
            float amount = 0.2f;

            // Check for black
            if (ColorUtils.CompareColors(color, Color.black, false))
            {
                color = ColorUtils.ShiftColor(color, 1 + amount);
            }
            else
            {
                color = ColorUtils.ShiftColor(color, 1 - amount);
            }

            for (int i = 0; i < ColorFillSprites.Length; i++)
            {
                if (ColorFillSprites[i])
                {
                    ColorFillSprites[i].color = color;
                }
            }
        }
    }

    /// <summary>
    /// ToggleMask
    /// </summary>
    /// <param name="masked"></param>
    public void ToggleMask(bool masked)
    {
        // Unmasked means None, and masked makes the sprites visible only inside a sprite mask. The
        // shadow and base keep their own settings.
        var interaction = SpriteMaskInteraction.None;
        if (masked)
        {
            interaction = SpriteMaskInteraction.VisibleInsideMask;
        }

        //
        Icon.maskInteraction = interaction;

        // Set additional above sprites
        if (AdditionalAboveSprites.Length > 0)
        {
            for (int i = 0; i < AdditionalAboveSprites.Length; i++)
            {
                if (AdditionalAboveSprites[i])
                {
                    AdditionalAboveSprites[i].maskInteraction = interaction;
                }
            }
        }

        // Set additional below sprites
        if (AdditionalBelowSprites.Length > 0)
        {
            for (int i = 0; i < AdditionalBelowSprites.Length; i++)
            {
                if (AdditionalBelowSprites[i])
                {
                    AdditionalBelowSprites[i].maskInteraction = interaction;
                }
            }
        }
    }

    /// <summary>
    /// SetScale
    /// </summary>
    /// <param name="scale"></param>
    public void SetScale(float scale)
    {
        // Only the Icon transform is scaled; the root and the base keep their own scale.
        Icon.transform.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// OnDestroy
    /// </summary>
    private void OnDestroy()
    {
        // Kills the stored belt-drop tween so it stops along with this object.
        if (_animate != null)
        {
            _animate.Kill();
            _animate = null;
        }
    }

    private void ToggleDragOnlyParticles(bool show)
    {
        for (int i = 0; i < DragOnlyParticles.Length; i++)
        {
            if (DragOnlyParticles[i])
            {
                if (show)
                {
                    // Play(true) and Stop(true) also act on the child particle systems.
                    DragOnlyParticles[i].Play(true);
                }
                else
                {
                    DragOnlyParticles[i].Stop(true);
                }
            }
        }
    }

    private void ToggleParticles(bool show)
    {
        for (int i = 0; i < Particles.Length; i++)
        {
            if (Particles[i])
            {
                if (show)
                {
                    Particles[i].Play(true);
                }
                else
                {
                    Particles[i].Stop(true);
                }
            }
        }
    }
}
