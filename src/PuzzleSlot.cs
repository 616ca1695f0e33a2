/*
 * A drop target whose collider shape PuzzlePiece.Awake copies from its piece.
 */
using UnityEngine;

[RequireComponent(typeof(PolygonCollider2D))]
public class PuzzleSlot : MonoBehaviour 
{
	public SpriteRenderer	Outline;
	public Collider2D		ColliderRef;

	[EditorReadOnly]	public int	Index;
}
