using System.Collections;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// MoldMakerMoldCastFX
/// </summary>
public class MoldMakerMoldCastFX : SimpleEffect
{
    public SkeletonAnimator SkeletonAnim;

    private Vector3 _startPos = Vector3.zero;

    /// <summary>
    /// SetColor
    /// </summary>
    /// <param name="color"></param>
    public void SetColor(Color color)
    {
        // Alpha is forced to 1 so a translucent cast color never makes the skeleton see-through.
        color.a = 1;
        SkeletonAnim.Skeleton.SetColor(color);
    }

    /// <summary>
    /// PlayEffect
    /// NOTE: Using this method to move off screen is because setting .enabled on the animator (due to object being attached to pooled object)
    ///       did not retain default state (wasn't playing). So for initial start, move this off screen by 1 frame so animation doesn't play, and can
    ///       then be moved on screen when we're ready to start it. (we listen to animation events for end/none event)
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator PlayEffect()
    {
        _startPos = transform.localPosition;
        // The effect is held off screen for one frame, as the summary above explains, so the
        // animation isn't seen before it is started.
        transform.localPosition = new Vector3(-100, 0, 0);

        yield return new WaitForEndOfFrame();
        transform.localPosition = _startPos;

        yield return base.PlayEffect();
    }
}
