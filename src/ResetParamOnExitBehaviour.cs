/*
 * On exiting its state, writes configured values to up to four parameters: one bool, one int, one
 * float and one trigger. Any slot with an empty or null name is skipped.
 */
using UnityEngine;

public class ResetParamOnExitBehaviour : StateMachineBehaviour
{
    public string BoolParamName;
    public bool BoolParamValue;

    public string IntParamName;
    public int IntParamValue;

    public string FloatParamName;
    public float FloatParamValue;

    public string TriggerParamName;
    public bool TriggerParamValue; // not value, but whether or not to reset the trigger

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!string.IsNullOrEmpty(BoolParamName))
        {
            animator.SetBool(BoolParamName, BoolParamValue);
        }

        if (!string.IsNullOrEmpty(IntParamName))
        {
            animator.SetInteger(IntParamName, IntParamValue);
        }

        if (!string.IsNullOrEmpty(FloatParamName))
        {
            animator.SetFloat(FloatParamName, FloatParamValue);
        }

        if (!string.IsNullOrEmpty(TriggerParamName))
        {
            // A trigger set here stays pending until a transition consumes it, while resetting it
            // drops any pending fire.
            if (TriggerParamValue)
            {
                animator.SetTrigger(TriggerParamName);
            }
            else
            {
                animator.ResetTrigger(TriggerParamName);
            }
        }
    }
}
