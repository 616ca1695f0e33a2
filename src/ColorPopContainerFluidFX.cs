/*
 * Plays a tinted Spine fluid animation on a UI skeleton as a SimpleEffect.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class ColorPopContainerFluidFX : SimpleEffect
{
    public SkeletonGraphic SpineAnim;
    public string PlayAnimation = "fluid";

    [EditorReadOnly]
    public Color CurrentColor;

    public void SetColor(Color color)
    {
        SpineAnim.color = color;
        CurrentColor = color;
    }

    protected override IEnumerator PlayEffect()
    {
        // The colour is re-applied and old tracks cleared on each play. The one-frame wait comes
        // before the clip is queued on track 0 without looping, and then the base effect behaviour
        // continues.
        SpineAnim.color = CurrentColor;
        SpineAnim.AnimationState.ClearTracks();
        yield return new WaitForEndOfFrame();
        SpineAnim.AnimationState.AddAnimation(0, PlayAnimation, false, 0f);
        yield return base.PlayEffect();
    }
}
