/*
 * Wraps what an action can be aimed at, either a Character or an EnvObject, behind a common GetPos
 * so scoring code can measure distances without knowing the kind. Each constructor sets Type,
 * which lets callers branch on the kind before casting.
 */
using UnityEngine;

public abstract class ActionTarget
{
    // Quick type reference to avoid type-shenanigans
    public enum TargetType { CHARACTER, ENVOBJECT }
    public TargetType Type;
    abstract public Vector3 GetPos();
}

public class CharacterTarget : ActionTarget
{
    public Character Target;

    public CharacterTarget(Character characterTarget)
    {
        this.Type = TargetType.CHARACTER;
        this.Target = characterTarget;
    }

    public override Vector3 GetPos()
    {
        return Target.transform.position;
    }

    public override string ToString()
    {
        // Guards against the target being null or destroyed when printed in debug output.
        return Target != null ? Target.name : "<null>";
    }
}

public class EnvObjectTarget : ActionTarget
{
    public EnvObject Target;

    public EnvObjectTarget(EnvObject envObjectTaret)
    {
        this.Type = TargetType.ENVOBJECT;
        this.Target = envObjectTaret;
    }

    public override Vector3 GetPos()
    {
        // Env objects report the position of their MoveTarget transform, not their own transform,
        // so distances are measured to that point.
        return Target.MoveTarget.transform.position;
    }

    public override string ToString()
    {
        return Target != null ? Target.name : "<null>";
    }
}
