/*
 * Serializable animation data made of three parts. Named animator states are each a list of typed
 * parameter values. DefaultValues is a state applied before any of them, and LiveParams maps a
 * name to an animator float parameter.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterAnimationData : DataFile 
{
    public CharacterAnimatorState DefaultValues;
    public List<CharacterAnimatorState> States;
    public List<LiveParamInfo> LiveParams;
}

/// <summary>
/// A separate type so the controller can fetch crayon data apart from pet data by type.
/// </summary>
[System.Serializable]
public class CrayonAnimationData : CharacterAnimationData { }

[System.Serializable]
public class CharacterAnimatorState
{
    public string Name;
    public List<AnimatorParam> Params;
}

[System.Serializable]
public class AnimatorParam
{
    public enum ParamType
    {
        FLOAT,
        INT,
        BOOL,
        TRIGGER
    }

    /// <summary>
    /// Type decides which value field is used. For TRIGGER, BoolValue chooses between setting and
    /// resetting the trigger.
    /// </summary>
    public ParamType Type;
    public string Name;
    public float FloatValue;
    public int IntValue;
    public bool BoolValue;
}

[System.Serializable]
public class LiveParamInfo
{
    public string Name;
    public string ParamName;
}
