/*
 * Each animator update, this scrubs the state it is attached to so that its playback position
 * follows a float parameter. The parameter's position within ParamRange picks the same fraction of
 * AnimRange, and that becomes the state's normalized time.
 */
using UnityEngine;

public class AnimTimeDriver : StateMachineBehaviour
{
    public string ParamName;
    public Vector2 ParamRange = new Vector2(0f, 1f);
    public Vector2 AnimRange = new Vector2(0f, 1f);

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SetAnimTime(animator, stateInfo, layerIndex);
        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }

    void SetAnimTime(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float orig = animator.GetFloat(ParamName);

        // InverseLerp clamps to 0..1. For example, ParamRange (0,10), AnimRange (0.2,0.8) and a
        // value of 2.5 give 0.25, and then 0.35.
        float normalized = Mathf.InverseLerp(ParamRange.x, ParamRange.y, orig);
        normalized = Mathf.Lerp(AnimRange.x, AnimRange.y, normalized);

        animator.Play(stateInfo.fullPathHash, layerIndex, normalized);
    }
}
