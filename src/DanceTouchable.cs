/*
 * Base for scene props that toggle on and off when tapped and turn to face the pointer while
 * dragged. Start records the prop's scale and up direction, works out where its facing direction
 * meets DragPlane as a screen position, then toggles the prop on. Drags are tracked as an offset
 * from the previous drag's end point, kept within the screen, and mapped onto DragPlane so
 * MoveObject can LookAt the result. Toggle plays squash tweens that are built on first use and
 * that subclasses extend.
 */
using JetBrains.Annotations;
using Red;
using UnityEngine;

public class DanceTouchable : MonoBehaviour {
    public enum DragAxis {
        X,
        Y,
        Z,
    }

    public PetDanceLocation Location;
    public GameObject MoveObject;

    public Transform WideTarget;
    public Transform DragPlane;

    protected bool _on;
    private Vector3 _baseScale = Vector2.one;

    private RedTween.Set _onTween;
    private RedTween.Set _offTween;

    private Vector3 _dragStartPos;
    private Vector3 _dragEndPos;
    private Vector3 _up;

    protected virtual void Start() {
        _baseScale = MoveObject.transform.localScale;

        _up = MoveObject.transform.up;

        // The cast uses MoveObject's forward ray in DragPlane's local space against its z = 0
        // plane, then converts the hit back to pixels, reversing ConvertScreenToWorldPlanePos, so
        // the first drag continues from where the prop already points.
        Plane plane = new Plane( Vector3.forward, Vector3.zero );
        Ray ray = new Ray( DragPlane.InverseTransformPoint( MoveObject.transform.position ),
                           DragPlane.InverseTransformVector( MoveObject.transform.forward ) );

        float distance = 0;
        if( plane.Raycast( ray, out distance ) ) {
            Vector3 hitPoint = ray.GetPoint( distance );
            _dragEndPos.x = ( hitPoint.x * Screen.width ) + ( 0.5f*Screen.width );
            _dragEndPos.y = ( hitPoint.y * Screen.height ) + ( 0.5f*Screen.height );
            _dragEndPos.z = 0;
        }
           
        // _on starts false, so this first toggle switches the prop on.
        Toggle();
    }

    protected virtual void OnDestroy() {
        if( _onTween != null && _onTween.Active ) {
            _onTween.Kill();
            _onTween = null;
        }

        if( _offTween != null && _offTween.Active ) {
            _offTween.Kill();
            _offTween = null;
        }
    }

    public void MoveToWideTarget() {
        transform.position = WideTarget.position;
    }

    public virtual void OnDown( Vector3 position ) {}
    public virtual void OnUp( Vector3 position ) {}

    public virtual void OnTap( Vector3 position ) {
        Toggle();
    }

    public virtual void OnDragStart( Vector3 position ) {
        _dragStartPos = position;
    }

    public virtual void OnDragUpdate( Vector3 position ) {
        Vector3 pos = ConvertScreenToWorldPlanePos( position );
        MoveObject.transform.LookAt( pos, _up );
    }

    public Vector3 ConvertScreenToWorldPlanePos( Vector3 position ) {
        Vector3 screenPos = GetAdjustedInput( position );
        Vector3 planePos = Vector3.zero;
        // Pixels become -0.5 to 0.5 around the screen centre, e.g. x = 750 on a 1000 px screen
        // gives 0.25; DragPlane's transform then scales that to world space.
        planePos.x = ( screenPos.x - (Screen.width * 0.5f) ) / ( Screen.width );
        planePos.y = ( screenPos.y - (Screen.height * 0.5f) ) / ( Screen.height );
        planePos.z = 0;

        Vector3 worldPos = DragPlane.TransformPoint( planePos );

        return worldPos;
    }

    public virtual void OnDragEnd( Vector3 position ) {
        // Saving the adjusted end point lets the next drag pick up from here.
        _dragEndPos = GetAdjustedInput( position );
    }

    private Vector3 GetAdjustedInput( Vector3 position ) {
        Vector3 diff = _dragEndPos + ( position - _dragStartPos );
        // When the dragged point passes a screen edge, _dragEndPos shifts back by the overshoot,
        // so dragging back responds at once. Example: width 1000, end 900, drag from 100 to 300
        // gives 1100; the end becomes 800 and the result 1000; moving back to 250 then gives 950.
        if( diff.x < 0 ) {
            _dragEndPos.x += -diff.x;
        }
        else if( diff.x > Screen.width ) {
            _dragEndPos.x -= diff.x - Screen.width;
        }

        if( diff.y < 0 ) {
            _dragEndPos.y += -diff.y;
        }
        else if( diff.y > Screen.height ) {
            _dragEndPos.y -= diff.y - Screen.height;
        }

        Vector3 adjustedInput = _dragEndPos + ( position - _dragStartPos );
        adjustedInput.x = Mathf.Clamp( adjustedInput.x, 0, Screen.width );
        adjustedInput.y = Mathf.Clamp( adjustedInput.y, 0, Screen.height );

        return adjustedInput;
    }

    public void Toggle() {
        _on = !_on;

        // Any running on or off tween is force-ended before the other plays, so both never run
        // together.
        if( _onTween != null && _onTween.Active ) {
            _onTween.ForceEnd();
        }
        if( _offTween != null && _offTween.Active ) {
            _offTween.ForceEnd();
        }

        if( _on ) {
            // Each set is built once and replayed on later toggles.
            if( _onTween == null ) {
                _onTween = OnAnim();
            }
            _onTween.Play();
        }
        else {
            if( _offTween == null ) {
                _offTween = OffAnim();
            }
            _offTween.Play();
        }
    }

    protected virtual RedTween.Set OnAnim() {
        float time = 0.3f;

        RedTween.Set set = RedTween.CreateSet( "DanceTouchableTurnOn" );
        // The squash goes to 1.3x width and depth and 0.6x height in 0.15 s, then back to the base
        // scale in 0.15 s.
        set.Track( 0 ).AddScaleTo( MoveObject, new Vector3( _baseScale.x*1.3f, _baseScale.y * 0.6f, _baseScale.z*1.3f ), 0.5f*time, EaseType.EaseInBack );
        set.Track( 0 ).AddScaleTo( MoveObject, _baseScale, 0.5f*time, EaseType.EaseOutBack );
        return set;
    }

    protected virtual RedTween.Set OffAnim() {
        float time = 0.3f;

        RedTween.Set set = RedTween.CreateSet( "DanceTouchableTurnOff" );
        set.Track( 0 ).AddScaleTo( MoveObject, new Vector3( _baseScale.x * 1.3f, _baseScale.y * 0.6f, _baseScale.z * 1.3f ), 0.5f * time, EaseType.EaseInBack );
        set.Track( 0 ).AddScaleTo( MoveObject, _baseScale, 0.5f * time, EaseType.EaseOutBack );
        return set;
    }

}
