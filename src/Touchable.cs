/*
 * Input target that turns a tap or touch into a UnityEvent carrying itself, optionally shaking the
 * camera, bouncing an object and playing a sound. When dragging is allowed, it also forwards drag
 * start, move and end as Vector3 events. ActOnTouch picks the one input kind that activates it:
 * Tap is ignored when it is set, Touch when it is not. Activation stores the touch position and
 * type for listeners to read through TouchPosition and ActivatedBy.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Red;

/// <summary>
/// Concrete serializable subclasses so listeners can be assigned in the inspector.
/// </summary>
[Serializable]
public class MyTouchableEvent : UnityEvent<Touchable> { }

[Serializable]
public class MyStartDragEvent : UnityEvent<Vector3> { }

[Serializable]
public class MyDragEvent : UnityEvent<Vector3, Vector3> { }

public class Touchable : MonoBehaviour
{
    public enum ActivateType
    {
        Tap,
        Touch,
        Swipe
    }

    public string Tag;
    public int Id;
    public bool ActOnTouch;
    public bool AllowDrag;

    public MyTouchableEvent Action;
    public MyStartDragEvent OnStartDrag;
    public MyDragEvent OnDrag;
    public MyStartDragEvent OnEndDrag;

    public CameraShakeUtil ShakeComponent;
    public bool Shake;

    public bool Bounce;
    public GameObject BounceObj;

    public SoundId ActivateSound;

    /// <summary>
    /// Taken in Start from the current habitat location's environment; it stays null elsewhere.
    /// </summary>
    protected EnvironmentMap _map;

    private Vector3 _position;
    private ActivateType _type;
    private Vector3 _bounceScale;
    /// <summary>
    /// Number of bounces in progress; while above zero, new bounces reuse the stored resting scale.
    /// </summary>
    private int _bounceCount;

    public Vector3 TouchPosition
    {
        get { return _position; }
    }

    public ActivateType ActivatedBy
    {
        get { return _type; }
    }

	// Use this for initialization
	protected virtual void Start ()
    {
        if (Managers.LocationManager != null)
        {
            HabitatLocation loc = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();

            if (loc != null)
            {
                _map = loc.Env;
            }
        }
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        RedTween.KillTweensWithTag("bounce");
    }

    public virtual void Tap(Vector3 position, Vector3 hitPoint)
    {
        if (ActOnTouch)
            return;

        ActivateInternal(position, hitPoint, ActivateType.Tap);
    }

    public virtual void Touch(Vector3 position, Vector3 hitPoint)
    {
        if (!ActOnTouch)
            return;

        ActivateInternal(position, hitPoint, ActivateType.Touch);
    }

    public virtual void StartDrag(Vector3 position)
    {
        if (!AllowDrag)
            return;

        OnStartDrag.Invoke(position);
    }

    public virtual void Drag(Vector3 position, Vector3 delta)
    {
        if (!AllowDrag)
            return;

        OnDrag.Invoke(position, delta);
    }

    public virtual void EndDrag(Vector3 position)
    {
        if (!AllowDrag)
            return;

        OnEndDrag.Invoke(position);
    }

    private void ActivateInternal(Vector3 position, Vector3 hitPoint, ActivateType type)
    {
        if (Shake && ShakeComponent != null)
        {
            ShakeComponent.Shake();
        }

        if (Bounce && BounceObj != null)
        {
            // Scales are relative to the scale before the first running bounce, so a tap during
            // a bounce returns to the same resting scale.
            if (_bounceCount <= 0)
            {
                _bounceScale = BounceObj.transform.localScale;
                _bounceCount = 0;
            }
            _bounceCount++;
            Vector3 scale = _bounceScale;

            RedTween.Set set = RedTween.CreateSet("bounce");
            // Activate fires from the first squash's end callback rather than at once.
            set.Track().AddScaleTo(BounceObj, scale * 0.75f, 0.05f, EaseType.EaseOutQuad, 
                ()=>
            {
                Activate(position, hitPoint, type);
            });
            // With a resting scale of 1, the object goes to 0.75, 1.2, 0.9 and back to 1.
            set.Track().AddScaleTo(BounceObj, scale * 1.2f, 0.15f, EaseType.EaseOutQuad);
            set.Track().AddScaleTo(BounceObj, scale * 0.9f, 0.1f, EaseType.EaseOutQuad);
            set.Track().AddScaleTo(BounceObj, scale * 1f, 0.05f, EaseType.EaseOutQuad,
                ()=>
            {
                // The count drops only when the last step ends.
                _bounceCount--;
            });
            set.Play();
        }
        else
        {
            Activate(position, hitPoint, type);
        }

        // The sound plays on activation even when Activate is deferred by the bounce.
        if (ActivateSound != SoundId.Unkknown)
        {
            PlayActivateSound();
        }
    }

    protected virtual void Activate(Vector3 position, Vector3 hitPoint, ActivateType type)
    {
        // With no event assigned, position and type are not stored.
        if (Action == null)
            return;

        _position = position;
        _type = type;
        Action.Invoke(this);
    }

    protected virtual void PlayActivateSound()
    {
        Managers.SoundManager.PlaySound(ActivateSound, null, transform.position);
    }

    // Returns the data of this instance
    public virtual HabitatTouchableData GetTouchableData()
    {
        // The base data carries an empty setting string; subclasses can override to save their
        // own.
        return new HabitatTouchableData(Tag, string.Empty);
    }

    // Called after the object is loaded, to set its settings from the save
    public virtual void ApplySaveSettings( string settings )
    {
    }
}
