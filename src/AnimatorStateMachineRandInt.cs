using UnityEngine;

/// <summary>
/// Writes a random integer to an animator parameter at the chosen callback.
/// </summary>
public class AnimatorStateMachineRandInt : StateMachineBehaviour 
{
    public enum AnimatorStateTrigger
    {
        Enter,
        Update,
        Exit,
        Move,
        IK
    };


    public AnimatorStateTrigger Trigger = AnimatorStateTrigger.Exit;
    public string ParamName = string.Empty;
    public Vector2 MinMaxValue = new Vector2(0.0f, 1.0f);

    private void RandomInt(Animator animator)
    {
        if (animator != null && ParamName.Length > 0)
        {
            // The upper bound gets 1 added because the integer Random.Range excludes its maximum,
            // e.g. (0.4, 2.6) gives 0, 1, 2 or 3.
            int randInt = Random.Range(Mathf.RoundToInt(MinMaxValue.x), Mathf.RoundToInt(MinMaxValue.y) + 1);
            animator.SetInteger(ParamName, randInt);
        }
    }

	// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
	    if (Trigger == AnimatorStateTrigger.Enter)
		    RandomInt(animator);
		
		base.OnStateEnter(animator, stateInfo, layerIndex);
    }

	// OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// With Update this draws a new value every frame the state runs.
		if (Trigger == AnimatorStateTrigger.Update)
			RandomInt(animator);
		
		base.OnStateUpdate(animator, stateInfo, layerIndex);
	}

	// OnStateExit is called before OnStateExit is called on any state inside this state machine
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Trigger == AnimatorStateTrigger.Exit)
			RandomInt(animator);

		base.OnStateExit(animator, stateInfo, layerIndex);
	}

	// OnStateMove is called before OnStateMove is called on any state inside this state machine
	public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Trigger == AnimatorStateTrigger.Move)
			RandomInt(animator);

		base.OnStateMove(animator, stateInfo, layerIndex);
	}

	// OnStateIK is called before OnStateIK is called on any state inside this state machine
	public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (Trigger == AnimatorStateTrigger.IK)
			RandomInt(animator);

		base.OnStateIK(animator, stateInfo, layerIndex);
	}
}
