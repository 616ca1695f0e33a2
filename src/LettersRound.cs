/*
 * Serializable tuning for a letters round: fill completion fraction and letter-count range.
 */
using UnityEngine;

[System.Serializable]
public class LettersRound
{
    [Range(0f, 1f)] public float FillCompletionPercent = 0.85f;
    [MinMax(3, 5)] public Vector2 MinMaxLetters = new Vector2(3, 5);
}
