using UnityEngine;

/// <summary>
/// Chance rolls and frame-rate independent smoothing. A smoothing factor is a rate per second:
/// each call closes 1 - e^(-factor * deltaTime) of the gap to the target.
/// </summary>
public static class MathUtils
{
    /// <summary>
    /// True with the given chance in percent (0 never, 100 always).
    /// </summary>
    public static bool RandomChance(float percent)
    {
        return Random.Range(0f, 100f) < percent;
    }

    public static float SmoothedFloat(float current, float target, float factor, float deltaTime)
    {
        return Mathf.Lerp(current, target, SmoothStep(factor, deltaTime));
    }

    public static Vector3 SmoothedVector(Vector3 current, Vector3 target, float factor, float deltaTime)
    {
        return Vector3.Lerp(current, target, SmoothStep(factor, deltaTime));
    }

    public static Quaternion SmoothedRotation(Quaternion current, Quaternion target, float factor, float deltaTime)
    {
        return Quaternion.Slerp(current, target, SmoothStep(factor, deltaTime));
    }

    private static float SmoothStep(float factor, float deltaTime)
    {
        return 1f - (float)System.Math.Exp(-factor * deltaTime);
    }
}
