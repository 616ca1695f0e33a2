/*
 * Runs one paint bucket through its states: masked on a platform, dragged above other sprites,
 * held by a robot, and then returned to the location or destroyed. Setup stores the location,
 * which SetColorPattern needs for its pattern sprites and Despawn uses to take the bucket back.
 * When the bucket leaves its platform, ResetPlatform tells that platform whether the dropped
 * pattern matched a robot, so the next bucket can reuse that pattern.
 */
using UnityEngine;
using Red;

public class ColorBotsBucket : MonoBehaviour
{
    [Header("References:")]
    public Collider ColliderRef;
    public SpriteRenderer Bucket;
    public SpriteRenderer Fill;
    public SpriteRenderer Pattern;
    public SpriteRenderer Shadow;
    public SpriteMask ContentMask;
    public UnityEngine.Rendering.SortingGroup SortingGrp;
    public Animator AnimatorRef;
    public ParticleSystem BubblesFX;
    public ParticleSystem[] PourFXs;
    [EditorReadOnly] public ColorBotsBucketState State = ColorBotsBucketState.OnPlatform;
    [EditorReadOnly] public ColorBotsColorPattern ColorPattern;
    [EditorReadOnly] public ColorBotsPlatform Platform;
    ColorBotsLocation _location;

    [Header("Settings:")]
    public int DragSpriteOrder = 50;
    public float FadeOutTime = .5f;

    public void Setup(ColorBotsLocation location)
    {
        _location = location;
        Reset();
    }

    public void Reset()
    {
        State = ColorBotsBucketState.OnPlatform;
        ColliderRef.enabled = true;
        ToggleMask(true);
        ToggleShadow(true);
        BubblesFX.Play(true);
    }

    public void SetColorPattern(ColorBotsColorPattern colorPattern)
    {
        ColorPattern = colorPattern;
        Fill.color = colorPattern.Color;
        // PatternIndex indexes the location's Patterns list, so Setup must run first.
        Pattern.sprite = _location.Patterns[colorPattern.PatternIndex];

        for (int i = 0; i < PourFXs.Length; i++)
        {
            // Empty slots in PourFXs are skipped.
            if (PourFXs[i])
            {
                var main = PourFXs[i].main;
                main.startColor = colorPattern.Color;
            }
        }
    }

    /// <summary>
    /// Stacks the parts beneath the given order. The platform passes 10 (its 6 plus 4), which gives
    /// the bucket 10, the pattern and bubbles 9, the fill 8, the shadow 7, and a mask range of 10
    /// to 10.
    /// </summary>
    public void SetSpriteOrder(int layerIndex)
    {
        SortingGrp.sortingOrder = layerIndex;
        Bucket.sortingOrder = layerIndex;
        Pattern.sortingOrder = layerIndex - 1;
        Fill.sortingOrder = layerIndex - 2;
        Shadow.sortingOrder = layerIndex - 3;

        ContentMask.frontSortingOrder = layerIndex;
        ContentMask.backSortingOrder = layerIndex;
        
        var fxRenderer = BubblesFX.GetComponent<ParticleSystemRenderer>();
        if (fxRenderer)
        {
            fxRenderer.sortingOrder = layerIndex - 1;
        }
    }

    public void ToggleMask(bool masked)
    {
        var mode = masked ? SpriteMaskInteraction.VisibleInsideMask : SpriteMaskInteraction.None;

        Shadow.maskInteraction = Fill.maskInteraction = Pattern.maskInteraction = Bucket.maskInteraction = mode;
        
        var fxRenderer = BubblesFX.GetComponent<ParticleSystemRenderer>();
        if (fxRenderer)
        {
            fxRenderer.maskInteraction = mode;
        }
    }

    public void ToggleShadow(bool show)
    {
        Shadow.gameObject.SetActive(show);
    }

    public void OnDragged()
    {
        State = ColorBotsBucketState.Dragging;
        // Keeping the world position leaves the bucket where it is on screen as it leaves the
        // platform.
        transform.SetParent(null, true);
        ToggleShadow(false);
        ToggleMask(false);
        SetSpriteOrder(DragSpriteOrder);
        // The collider comes back on only in Reset.
        ColliderRef.enabled = false;
    }

    public void OnRobotHold()
    {
        State = ColorBotsBucketState.RobotHolding;
        ResetPlatform();
    }

    public void OnDropped()
    {
        // Without a location the drop counts as no match.
        bool sameColorPattern = false;
        if (_location != null)
        {
            sameColorPattern = _location.IsRobotColorPattern(ColorPattern);
        }
        ResetPlatform(sameColorPattern);
        Despawn();
    }

    public void Drain()
    {
        // Widens the mask's range to two orders around the group, and masks the fill and pattern
        // again, while the Drain animation plays.
        ContentMask.frontSortingOrder = SortingGrp.sortingOrder + 2;
        ContentMask.backSortingOrder = SortingGrp.sortingOrder - 2;
        SpriteMaskInteraction mode = SpriteMaskInteraction.VisibleInsideMask;
        Fill.maskInteraction = Pattern.maskInteraction = mode;
        AnimatorRef.SetTrigger("Drain");
        BubblesFX.Stop(true);
    }

    void ResetPlatform(bool sameColorPattern = false)
    {
        if (Platform)
        {
            Platform.OnBucketDespawned(sameColorPattern);
        }
    }

    /// <summary>
    /// With a location, the bucket is unparented, handed back and reset for reuse; otherwise the
    /// object is destroyed.
    /// </summary>
    public void Despawn()
    {
        if (_location != null)
        {
            transform.SetParent(null, false);
            _location.DespawnBucket(this);
            Reset();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
