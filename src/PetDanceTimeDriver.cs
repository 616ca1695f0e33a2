/*
 * On entering its state through a transition that is not from Any State, this restarts the state
 * with a 0.1 crossfade. The start point is a normalized time chosen by a float parameter, mapped
 * from ParamRange into AnimRange. Otherwise the state starts normally.
 */
using UnityEngine;

public class PetDanceTimeDriver : StateMachineBehaviour
{
    public string ParamName;
    public Vector2 ParamRange = new Vector2(0f, 1f);
    public Vector2 AnimRange = new Vector2(0f, 1f);

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        bool inTransition = animator.IsInTransition(layerIndex);
        var transitionInfo = animator.GetAnimatorTransitionInfo(layerIndex);
        var currStateInfo = animator.GetCurrentAnimatorStateInfo(layerIndex);
        var nextStateInfo = animator.GetNextAnimatorStateInfo(layerIndex);

        if (inTransition && transitionInfo.anyState == false)
        {
            SetAnimTime(animator, stateInfo, layerIndex);
        }

        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    void SetAnimTime(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float orig = animator.GetFloat(ParamName);

        // InverseLerp clamps, so with ParamRange (0,1) a value of 1.5 maps to 1 and the state
        // starts at AnimRange.y.
        float normalized = Mathf.InverseLerp(ParamRange.x, ParamRange.y, orig);
        normalized = Mathf.Lerp(AnimRange.x, AnimRange.y, normalized);

        // CrossFade's duration argument is normalized, so 0.1 is a tenth of the state's length.
        animator.CrossFade(stateInfo.fullPathHash, 0.1f, layerIndex, normalized);
    }
}
