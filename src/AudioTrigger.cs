/*
 * Starts Sound at the animator's position when the state is entered and stops it when the state is
 * exited. An enter/exit counter ensures that only the first enter plays and only the last exit
 * stops. If enters and exits overlap, the sequence enter, enter, exit, exit moves the count 1, 2,
 * 1, 0, so one sound keeps playing throughout.
 */
using UnityEngine;

public class AudioTrigger : StateMachineBehaviour
{
    public SoundId Sound;

    /// <summary>
    /// The handle returned by the sound manager, which StopSound passes back to stop that instance.
    /// </summary>
    private string _soundInstance;
    /// <summary>
    /// Counts enters not yet matched by an exit; play happens at 1 and stop at 0.
    /// </summary>
    private int _refCount;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _refCount++;
        
        if (_refCount == 1)
        {
            PlaySound(animator);
        }
        
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        _refCount--;

        if (_refCount == 0)
        {
            StopSound();
        }
        
        base.OnStateExit(animator, stateInfo, layerIndex);
    }

    private void PlaySound(Animator animator)
    {
        // Stops any instance held here before starting another, so a new play does not stack on
        // the previous one.
        StopSound();
        _soundInstance = Managers.SoundManager.PlaySound(Sound, null, animator.transform.position);
    }

    private void StopSound()
    {
        if (!string.IsNullOrEmpty(_soundInstance))
        {
            Managers.SoundManager.StopSound(_soundInstance);
        }
    }

    /// <summary>
    /// Debug helper that logs the full-path and tag hashes for this state and for the layer's
    /// current and next states, plus whether the layer is in transition and the transition's
    /// details.
    /// </summary>
    private void logStateInfo(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var currentInfo = animator.GetCurrentAnimatorStateInfo(layerIndex);
        var nextInfo = animator.GetNextAnimatorStateInfo(layerIndex);
        var transition = animator.GetAnimatorTransitionInfo(layerIndex);
        var inTransition = animator.IsInTransition(layerIndex);

        Debug.LogFormat("this: {0}, tag: {1}", stateInfo.fullPathHash, stateInfo.tagHash);
        Debug.LogFormat("curr: {0}, tag: {1}", currentInfo.fullPathHash, currentInfo.tagHash);
        Debug.LogFormat("next: {0}, tag: {1}", nextInfo.fullPathHash, nextInfo.tagHash);
        Debug.LogFormat("inTransition: {0}", inTransition);
        Debug.LogFormat("Transition: {0}, AnyState: {1}", transition.fullPathHash, transition.anyState);
    }
}
