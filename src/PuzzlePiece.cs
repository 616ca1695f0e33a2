/*
 * Drives a draggable puzzle piece through dragged, dropped and placed states, setting its
 * collider, shadow, scale and sound for each. Drag and drop scales and drop timing come from the
 * PuzzleLocation given to Setup, so Setup must run before OnDragged or OnDropped. On Awake the
 * piece copies its polygon collider shape onto its slot's collider.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Red;

[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(SortingGroup))]
public class PuzzlePiece : MonoBehaviour
{	
	public SpriteRenderer	Image;
	public SpriteRenderer	Shape;
	public SpriteRenderer	Shading;
	public SpriteRenderer	Shadow;

	public PuzzleSlot		Slot;
	public SortingGroup		SortingGrp;
	public Collider2D		ColliderRef;

	[EditorReadOnly] public int					Index;
	[EditorReadOnly] public PuzzlePieceState	State;
	[EditorReadOnly] public Vector3				DroppedPos = Vector3.zero;
	
	PuzzleLocation		_location;
	Red.RedTween.Set	_animate;

	void Awake()
	{
		// Both colliders must be PolygonCollider2D, or a cast gives null. The offset is copied
		// along with the points so the slot's shape sits the same way as the piece's.
		PolygonCollider2D pc  = this.ColliderRef as PolygonCollider2D;
		PolygonCollider2D spc = this.Slot.ColliderRef as PolygonCollider2D;

		//we need to set it via offset for the points.... odd, but only one way to go about it
		spc.offset = pc.offset;
		spc.points = pc.points;
	}

	void OnDestroy()
	{
		this.StopAnimating();
	}

	public void Setup(PuzzleLocation location)
	{
		_location = location;
		// Setup snaps the piece to DroppedPos at the drop scale without a tween.
		this.OnDropped(true, false);
	}

	public void ToggleShadow(bool show)
	{
		this.Shadow.gameObject.SetActive(show);
	}

	public void OnDragged()
	{
		this.State = PuzzlePieceState.Dragged;

		// The collider is disabled while dragged or placed and enabled again only in OnDropped.
		this.ColliderRef.enabled = false;
		StopAnimating();
		ToggleShadow(true);

		// For example, a drag scale of 1.2 enlarges the piece by 20% while it is held; OnPlaced
		// resets the scale to 1 and OnDropped sets the drop scale.
		this.transform.localScale = Vector3.one * _location.PuzzlePieceDragScale;

		Managers.SoundManager.PlaySound(SoundId.General_ObjectPickUp);
	}

	public void OnPlaced()
	{
		this.State = PuzzlePieceState.Placed;

		this.ColliderRef.enabled = false;
		ToggleShadow(false);
		
		this.transform.localScale = Vector3.one;

		Managers.SoundManager.PlaySound(SoundId.General_ObjectDrop);
	}

	public void OnDropped(bool animate = true, bool playSFX = true)
	{
		this.State = PuzzlePieceState.Dropped;
		
		this.ColliderRef.enabled = true;
		ToggleShadow(true);

		this.StopAnimating();
		if(animate)
		{
			// Position and scale are tweened on separate tracks, both using the location's drop
			// time and ease.
			_animate = RedTween.CreateSet("AnimatePiece", null);
			_animate.Track(0).AddMoveTo(this.gameObject, DroppedPos, _location.PuzzlePieceDroppedAnimateTime, _location.PuzzlePieceDroppedAnimateEase);
			_animate.Track(1).AddScaleTo(this.gameObject, _location.PuzzlePieceDropScale, _location.PuzzlePieceDroppedAnimateTime, _location.PuzzlePieceDroppedAnimateEase);
			if (playSFX)
			{
				// The zero-length wait is queued after the scale step, so OnDroppedDone is called
				// when scaling finishes, and only when playSFX is set.
				_animate.Track(1).AddWait(0.0f, OnDroppedDone);
			}
			_animate.Play();
		}
		else
		{
			this.transform.position = DroppedPos;
			this.transform.localScale = Vector3.one * _location.PuzzlePieceDropScale;
		}
	}

	void OnDroppedDone()
	{
	}

	/// <summary>
	/// Clearing the tween lets a new drag or drop start without an older move running; OnPlaced
	/// does not call this.
	/// </summary>
	void StopAnimating()
	{
		if(_animate != null)
		{
			_animate.Kill();
			_animate = null;
		}
	}

}
