/*
 * Pairs a list of color kinds with a single color.
 */
using UnityEngine;

/// <summary>
/// MoldMakerTankColorMatrix
/// </summary>
[System.Serializable]
public class MoldMakerTankColorMatrix
{
    public MoldMakerColorKind[] ColorKinds;
    public Color Color;
}
