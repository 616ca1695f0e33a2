using UnityEngine;

[System.Serializable]
public class Consideration {
    public string Name;
    public ConsiderationInputType InputType;
    public AnimationCurve ResponseCurve;
    public float Min = 0;
    public float Max = 1;

    /// <summary>
    /// Input is mapped linearly from Min..Max to 0..1, clamped there by InverseLerp, then shaped by
    /// the curve and clamped again.
    /// </summary>
    public float Evaluate(float inputValue)
    {
        // First linear evaluation between Min and Max
        float inputEvaluation = Mathf.InverseLerp(Min, Max, inputValue);

        // Second evaluation by creature's response curve
        float score = ResponseCurve.Evaluate(inputEvaluation);
        score = Mathf.Clamp01(score);

        return score;
    }
}
