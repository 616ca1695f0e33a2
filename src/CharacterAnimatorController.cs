/*
 * Drives a character's Animator from data. GoToState looks up a named state in the animation data
 * and writes the shared defaults and then that state's parameters to the Animator. UpdateLiveParam
 * forwards a float to every animator parameter mapped to a given name. The data is loaded lazily
 * from DataHub according to the type set with SetCharacterType, pet or crayon, and stays cached
 * until the type changes. AnimNames holds state names as strings.
 */
using UnityEngine;
using UnityEngine.Events;

public static class AnimNames
{
    public static string GENERIC_Idle = "Idle";
    public static string GENERIC_Moving = "Moving";

    public static string PET_Happy = "Happy";

    public static string PET_PickedUp = "PickedUp";

    public static string PET_React = "React";
    public static string PET_DanceReact1 = "DanceReact1";
    public static string PET_DanceReact2 = "DanceReact2";
    public static string PET_LookUp = "LookUp";
    public static string PET_Investigate = "Investigate";

    public static string PET_Sleep = "Sleep";
    public static string PET_WakeUp = "WakeUp";

    public static string PET_HappySpin = "HappySpin";
    public static string PET_PickMe = "PickMe";

    public static string PET_Chomp = "Chomp";
    public static string PET_Chew = "Chew";
    public static string PET_EatReactEnjoy = "EatReactEnjoy";
    public static string PET_EatReactDisgust = "EatReactDisgust";
    public static string PET_EatReactMeh = "EatReactMeh";
    public static string PET_Anticipation = "Anticipation";

    public static string PET_GroomCelebrate = "GroomCelebrate";
    public static string PET_GroomScrub = "GroomScrub";
    public static string PET_GroomRinse = "GroomRinse";
    public static string PET_GroomShake = "GroomShake";
    public static string PET_GroomDry = "GroomDry";
}


public class CharacterAnimatorController : MonoBehaviour
{
    private CharacterType _characterType;
    private Animator _animator;
    private CharacterAnimationData _animData;
    private string _lastRequestedState;

    private CharacterAnimationData AnimData
    {
        get
        {
            // Returns null, and retries on the next access, while DataHub is missing or the
            // character type is neither PET nor CRAYON.
            if (_animData == null && Managers.DataHub != null)
            {
                if (_characterType == CharacterType.PET)
                {
                    _animData = Managers.DataHub.GetData<CharacterAnimationData>();
                }
                else if (_characterType == CharacterType.CRAYON)
                {
                    _animData = Managers.DataHub.GetData<CrayonAnimationData>();
                }
            }

            return _animData;
        }
    }

    public void Awake()
    {
        // The Animator may sit on this object or on any child. The other methods use it without a
        // null check.
        _animator = GetComponentInChildren<Animator>();

        if (_animator == null)
        {
            Debug.LogError("Character Animator not found!  Exceptions will occur!");
        }
    }

    public void SetCharacterType(CharacterType type)
    {
        _characterType = type;
        // Clears the cache so the next AnimData access loads the data for the new type.
        _animData = null;
    }

    /// <summary> Transitions Pet to named state in this its State list </summary>
    public void GoToState(string stateName)
    {
        var state = FindState(stateName);
        // Unknown names are ignored and leave the last requested state unchanged.
        if (state != null)
        {
            _lastRequestedState = stateName;
            // AnimData is non-null here because FindState found the state in it.
            ApplyState(_animator, state, AnimData.DefaultValues);
        }
    }

    public string GetLastRequestedState()
    { 
        return _lastRequestedState;
    }

    public CharacterAnimatorState FindState(string stateName)
    {
        var animationData = AnimData;

        if (animationData == null)
        {
            return null;
        }

        foreach (var state in animationData.States)
        {
            // The match is exact and case-sensitive, and the first state with that name wins.
            if (state.Name == stateName)
            {
                return state;
            }
        }

        return null;
    }

    public void UpdateLiveParam(string name, float value)
    {
        var animationData = AnimData;

        if (animationData == null)
        {
            return;
        }

        foreach (LiveParamInfo p in animationData.LiveParams)
        {
            // There is no break, so one name can drive several animator floats.
            if (p.Name == name)
            {
                _animator.SetFloat(p.ParamName, value);
            }
        }
    }

    private void ApplyState(Animator animator, CharacterAnimatorState state, CharacterAnimatorState defaultValues)
    {
        // Defaults go first so the state's own params override same-named ones. For example, a
        // default Moving=false followed by a state's Moving=true leaves Moving true.
        if (defaultValues != null && defaultValues.Params != null)
        {
            foreach (AnimatorParam p in defaultValues.Params)
            {
                ApplyParam(animator, p);
            }
        }

        foreach (AnimatorParam p in state.Params)
        {
            ApplyParam(animator, p);
        }
    }

    private void ApplyParam(Animator animator, AnimatorParam param)
    {
        // Type picks which value field is written; the other value fields are ignored.
        switch (param.Type)
        {
            case AnimatorParam.ParamType.FLOAT:
                animator.SetFloat(param.Name, param.FloatValue);
                break;

            case AnimatorParam.ParamType.INT:
                animator.SetInteger(param.Name, param.IntValue);
                break;

            case AnimatorParam.ParamType.BOOL:
                animator.SetBool(param.Name, param.BoolValue);
                break;

            case AnimatorParam.ParamType.TRIGGER:
                // Trigger is cleared after it is handled by the animator, so there's no way to know what
                // the last trigger state was.  So querying bool trigger value won't make any sense.
                if (param.BoolValue)
                {
                    animator.SetTrigger(param.Name);
                }
                else
                {
                    animator.ResetTrigger(param.Name);
                }
                break;
        }
    }

    public bool GetBoolParam(string name)
    {
        // Reads the Animator's current value, which can differ from what the last applied state
        // set.
        return _animator.GetBool(name);
    }

    public Animator GetAnimator()
    {
        return _animator;
    }
}
