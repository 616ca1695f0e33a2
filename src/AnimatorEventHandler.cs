/*
 * Raises one of the four AnimationEventHandler events, chosen by index, when an animator state is
 * entered, is exited, or first reaches a set percentage of its normalized time. Each hook looks up
 * the AnimationEventHandler on the animator's GameObject and does nothing when there is none. An
 * index of 0 disables a hook, and the percentage hook fires at most once per entry of the state.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorEventHandler : StateMachineBehaviour
{
    /// <summary>
    /// Indices 1 to 4 map to OnEvent through OnEvent4, and 0 means no event.
    /// </summary>
    [Range(0, 4)]
    public int OnEnterAnimEventIndex;

    [Range(0, 4)]
    public int OnExitAnimEventIndex;

    [Range(0, 4)]
    public int OnUpdateAnimEventIndex;

    /// <summary>
    /// This is a percent of the state's normalized time, and both 0 and 100 disable the update
    /// event.
    /// </summary>
    [Range(0, 100)]
    public float OnUpdateAnimEventPerc;

    bool _firedPercEvent;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        // Cleared on every entry so the percentage event can fire again each time the state is
        // entered.
        _firedPercEvent = false;

        if (animator && OnEnterAnimEventIndex > 0)
        {
            TriggerEvent(animator, OnEnterAnimEventIndex);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (Mathf.Approximately(OnUpdateAnimEventPerc, 0) || Mathf.Approximately(OnUpdateAnimEventPerc, 100) || _firedPercEvent)
        {
            return;
        }

        var currentTime = stateInfo.normalizedTime;

        // With OnUpdateAnimEventPerc at 40, this first passes on the update where normalizedTime
        // reaches 0.4. The flag then blocks later updates, including further loops where
        // normalizedTime goes past 1.
        if (currentTime >= OnUpdateAnimEventPerc * 0.01f)
        {
            _firedPercEvent = true;

            if (animator && OnUpdateAnimEventIndex > 0)
            {
                TriggerEvent(animator, OnUpdateAnimEventIndex);
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        if (animator && OnExitAnimEventIndex > 0)
        {
            TriggerEvent(animator, OnExitAnimEventIndex);
        }
    }

    void TriggerEvent(Animator animator, int eventIndex)
    {
        AnimationEventHandler eventHandler = animator.GetComponent<AnimationEventHandler>();

        if (eventHandler)
        {
            // Index values outside 1 to 4 match no case and raise nothing.
            switch (eventIndex)
            {
                case 1:

                    if (eventHandler.OnEvent != null)
                        eventHandler.OnEvent.Invoke();

                    break;

                case 2:

                    if (eventHandler.OnEvent2 != null)
                        eventHandler.OnEvent2.Invoke();

                    break;

                case 3:

                    if (eventHandler.OnEvent3 != null)
                        eventHandler.OnEvent3.Invoke();

                    break;

                case 4:

                    if (eventHandler.OnEvent4 != null)
                        eventHandler.OnEvent4.Invoke();

                    break;
            }
        }
    }
}
