/*
 * Raises and lowers a platform and keeps a bucket on it. Open spawns a bucket through the
 * location, places it at BucketPos above the platform's sprites, and raises the platform. When the
 * bucket reports it has gone, the platform sinks, and finishing the sink spawns a fresh bucket and
 * raises it again. After a matching drop, the next bucket reuses the remembered color pattern and
 * the flag is then cleared.
 */
using UnityEngine;
using Red;

public class ColorBotsPlatform : MonoBehaviour
{
    [Header("References:")]
    public Transform BucketPos;
    public GameObject PlatformGrp;
    public SpriteRenderer Platform;
    public SpriteRenderer Hole;
    public SpriteMask Mask;
    [EditorReadOnly] public int Index;
    [EditorReadOnly] public bool IsDown;
    [EditorReadOnly] public ColorBotsColorPattern BucketsColorPattern;
    ColorBotsLocation _location;
    ColorBotsBucket _bucket;
    RedTween.Set _animatePlatform;
    bool _useSameBucketColorPattern;

    [Header("Settings:")]
    public int PlatformLayerIndex = 6;
    public Vector2 PlatformAnimatePos = new Vector2(0, -3.74f);
    public float PlatformAnimateTime = .5f;
    public EaseType PlatformAnimateUpEase = EaseType.EaseOutBack;
    public EaseType PlatformAnimateDownEase = EaseType.EaseInBack;
    
    void Start()
    {
        Reset();
    }

    public void Setup(ColorBotsLocation location)
    {
        _location = location;
        Reset();
        SetSpriteOrder(PlatformLayerIndex);
    }

    private void OnDestroy()
    {
        StopAnimatingPlatform();
    }

    public void Reset()
    {
        Animate(true, false);
    }

    public void SetSpriteOrder(int layerIndex)
    {
        Hole.sortingOrder = layerIndex - 1;
        Platform.sortingOrder = layerIndex;
        // The mask follows PlatformLayerIndex: with 6 it spans 5 to 11, around the bucket that
        // SpawnBucket sets to 10.
        Mask.frontSortingOrder = PlatformLayerIndex + 5;
        Mask.backSortingOrder = PlatformLayerIndex - 1;
    }

    public void Open(float delay = 0)
    {
        SpawnBucket();
        Animate(true, true, delay);
    }

    public void OnRemoveBucket()
    {
        _bucket = null;
    }

    public void OnBucketDespawned(bool sameColorPattern = false)
    {
        _useSameBucketColorPattern = sameColorPattern;
        _bucket = null;
        Animate(false);
    }

    void SpawnBucket()
    {
        if (_bucket == null)
        {
            // Passing null lets the location choose; the remembered pattern is passed only after a
            // matching drop.
            _bucket = _location.SpawnBucket(Index, _useSameBucketColorPattern ? BucketsColorPattern : null);
            // If the location returns no bucket, _bucket stays null and a later Open tries again.
            if (_bucket)
            {
                _bucket.transform.SetParent(BucketPos, false);
                _bucket.transform.localPosition = Vector3.zero;
                _bucket.transform.localRotation = Quaternion.identity;
                _bucket.transform.localScale = Vector3.one;
                _bucket.SetSpriteOrder(PlatformLayerIndex + 4);
                _bucket.Platform = this;
                BucketsColorPattern = _bucket.ColorPattern;
                _useSameBucketColorPattern = false;
            }
        }
    }
    
    void Animate(bool up, bool animate = true, float delay = 0)
    {
        IsDown = !up;
        // Snaps to the opposite end, then moves to the target. Going up starts at y -3.74
        // (PlatformAnimatePos.y) and ends at 0 (.x); going down runs the other way. Reset uses
        // this without a tween, so the platform lands at 0.
        Vector3 pos = Vector3.zero;
        pos.y = !up ? PlatformAnimatePos.x : PlatformAnimatePos.y;
        PlatformGrp.transform.localPosition = pos;

        Vector3 animPos = Vector3.zero;
        animPos.y = up ? PlatformAnimatePos.x : PlatformAnimatePos.y;

        if (animate)
        {
            _animatePlatform = RedTween.LocalMoveTo(PlatformGrp, animPos, PlatformAnimateTime, up ? PlatformAnimateUpEase : PlatformAnimateDownEase, OnAnimatePlatforDone, delay);
        }
        else
        {
            PlatformGrp.transform.localPosition = animPos;
        }
    }

    void OnAnimatePlatforDone()
    {
        // Only a finished sink with no bucket respawns one; the rise also ends here and does
        // nothing.
        if (IsDown && _bucket == null)
        {
            SpawnBucket();
            Animate(true);
        }
    }

    void StopAnimatingPlatform()
    {
        if (_animatePlatform != null)
        {
            _animatePlatform.Kill();
            _animatePlatform = null;
        }
    }
}
