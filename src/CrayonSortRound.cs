/*
 * Holds one round's settings: extra boxes, second belt, speed-up, direction flip and color chance.
 */
using UnityEngine;

[System.Serializable]
public class CrayonSortRound
{
    public bool SecondBox;
    public bool ThirdBox;
    public bool SecondBelt;
    public bool IncreaseSpeed;
    public bool SwitchDirections;

    [Range(0, 100)]
    public int CrayonColorFromBoxChance = 30;
}
