/*
 * Exposes four argument-free public methods, each invoking one of four UnityEvents, so callers can
 * raise an event by method name. AnimatorEventHandler also invokes the same events directly, by
 * index 1 to 4.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventHandler : MonoBehaviour
{
	public UnityEvent OnEvent;
	public UnityEvent OnEvent2;
	public UnityEvent OnEvent3;
	public UnityEvent OnEvent4;

	public void OnAnimationEvent()
	{
		if (OnEvent != null)
			OnEvent.Invoke();
	}

	public void OnAnimationEvent2()
	{
		if (OnEvent2 != null)
			OnEvent2.Invoke();
	}

	public void OnAnimationEvent3()
	{
		if (OnEvent3 != null)
			OnEvent3.Invoke();
	}

	public void OnAnimationEvent4()
	{
		if (OnEvent4 != null)
			OnEvent4.Invoke();
	}
}
