/*
 * Places, selects, moves, scales, rotates, removes and saves stickers on a coloring page. New
 * stickers come from SelectSticker signals or from saved data. Each sticker is cloned from a
 * hidden template under StickersContainer and tracked in _stickers. Touch callbacks drive an
 * EnumStates machine: a press on a sticker's core enters Moving, a press on the current sticker's
 * handle enters Scaling, two fingers enter Pinching, and a release returns to Active, or to Rest
 * when nothing is selected. Initialize must run first, and Activate caches the canvas rect that
 * dragging uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Red;

public class StickerSurface : BaseSurface, ISurfaceInputHandler
{
	/// <summary>
	/// Rest means no sticker is selected. Active means one is selected. Moving, Scaling and
	/// Pinching last from a press or pinch start until its release.
	/// </summary>
	public enum State
	{
		Rest, Active, Moving, Scaling, Pinching
	}
	private EnumStates<State> _state;

	/// <summary>
	/// When true, a press tries every sticker, and a press that hits none deselects. When false,
	/// only the already selected sticker reacts to presses.
	/// </summary>
	public bool KeepStickersSelectable;
	public GameObject _template;

	public RectTransform StickersContainer;
	public RectTransform CanvasMask;
	public RectTransform ColoringSurface;
	public Camera MainCamera;
	public GameObject Cover;
	public float StickerStartSize;
	public Image PageImage;

	/// <summary>
	/// The inventory item used for the next placement. It is not cleared on deselect, so AddSticker
	/// keeps using it.
	/// </summary>
	private StickerItem _selectedSticker;

	/// <summary>
	/// The touch in the grabbed sticker's local space, written on each hit test and subtracted
	/// while moving so the sticker keeps its offset from the finger.
	/// </summary>
	private Vector2 _localOffset;
	/// <summary>
	/// The CanvasMask rect captured in Activate. MoveStickerController shifts touch points by half
	/// its size.
	/// </summary>
	private Rect _canvasBounds;

	private List<Sticker> _stickers = new List<Sticker>();

	/// <summary>
	/// The on-canvas sticker with visible controls, and the target of every move, scale, pinch and
	/// remove.
	/// </summary>
	private Sticker _currentSticker;
	/// <summary>
	/// The last sticker to be deselected. HandleReselectSticker and DrawSticker each consume it and
	/// clear it.
	/// </summary>
	private Sticker _toDraw;

	/// <summary>
	/// The running handle snap tween. A new snap kills it first, and its end action resets it to
	/// null.
	/// </summary>
	private RedTween.Set _handleAnim;

	/// <summary>
	/// The press point in the sticker's local space at transform start. Drag scaling and rotation
	/// are measured against it.
	/// </summary>
	private Vector2 _startDrag;
	/// <summary>
	/// Size and z angle at the start of a move, scale or pinch. The drag and pinch paths share
	/// them, so each start overwrites them.
	/// </summary>
	private Vector2 _startSize;
	private float _startAngle;

	/// <summary>
	/// Finger positions and their angle from screen up at pinch start; the baseline for zoom ratio
	/// and rotation.
	/// </summary>
	private Vector3 _pinch1;
	private Vector3 _pinch2;
	private float _pinchAngle;
	
	public State SurfaceState
	{
		get { return _state.CurrentState; }
	}

	public bool HasStickers
	{
		get { return _stickers.Count > 0; }
	}

	/// <summary>
	/// Must run before any input arrives, because every callback uses the state machine created
	/// here. It starts in Rest and subscribes to the selection and removal signals.
	/// </summary>
	public override void Initialize (SurfaceManager manager)
	{
		base.Initialize (manager);

		_template.gameObject.SetActive (false);
		Cover.SetActive (false);

		_state = new EnumStates<State>("StickerSurface");
		_state.CreateStates (EnumUtils.GetEnumArray<State>());
		_state.Begin (State.Rest);

		Signal.AddListener<StickerItem, Vector2>( SignalType.SelectSticker, HandleSelectSticker, true);
		Signal.AddListener( SignalType.RemoveActiveSticker, HandleRemoveSticker, true);
	}

	/// <summary>
	/// Unsubscribes the same two signals, then deactivates, which deselects any current sticker.
	/// </summary>
	public override void Terminate ()
	{
		Signal.RemoveListener<StickerItem, Vector2>( SignalType.SelectSticker, HandleSelectSticker);
		Signal.RemoveListener( SignalType.RemoveActiveSticker, HandleRemoveSticker);

		Deactivate ();
	}

	public override void SurfaceSetup ()
	{
		base.SurfaceSetup ();
		SurfaceInputHandler = this;
	}

	private void Update()
	{
	}

	public override void Activate ()
	{
		if (_active)
			return;

		// Cached once per activation; a mask resized while active is only picked up by the next
		// Activate.
		_canvasBounds = CanvasMask.rect;
		
		Debug.Log ("Activating Sticker Surface. ");
		_active = true;
	}

	public override void Deactivate ()
	{
		if (!_active)
			return;
		
		Debug.Log ("Deactivating Sticker Surface.");
		// Hides the current sticker's controls and keeps it in _toDraw before the surface goes
		// inactive.
		DeselectSticker ();

		_active = false;
	}

	public void SetPageImage( Texture2D tex)
	{
		// Covers the whole texture, with the pivot at its center.
		var texSprite = Sprite.Create( tex, new Rect(Vector2.zero, new Vector2(tex.width, tex.height)), new Vector2(0.5f, 0.5f));
		PageImage.sprite = texSprite;
	}

	/// <summary>
	/// Deselects first, so the previous sticker lands in _toDraw, then places a new sticker for the
	/// signalled item.
	/// </summary>
	public void HandleSelectSticker( StickerItem sticker, Vector2 pos)
	{
		_selectedSticker = sticker;

		// Drag Out
		if (sticker.DragOut)
		{
			Debug.Log ("STICKER SURFACE: --- Sticker Drop: " + sticker.Name);

			DeselectSticker ();
			_selectedSticker = sticker;
			// The drop point and the item's DragOffset keep the sticker where it was released.
			AddSticker ( pos, sticker.DragOffset) ;
		}
		// Tap In
		else
		{
			Debug.Log ("STICKER SURFACE: --- Sticker Auto Place: " + sticker.Name);

			DeselectSticker ();
			_selectedSticker = sticker;
			// A tapped item goes to a fixed screen point, centered across and three quarters up;
			// on a 1080x1920 screen that is (540, 1440).
			Vector2 position = new Vector2( Screen.width * 0.5f , Screen.height * 0.75f);
			AddSticker ( position);
		}
	}

	/// <summary>
	/// Does nothing if no sticker has been deselected since the last draw or reselect.
	/// </summary>
	public void HandleReselectSticker()
	{
		if (_toDraw == null)
		{
			Debug.Log ("There was no previously selected sticker.");
			return;
		}

		SelectSticker( _toDraw);
		_toDraw = null;
	}

	public Sticker AddSticker( Vector3 position, Vector2 offset = new Vector2())
	{
		// Nothing is placed, and null is returned, until an item has been chosen.
		if (_selectedSticker == null)
		{
			Debug.Log ("No sticker is currently selected.");
			return null;
		}

		Vector3 touchLocalPos;
		RectTransformUtility.ScreenPointToWorldPointInRectangle (CanvasMask, position, MainCamera, out touchLocalPos );

		// The offset is in sticker-size units. With StickerStartSize 200, an offset of (0.5,
		// -0.25) shifts the sticker by (-100, 50).
		var offsetVector = offset * StickerStartSize;
		touchLocalPos -= (Vector3)offsetVector;

		var newStickerObj = GameObject.Instantiate (_template, StickersContainer);
		newStickerObj.name = _selectedSticker.Name;
		newStickerObj.SetActive (true);
		var newSticker = newStickerObj.GetComponent<Sticker> ();
		// Each placed sticker gets a fresh GUID, which save data uses to find it again after
		// loading.
		newSticker.InitSticker ( _selectedSticker, GenerateStickerGuid(), StickerStartSize);
		newSticker.StickerRect.anchoredPosition = touchLocalPos;

		_stickers.Add (newSticker);
		_currentSticker = newSticker;

		Debug.Log ("Placed Sticker At: " + touchLocalPos);
		// The new sticker becomes current and the state becomes Active before PlacedSticker is
		// sent.
		_state.SetState (State.Active);

		Signal.Send<Sticker>( SignalType.PlacedSticker, newSticker);

		return newSticker;
	}

	/// <summary>
	/// Affects only the current sticker: its controls hide, it becomes the _toDraw candidate, and
	/// the state returns to Rest.
	/// </summary>
	public void DeselectSticker()
	{
		if (_currentSticker == null)
			return;

		_currentSticker.StickerControls.SetActive (false);
		_toDraw = _currentSticker;
		_currentSticker = null;

		_state.SetState (State.Rest);
	}

	/// <summary>
	/// Sends the last deselected sticker once with DrawSticker, then forgets it, so a second call
	/// does nothing.
	/// </summary>
	public void DrawSticker()
	{
		if (_toDraw == null)
			return;

		Debug.LogWarning("Drawing Sticker: "+ _toDraw.name);
		Signal.Send ( SignalType.DrawSticker, _toDraw);

		_toDraw = null;
	}

	public void DeselectSticker(Sticker s)
	{
		if( s == _currentSticker)
			DeselectSticker();
	}

	/// <summary>
	/// Does not deselect the previous sticker. SelectStickerContainingPosition calls
	/// DeselectSticker first so that only one sticker shows controls.
	/// </summary>
	public void SelectSticker( Sticker s)
	{
		Debug.Log("Selecting Sticker: " + s.gameObject.name);
		_currentSticker = s;
		_currentSticker.StickerControls.SetActive (true);

		_state.SetState (State.Active);
	}

	public void HandleRemoveSticker()
	{
		if (_currentSticker == null)
			return;

		// Sent before RemoveSticker, while the sticker is still in the list.
		Signal.Send (SignalType.RemovedSticker, _currentSticker);

		RemoveSticker (_currentSticker);
	}

	/// <summary>
	/// Removing a sticker that is not current leaves the selection and the state as they are.
	/// </summary>
	public void RemoveSticker( Sticker s)
	{
		_stickers.Remove (s);
		GameObject.Destroy( s.gameObject ) ;

		if( _currentSticker == s)
		{
			_currentSticker = null;
			_state.SetState (State.Rest);
		}
	}

	public void BringStickerToFront(Sticker s)
	{
		if (s != null)
			s.StickerRect.SetAsLastSibling ();		
	}

	/// <summary>
	/// Rebuilds a saved sticker without selecting it or sending PlacedSticker. The item comes from
	/// line art when the current location is CreateAPage, and from stickers otherwise. An unknown
	/// id returns quietly.
	/// </summary>
	public void CreateStickerInPlace( string stickerItemID, string guid, Vector2 pos, Vector3 eulerAngles, Vector2 scale, int orderIndex)
	{
		StickerItem stickerItem = null;

		if (Managers.LocationManager.CurrentLocation.Name == "CreateAPage")
		{
			stickerItem = Managers.Inventory.GetItem<StickerItem> ( InvType.LineArt, stickerItemID, false);
		}
		else
		{
			stickerItem = Managers.Inventory.GetItem<StickerItem> ( InvType.Sticker, stickerItemID, false);
		}

		if (stickerItem == null)
		{
			return;
		}

		var newStickerObj = GameObject.Instantiate (_template, StickersContainer);
		newStickerObj.name = stickerItem.Name;
		newStickerObj.SetActive (true);
		var newSticker = newStickerObj.GetComponent<Sticker> ();
		// The saved width is the initial size; SetStickerTransform then applies the full saved
		// transform.
		newSticker.InitSticker ( stickerItem, guid, scale.x);
		newSticker.StickerControls.SetActive (false);
		SetStickerTransform ( newSticker, pos, eulerAngles, scale);
		// The sibling index is set while other stickers may still be missing; Deserialize sets it
		// again once all are placed.
		SetStickerOrderIndex ( newSticker, orderIndex);

		_stickers.Add (newSticker);
	}

	/// <summary>
	/// Linear search in placement order; returns the first match, or null.
	/// </summary>
	public Sticker FindStickerByGuid( string guid)
	{
		for (int i = 0; i < _stickers.Count; i++) 
		{
			if (_stickers [i].StickerGuid == guid)
				return _stickers [i];
		}
			
		return null;
	}

	public void GetStickerTransform( Sticker sticker, out Vector2 pos, out Vector3 eulerAngles, out Vector2 scale)
	{
		pos = sticker.StickerRect.anchoredPosition;
		eulerAngles = sticker.StickerRot.localEulerAngles;
		// Scale is the rect's sizeDelta, so saved sizes are UI units, not factors.
		scale = sticker.StickerRect.sizeDelta;
	}

	public void SetStickerTransform( Sticker sticker, Vector2 pos, Vector3 eulerAngles, Vector2 scale)
	{
		sticker.StickerRect.anchoredPosition = pos;
		// Rotation goes on StickerRot, while position and size go on StickerRect, matching the
		// fields GetStickerTransform reads.
		sticker.StickerRot.localEulerAngles = eulerAngles;
		sticker.SetScale (scale);
	}

	// Sticker translate/scale/rotate

	private void StickerTransformStart( Sticker sticker, Vector2 localPoint)
	{
		// The signal carries the given sticker, but the baselines are read from _currentSticker,
		// so callers select the sticker first.
		Signal.Send (SignalType.TransformStickerStart, sticker);
		
		_startDrag = localPoint;
		_startSize = _currentSticker.StickerRect.sizeDelta;
		_startAngle = _currentSticker.StickerRot.localEulerAngles.z;
	}

	private void MoveStickerController(Vector2 position)
	{
		Vector2 touchMoveLocalPoint = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle (CanvasMask, position, MainCamera, out touchMoveLocalPoint);
		
		// Shifts the mask-local touch by half the mask size and removes the grab offset. For
		// example, touch (100, 50) in an 800x600 mask with offset (10, -20) gives (100-400-10,
		// 50+300+20) = (-310, 370).
		float canvasOriginX = touchMoveLocalPoint.x - _canvasBounds.size.x * 0.5f - _localOffset.x ;
		float canvasOriginY = touchMoveLocalPoint.y + _canvasBounds.size.y * 0.5f - _localOffset.y ;

		Vector2 localPointInCanvas = new Vector2 (canvasOriginX, canvasOriginY);
		_currentSticker.StickerRect.anchoredPosition = localPointInCanvas;
	}

	private void StickerTransformUpdate(Vector3 position)
	{
		Vector2 touchMoveLocalPoint = Vector2.zero;
		// Reading the touch in the sticker's own space measures scale and rotation from its pivot.
		RectTransformUtility.ScreenPointToLocalPointInRectangle (_currentSticker.StickerRect, position, MainCamera, out touchMoveLocalPoint);

//		scale
		Vector2 newSize = CalculateStickerScale ( position, touchMoveLocalPoint);
		_currentSticker.SetScale (newSize);
		
		//rotate
		float angle = Vector2.Angle(_startDrag, touchMoveLocalPoint);

		// Vector2.Angle is unsigned (0 to 180), so the sign of the cross product picks the side: a
		// clockwise turn, or no turn, becomes 360 minus the angle. For start (1, 0) and current
		// (0, -1), angle 90 with cross -1 gives 270.
		float cross = Vector3.Cross(_startDrag, touchMoveLocalPoint).z;
		
		if ( cross <= 0 )
			angle = 360f - angle;
			
		// The angle is added to the start angle, not the current one, so repeated updates don't
		// accumulate.
		Vector3 relativeAngle = new Vector3 (0f, 0f, _startAngle + angle );
		_currentSticker.StickerRot.localEulerAngles = relativeAngle;
	}

	/// <summary>
	/// Pinch path: the start size times the zoom, with the shorter side held at 70 or more and the
	/// aspect kept. A 100x50 start at zoom 0.5 gives 50x25, which is raised to 140x70.
	/// </summary>
	public void StickerTransformUpdate (float zoom, float rotation)
	{
		float finalX = _startSize.x * zoom;
		float finalY = _startSize.y * zoom;

		Vector2 final = new Vector2 (finalX, finalY);

		float minSize = 70;

		if (finalX >= finalY && finalY < minSize )
			final = new Vector2 ( minSize / finalY * finalX, minSize);
		else if (finalX < finalY && finalX < minSize )
			final = new Vector2 ( minSize , minSize / finalX * finalY);

		_currentSticker.SetScale (final);

		_currentSticker.StickerRot.localEulerAngles = new Vector3 (0f, 0f, _startAngle + rotation);
	}


	private Vector2 CalculateStickerScale ( Vector2 touchPoint, Vector2 currentPoint)
	{
		// Calculate a signed magnitude along the diagonal
		float startDistance = Vector2.Distance (Vector2.zero, _startDrag);
		// Both sides grow by the same amount: the change in the touch's distance from the pivot,
		// times the square root of two. From 200x100, moving 10 units outward gives about 214x114.
		float currDistance = Vector2.Distance (Vector2.zero, currentPoint);
		
		float distanceChange = currDistance - startDistance;
		
		float diagonalDistance = Mathf.Sqrt(( distanceChange * distanceChange ) * 2);
		float signedDistance = diagonalDistance * (distanceChange > 0 ? 1 : -1);
		
		// Final Sizes
		float finalX = _startSize.x + signedDistance;
		float finalY = _startSize.y + signedDistance;
		
		Vector2 final = new Vector2 (finalX, finalY);

		// Min size constraint
		float minSize = 80;

		// Max size contraint
		float maxSize = 800;

		// Clamps keep the aspect: the short side is at least 80 and the long side at most 800. For
		// example, 150x60 becomes 200x80. When a side is zero or below, the start aspect is used
		// instead.
		if (finalX >= finalY && finalY < minSize )
			final = new Vector2 ( minSize * (finalY > 0 ? finalX / finalY : _startSize.x / _startSize.y), minSize);
		else if (finalX < finalY && finalX < minSize )
			final = new Vector2 ( minSize , minSize * (finalX > 0 ? finalY / finalX : _startSize.y / _startSize.x));
		else if (finalY >= finalX && finalY > maxSize)
			final = new Vector2 ( maxSize / finalY * finalX, maxSize);
		else if (finalY < finalX && finalX > maxSize )
			final = new Vector2 ( maxSize , maxSize / finalX * finalY);

		return final;
	}

	/// <summary>
	/// Tweens the handle container over 0.12 s toward the nearest of 45, 135, 225 or 315 degrees;
	/// the end action then sets its world z to -45.
	/// </summary>
	private void StickerTransformEnd()
	{
		if (_handleAnim != null)	
			_handleAnim.Kill ();

		// For world z 80: (80+45) % 90 = 35, and 90 - 35 = 55. That is over 45, so it becomes -35,
		// giving a target of 45.
		float closestRotation = (90f - (_currentSticker.HandleContainer.eulerAngles.z + 45f) % 90f );

		if ( closestRotation > 45) closestRotation -= 90;

		float newAngle = _currentSticker.HandleContainer.localEulerAngles.z + closestRotation;
		
		_handleAnim = RedTween.CreateSet("Anim");
		// Captured so the end action acts on the sticker that was animated, even if another
		// becomes current meanwhile.
		var animSticker = _currentSticker;
		
		_handleAnim.Track( 0, true).AddLocalRotateTo ( _currentSticker.HandleContainer.gameObject, new Vector3(0f,0f,newAngle), 0.12f, EaseType.EaseOutCubic);
		
		_handleAnim.SetEndAction(()=>
		{
			animSticker.HandleContainer.eulerAngles = new Vector3(0f,0f, -45f);
			_handleAnim = null;	
		});
		
		_handleAnim.Play ();
	}

	private void StickerTranslateEnd( Sticker sticker)
	{
		// OnUp and OnPinchEnd send this when a move, scale or pinch finishes.
		Signal.Send (SignalType.TransformStickerEnd, sticker);
	}

	public int GetStickerOrderIndex( Sticker sticker)
	{
		// The sibling index counts every child of StickersContainer.
		return sticker.StickerRect.GetSiblingIndex ();
	}

	public void SetStickerOrderIndex( Sticker sticker, int orderIndex)
	{
		sticker.StickerRect.SetSiblingIndex (orderIndex);
	}
	
	// ISurfaceInputHandler
	public void OnDown( Vector3 position)
	{
		if ( ! _active)		return;

		// With a sticker selected, a press outside the container deselects, a press on that
		// sticker's core starts a move, and a press on its handle starts scaling.
		if ( _state.Is ( State.Active) && _currentSticker != null )
		{
			if ( !RectTransformUtility.RectangleContainsScreenPoint (StickersContainer, position, MainCamera))
			{
				DeselectSticker ();
				return;
			}
			else if (CheckSelectSticker ( _currentSticker, position))
			{
				return;
			}
			else
			{
				Vector2 touchLocalPos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle (_currentSticker.StickerRect, position, MainCamera, out touchLocalPos);

				if (_currentSticker.IsPointInHandle (touchLocalPos))
				{
					StickerTransformStart( _currentSticker, touchLocalPos);
					_state.SetState( State.Scaling);
					return;
				}
			}
		}

		if (KeepStickersSelectable)
		{
			// Stickers are tested from the most recently added back; the first hit is selected and
			// starts moving.
			for (int i = _stickers.Count - 1; i >= 0; i--)
			{
				if (CheckSelectSticker (_stickers [i], position))
					return;
			}
		}


		// Reached only when nothing was hit. With KeepStickersSelectable false, an empty press
		// inside the container keeps the selection.
		if (KeepStickersSelectable)
		{
			DeselectSticker ();
		}
	}

	private bool CheckSelectSticker( Sticker s, Vector3 position)
	{
		Vector2 touchLocalPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle (s.StickerRect, position, MainCamera, out touchLocalPos);
		

		// This call makes s the current sticker and sets Active. Moving then overrides that state,
		// and StickerTransformStart reads its baselines from the now current s.
		if ( SelectStickerContainingPosition (position, s))
		{
			_state.SetState ( State.Moving);
			StickerTransformStart( s, touchLocalPos);
			return true;
		}

		return false;
	}

	public void OnUp( Vector3 position)
	{
		if ( ! _active)		return;

		// A release with nothing selected just returns to Rest.
		if (_currentSticker == null)
		{
			_state.SetState ( State.Rest);
			return;
		}

		// Only a scale release snaps the handle, but both moves and scales send
		// TransformStickerEnd before the state settles at Active.
		if ( _state.Is ( State.Scaling))
			StickerTransformEnd();

		if( _state.Is ( State.Moving) || _state.Is( State.Scaling))
			StickerTranslateEnd( _currentSticker);

		_state.SetState ( State.Active);
	}

	public void OnUpdate(Vector3 position)
	{
	}

	public void OnDragUpdate(Vector3 position, Vector3 delta)
	{
		if ( ! _active)		return;

		// Drags move the sticker in Moving and scale and rotate it in Scaling; other states ignore
		// them.
		if ( _state.Is ( State.Moving))
		{
			MoveStickerController (position);
		}
		else if ( _state.Is( State.Scaling))
		{
			StickerTransformUpdate(position);
		}
	}

	public void OnDragStart(Vector3 position)
	{
		if ( ! _active)		return;
	}

	public void OnDragEnd(Vector3 position)
	{
		if ( ! _active)		return;
	}
	
	public void OnPinchStart( Vector3 firstPosition, Vector3 secondPosition)
	{
		// Needs only a current sticker. It runs whether or not the surface is active, and it
		// overwrites the start size and angle shared with dragging.
		if ( _currentSticker == null)
			return;

		_pinch1 = firstPosition;
		_pinch2 = secondPosition;
		
		Vector3 diff = secondPosition - firstPosition;
		_pinchAngle = Vector2.Angle ( new Vector2(0f,1f), diff); 

		// Makes the angle 0 to 360 by the cross product sign, as in drag rotation. Fingers side by
		// side, left to right, give 90, which turns into 270.
		if ( Vector3.Cross ( new Vector2(0f,1f), diff).z <= 0 )
		{
			_pinchAngle = 360f - _pinchAngle;
		}

		Signal.Send (SignalType.TransformStickerStart, _currentSticker);

		_startSize = _currentSticker.StickerRect.sizeDelta;
		_startAngle = _currentSticker.StickerRot.localEulerAngles.z;	
		
		_state.SetState ( State.Pinching);
		Debug.Log ("Sticker Start Angle is: " + _startAngle);
		
		Debug.LogWarning("PinchStart on Stickers - PinchAngle: " + _pinchAngle);
	}
	
	public void OnPinchUpdate (Vector3 firstPosition, Vector3 secondPosition)
	{
		if( !_state.Is ( State.Pinching) )
			return;

		Vector3 initDiff = _pinch2 - _pinch1;
		Vector3 nowDiff = secondPosition - firstPosition;

		// The ratio of the current finger distance to the starting one; fingers twice as far apart
		// give 2.
		float zoom = nowDiff.magnitude / initDiff.magnitude;

		float angle = Vector2.Angle ( new Vector2(0f,1f), nowDiff);

		if ( Vector3.Cross ( new Vector2(0f,1f), nowDiff).z <= 0 )
		{
			angle = 360f - angle;
		}

		// Relative to the starting finger angle; StickerTransformUpdate adds it to the sticker's
		// start angle.
		float rotation = angle - _pinchAngle;

		StickerTransformUpdate ( zoom, rotation);

	}

	public void OnPinchEnd (Vector3 firstPosition, Vector3 secondPosition)
	{
		Debug.LogWarning("PinchEnd on Stickers");

		// A pinch end without a matching pinch start is ignored.
		if( !_state.Is ( State.Pinching) )
			return;

		_state.SetState ( State.Active);

		StickerTransformEnd ();
		StickerTranslateEnd ( _currentSticker);
	}

	// Utility methods

	private bool SelectStickerContainingPosition( Vector2 touch, Sticker s)
	{		
		_localOffset = Vector2.zero;
		// Stores the touch for MoveStickerController. Only a hit on the sticker's core selects it,
		// and the previous sticker is deselected first.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(s.StickerRect, touch, MainCamera, out _localOffset);
		
		if ( s.IsPointInCore((Vector3) _localOffset ))
		{
			DeselectSticker ();
			SelectSticker (s);
			return true;
		}

		return false;
	}

	private string GenerateStickerGuid()
	{
		return Guid.NewGuid().ToString();
	}

	public void RefreshColoringPage()
	{
		// Deselecting first clears _currentSticker before every sticker object is destroyed and
		// the list is emptied.
		DeselectSticker ();

		for (int i = 0; i < _stickers.Count; i++) 
		{
			Destroy ( _stickers [i].gameObject);
		}

		_stickers.Clear ();
	}
	
	//////////////////////////////////
	/// Save/Load
	//////////////////////////////////
	public IEnumerator Serialize(ColoringSaveData data)
	{
		// Replaces any earlier list in data with one entry per sticker, in placement order,
		// holding the item id, GUID, position, rotation, size and sibling index.
		data.Stickers = new List<StickerInstance> ( _stickers.Count);

		foreach (var sticker in _stickers)
		{
			var instance = new StickerInstance( );
			instance.StickerItemId = sticker.StickerItem.Id;
			instance.StickerGuid = sticker.StickerGuid;
			GetStickerTransform( sticker, out instance.Pos, out instance.EulerAngles, out instance.Scale);
			instance.OrderIndex = GetStickerOrderIndex( sticker);
			data.Stickers.Add(instance);
		}
		
		yield return null;
	}
	
	public IEnumerator Deserialize(ColoringSaveData data)
	{
		// Rebuilt in saved list order. Items missing from the inventory are skipped, and their
		// GUID lookups below return null.
		foreach( StickerInstance stickerInstance in data.Stickers)
		{
			CreateStickerInPlace ( stickerInstance.StickerItemId, stickerInstance.StickerGuid,
				stickerInstance.Pos, stickerInstance.EulerAngles, stickerInstance.Scale, stickerInstance.OrderIndex);
		}

		// Sorts a copy, leaving data.Stickers untouched. Setting the lowest index first means
		// that, with saved indexes 0, 1 and 2, the stickers end bottom to top in that order
		// whatever order they were created in.
		var ordered = new List<StickerInstance> ( data.Stickers);
		ordered.Sort ( (a, b) => a.OrderIndex.CompareTo (b.OrderIndex));
		foreach( StickerInstance stickerInstance in ordered)
		{
			var placed = FindStickerByGuid ( stickerInstance.StickerGuid);
			if (placed != null)
				SetStickerOrderIndex ( placed, stickerInstance.OrderIndex);
		}

		yield return null;
	}
}
