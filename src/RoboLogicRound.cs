/*
 * Serializable settings for a robo logic round and a pairing of each ball color value with a
 * display color.
 */
using UnityEngine;
using System;
using Red;

#region Scriptable Settings:
[Serializable]
public class RoboLogicRound {
	public bool FillAllButOneTile;

	[Range(1, 3)]
	public int Rows = 1;

	[Range(0, 100)]
	public int SpringTileSpawnChance = 50;
}

[Serializable]
public class RoboLogicBallColorSetting {
	public RoboLogicBallColor BallColor;
	public Color Color;
}
#endregion
