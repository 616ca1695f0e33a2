/*
 * Serializable pairing of a robot color with a color data index.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorBotsRobotColorSetting
{
    public ColorBotsRobotColor RobotColor;
    public int ColorDataIndex;
}
