/*
 * Fires an idle-break trigger once per entry of its state, after a random wait. Entering picks a
 * wait from IdleBreakWaitRange in seconds. The first update past that time optionally sets a
 * random index parameter and then fires the trigger.
 */
using UnityEngine;

public class IdleBreakTrigger : StateMachineBehaviour
{
    public string IdleBreakTriggerParam;
    public string IdleBreakIndexParam;
    public Vector2 IdleBreakWaitRange;  // seconds
    public Vector2 IdleBreakIndexRange;

    float _idleBreakWait = 0f;
    float _startTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Clears a trigger left pending from earlier so the break does not fire at once on entry.
        animator.ResetTrigger(IdleBreakTriggerParam);
        _idleBreakWait = Random.Range(IdleBreakWaitRange.x, IdleBreakWaitRange.y);
        _startTime = Time.time;

        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float t = Time.time;

        // Zeroing the wait after firing makes this run once per entry. A wait of 0 or less, as
        // from a range of (0,0), never fires.
        if (_idleBreakWait > 0f && t > _startTime + _idleBreakWait)
        {
            TriggerIdleBreak(animator);
            _idleBreakWait = 0f;
        }
        
        base.OnStateUpdate(animator, stateInfo, layerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
    }

    void TriggerIdleBreak(Animator animator)
    {
        if (string.IsNullOrEmpty(IdleBreakIndexParam) == false)
        {
            // The int overload excludes its upper bound, so the +1 makes IdleBreakIndexRange
            // inclusive: (1,3) yields 1, 2 or 3. The casts truncate fractional bounds.
            int idleBreakIndex = Random.Range((int)IdleBreakIndexRange.x, (int)IdleBreakIndexRange.y + 1);
            animator.SetInteger(IdleBreakIndexParam, idleBreakIndex);
        }

        if (string.IsNullOrEmpty(IdleBreakTriggerParam) == false)
        {
            animator.SetTrigger(IdleBreakTriggerParam);
        }
    }
}
