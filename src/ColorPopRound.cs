using System;

using UnityEngine;
using GameTools;

[Serializable]
public class ColorPopRound
{
	/// <summary>
	/// Balls in containers may also be the correct colour.
	/// </summary>
	public bool 	BothContainers = false;					// if true, randomly give some of the correct color balls as contained balls
	
	[Range(0,100)]
	public int 	BallColorFromContainerChance = 25;		// % chance that a ball of a color will spawn a filled container
	
	[Range(0,100)]
	public int 	BallSpawnMultipleChance = 25;			// % chance that a ball spawned will multiply

	/// <summary>
	/// x and y are the lower and upper bounds of the count.
	/// </summary>
	public Vector2 BallSpawnMultipleAmount = new Vector2(2, 4);	// when a ball spawns multiple, the range of spawns
	
	/// <summary>
	/// x and y bound the delay in seconds between each extra ball.
	/// </summary>
	public Vector2 BallSpawnMultipleDelayTime = new Vector2(0, 0.3f);	// time between multiple balls spawning
	
	/// <summary>
	/// x and y bound the gap in seconds before the next spawn.
	/// </summary>
	public Vector2 BallSpawnInterval = new Vector2(0.8f, 1.2f); 		// min and max time allowed between balls spawning in
}
