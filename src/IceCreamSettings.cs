/*
 * Serializable tuning values for an ice-cream game. Each setting comes as a Base value and a
 * MaxDiff value. Following the comments, the Vector2 fields hold a pair of seconds bounding the
 * time between spawns.
 */
using UnityEngine;

[System.Serializable]
public class IceCreamSettings {
	// Spawn Rate (Between Every #Seconds)
	public Vector2 BaseScoopSpawnRate = new Vector2(0.5f, 1.5f);
	public Vector2 MaxDiffScoopSpawnRate = new Vector2(0.25f,0.75f);
	
	// Scoop Settings
	public float BaseScoopGravityFallScale = 0.3f;
	public float MaxDiffScoopGravityFallScale = 1.5f;
	
	// Toppings Spawn Rate (Between Every #Seconds)
	public Vector2 BaseToppingsSpawnRate = new Vector2(6, 12);
	public Vector2 MaxDiffToppingsSpawnRate = new Vector2(3,6);
	
	public float BaseToppingsFallSpeed = 8;
	public float MaxDiffToppingsFallSpeed = 18;
	
	// Lean Break Angle
	public float BaseLeanBreakAngle = 75;
	public float MaxDiffLeanBreakAngle = 60;
	
	public float BaseDragIncAmount = 100;
	public float MaxDiffDragIncAmount = 10;
	
	public float BaseAngularDragIncAmount = 1000;
	public float MaxDiffAngularDragIncAmount = 100;
	
	public float BaseStackMoveTipForce = 25;
	public float MaxDiffStackMoveTipForce = 500;
}
