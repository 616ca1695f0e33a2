/*
 * Catches a dropped environment object or pet, holds it as its single load, and animates it onto
 * TargetPlatform. InterceptObject links the object both ways, through its intercepted reference
 * and the parent's MyInterceptedObject. After the landing animation, it engages a dragged pet with
 * an engageable parent. NonDragInterceptObject records the object without animation or parent
 * link. ReleaseObject undoes the links and disengages a pet engaged with the parent.
 * ToggleCollider needs Start to have cached the collider.
 */
using System;
using Red;
using UnityEngine;

public class DragIntercept : MonoBehaviour
{
	public bool AcceptPets;

	public EnvObjSize AcceptsObjectsOfSize;

	public Transform TargetPlatform;

	public Transform HopOffTarget;

	public bool HideObjShadow;

	/// <summary>
	/// When set, this intercept belongs to an object, and pet engagement goes through it.
	/// </summary>
	public EnvObject Parent;

	protected BoxCollider _collider;

	protected EnvObject _obj;

	protected bool _isPet;

	protected RedTween.Set _objectAnim;

	public DragIntercept()
	{
	}

	public Vector3 Pos => base.transform.position;

	public bool IsFull => _obj != null;

	public EnvObject Load => _obj;

	public bool IsObjectIntercept => Parent != null;

	private void Start()
	{
		_collider = base.gameObject.GetComponent<BoxCollider>();
	}

	private void Update()
	{
	}

	public void ToggleCollider(bool active)
	{
		// The collider sits on this intercept's own GameObject, so this activates or deactivates
		// the whole intercept.
		_collider.gameObject.SetActive(active);
	}

	public virtual void InterceptObject(EnvObject obj)
	{
		Debug.LogWarning("Interceptor: " + base.gameObject.name + " recieved: " + obj.name);
		_isPet = obj is PetDrag;
		// Engagement is decided now, from the parent's Engageable at intercept time, not when the
		// animation ends.
		bool needEngage = false;
		if (_isPet && Parent != null && Parent.Engageable)
		{
			needEngage = true;
		}
		obj.Setintercepted(this);
		_obj = obj;
		if (Parent != null)
		{
			Parent.MyInterceptedObject = obj;
		}
		InterceptAnimation(delegate
		{
			if (_isPet && needEngage)
			{
				PetDrag dragPet = obj as PetDrag;
				bool playerInitiated = true;
				// Runs only after the landing animation finishes.
				Parent.Engage(dragPet.Pet, playerInitiated);
			}
		});
	}

	public virtual void NonDragInterceptObject(EnvObject obj)
	{
		Debug.LogWarning("Non-Drag Interceptor: " + base.gameObject.name + " recieved: " + obj.name);
		_obj = obj;
		_isPet = obj is PetDrag;
		obj.Setintercepted(this);
	}

	public virtual void ReleaseObject()
	{
		if (!(_obj == null))
		{
			_obj.Setintercepted(null);
			if (_isPet)
			{
				PetDrag petDrag = _obj as PetDrag;
				// Only a pet engaged with this parent is disengaged; one engaged elsewhere is left
				// alone.
				if (Parent != null && petDrag.Pet.EngagedWithObject == Parent)
				{
					bool playerInitiated = true;
					Parent.Disengage(petDrag.Pet, playerInitiated, null);
				}
			}
			if (Parent != null)
			{
				Parent.MyInterceptedObject = null;
			}
			_obj = null;
		}
	}

	protected virtual void InterceptAnimation(Action endAction = null)
	{
		_objectAnim = RedTween.CreateSet("intercept", null);
		// Track 0 lifts the object by 0.35 in 0.15 s, then moves it onto the platform in 0.2 s.
		// Track 3 refreshes sprite order for 0.25 s. Track 4 stretches it to 1.25 height, squashes
		// it to 0.8, and settles it at 1.
		_objectAnim.Track(0, trackWait: true).AddMoveBy(_obj.MoveTarget, new Vector3(0f, 0.35f, 0f), 0.15f, EaseType.EaseOutQuint);
		_objectAnim.Track(0, trackWait: true).AddMoveTo(_obj.MoveTarget, TargetPlatform.position, 0.2f, EaseType.EaseInQuint);
		if (_isPet)
		{
			// Both rotations are captured once, so the slerp runs between fixed ends. The null
			// checks stop it if the object is released mid-animation.
			Quaternion originalRot = _obj.MoveTarget.transform.rotation;
			Quaternion targetRot = TargetPlatform.rotation;
			_objectAnim.Track(2, trackWait: true).AddStepFunction(delegate(float value)
			{
				if (_obj != null && _obj.MoveTarget != null)
				{
					_obj.MoveTarget.transform.rotation = Quaternion.Slerp(originalRot, targetRot, value);
				}
			}, 0.35f, EaseType.EaseInQuint);
		}
		_objectAnim.Track(3, trackWait: true).AddStepFunction(UpdateObjectAdjustment, 0.25f, EaseType.EaseInQuint);
		_objectAnim.Track(4, trackWait: true).AddScaleTo(_obj.MoveTarget, new Vector3(1f, 1.25f, 1f), 0.3f, EaseType.EaseInOutQuad);
		_objectAnim.Track(4, trackWait: true).AddScaleTo(_obj.MoveTarget, new Vector3(1f, 0.8f, 1f), 0.1f, EaseType.EaseInOutQuad);
		_objectAnim.Track(4, trackWait: true).AddScaleTo(_obj.MoveTarget, new Vector3(1f, 1f, 1f), 0.1f, EaseType.EaseInOutQuad);
		_objectAnim.SetEndAction(delegate
		{
			// Cleared before the callback, so _objectAnim is already null when engagement runs.
			_objectAnim = null;
			if (endAction != null)
			{
				endAction();
			}
		});
		_objectAnim.Play();
	}

	protected void UpdateObjectAdjustment(float val)
	{
		// Null after release, which stops sprite-order updates.
		if (_obj != null)
		{
			_obj.UpdateSpriteOrder();
		}
	}
}
