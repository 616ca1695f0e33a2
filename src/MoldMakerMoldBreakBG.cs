using UnityEngine;
using Red;

/// <summary>
/// MoldMakerMoldBreakBG
/// </summary>
public class MoldMakerMoldBreakBG : MonoBehaviour
{
    //
    // Setup
    //
    public float ScrollSpeed = 0.05f;
    public float MaskScaleTo = 30f;
    public float AnimateTime = 0.5f;
    public float AnimateDelay = 0;
    /// <summary>
    /// Only Fill, BGLines and Mask are assigned here; the order value is not applied in this class.
    /// </summary>
    public int BGSpriteOrder = 103; // Orders offset from existing, 101 is big crack mask, so this is above that.
    public float ShiftColorAmount = 0.3f;
   
    public SpriteRenderer Fill;
    public SpriteRenderer BGLines;
    public SpriteMask Mask;

    /// <summary>
    /// OnEnable
    /// </summary>
    private void OnEnable()
    {
        // Animate
        Animate();
    }

    /// <summary>
    /// OnDestroy is called when the MonoBehaviour will be destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // Stops the mask tween so it doesn't keep driving a destroyed object.
        StopAnimating();
    }

    RedTween.Set _animateMask;

    /// <summary>
    /// Animate
    /// </summary>
    private void Animate()
    {
        // Re-enabling restarts the reveal; the old tween is killed first so two never scale the
        // mask together.
        StopAnimating();

        _animateMask = RedTween.ScaleTo(Mask.gameObject, MaskScaleTo, AnimateTime, EaseType.Linear, null, AnimateDelay, string.Empty);
    }

    /// <summary>
    /// StopAnimating
    /// </summary>
    private void StopAnimating()
    {
        if (_animateMask != null)
        {
            _animateMask.Kill();
            _animateMask = null;
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            var offset = BGLines.size;
            // Scrolling works by growing the tiled width every frame, so the speed is per frame,
            // not per second.
            offset.x += ScrollSpeed;
            BGLines.size = offset;
        }
    }

    /// <summary>
    /// SetColor
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        // Check for black
        if (ColorUtils.CompareColors(color, Color.black, false))
        {
            color = ColorUtils.ShiftColor(color, 1 + ShiftColorAmount);
        }
        else
        {
            color = ColorUtils.ShiftColor(color, 1 - ShiftColorAmount);
        }

        //
        Fill.color = color;
    }
}
