using UnityEngine;

[System.Serializable]
public class ColorBotsRound
{
	public bool TwoRobotsAtATime;
	public bool ThreeRobotsAtATime;
	[Range(3, 15)]
	public int ObjectiveCount = 6;					// How many buckets/goals there are
	/// <summary>
	/// x and y are read as the low and high ends of the wait, in seconds.
	/// </summary>
	public Vector2 RobotWaitTime = new Vector2(10.0f, 12.0f);
	[Range(0, 100)]
	public int MatchRobotRequestChance = 50;		// The chance a goal will match a request robot
	/// <summary>
	/// A value from 0 to 1, unlike the percentage fields, which run from 0 to 100.
	/// </summary>
	[Range(0, 1.0f)]
	public float MatchRobotRequestMaxProgress = 0.4f;	// the percent (from 0 to 1) that a client will not be allowed to drop their current robot so that a goal matches it
	[Range(0, 100)]
	public int MatchBucketsChance = 100;			// chance the clients will match each other
	[Range(0, 100)]
	public int BucketsWithPatternChance = 50;	// the chance a client will have a pattern
}
