/*
 * Sets a bool animator parameter to false when its state is exited, except when the exit is a
 * transition back into the same state.
 */
using UnityEngine;

public class ClearBoolParamOnExit : StateMachineBehaviour 
{
    public string BoolParam;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        var nextStateInfo = animator.GetNextAnimatorStateInfo(layerIndex);

        // During a self-transition the next state's hash equals this state's, so the bool stays
        // set across it.
        if (nextStateInfo.fullPathHash != stateInfo.fullPathHash) // not just blending a trigger
            animator.SetBool(BoolParam, false);

        base.OnStateExit(animator, stateInfo, layerIndex);
    }
}
