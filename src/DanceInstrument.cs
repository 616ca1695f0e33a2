/*
 * Drives a placed instrument's Spine animation and lets the player drag it. While it is playing,
 * Update pins track 0's time to the location's loop time, so the play animation stays in step with
 * the music. While it is dragged, Update eases the object toward the pointer target. OnDragStart
 * detaches it from the location and shows it small and on top. OnDragUpdate moves the target.
 * OnDragEnd restores its look and hands InstrumentItem and the drop point to the location.
 */
using Spine;
using UnityEngine;

public class DanceInstrument : MonoBehaviour {

    public SpineUtil SpineController;
    public string PlayAnim;
    public string IdleAnim;

    public InstrumentItem InstrumentItem { get; set; }

    private PetDanceLocation _location;

    private bool _dragging;
    private bool _playing;

    private Vector3 _targetPos;
    private Vector3 _startScale;
    private int _startSortValue;

    private void Start() {
        _location = Managers.LocationManager.GetCurrentLocation<PetDanceLocation>();

        // These cached values are the baseline that the drag handlers return to.
        _targetPos = transform.position;
        _startScale = transform.localScale;

        MeshRenderer mesh = SpineController.GetComponent<MeshRenderer>();
        if( mesh != null ) {
            _startSortValue = mesh.sortingOrder;
        }
    }

    private void Update() {
        if( _dragging ) {
            float speed = 0.4f;
            transform.position = MathUtils.SmoothedVector( transform.position, _targetPos, speed, Time.deltaTime );
        }

        if( _playing && _location != null ) {
            TrackEntry currentState = SpineController.Animation.AnimationState.GetCurrent( 0 );
            if( currentState != null ) {
                // Negative loop times are clamped to zero before being applied to the track.
                float trackTime = Mathf.Max( 0, (float)_location.GetCurrentLoopTime() );
                currentState.TrackTime = trackTime;
            }
        }
    }

    public void OnPlaced() {
        SpineController.PlayAnimation( PlayAnim, true );
        _playing = true;
    }

    public void OnDragStart( Vector3 position ) {
        _dragging = true;
        _targetPos = transform.position;
        SpineController.PlayAnimation( IdleAnim, true );
        _playing = false;
        // Shrinking to 65% and raising the sorting order to 10 makes the dragged instrument draw
        // above the scene; OnDragEnd restores both from the values cached in Start.
        transform.localScale = 0.65f * _startScale;

        MeshRenderer mesh = SpineController.GetComponent<MeshRenderer>();
        if( mesh != null ) {
            mesh.sortingOrder = 10;
        }

        if( _location != null ) {
            _location.RemoveInstrument( this, true );
        }
    }

    public void OnDragUpdate( Vector3 position ) {
        Vector3 parentPos = _location.Cam.WorldToScreenPoint( transform.parent.position );
        // Screen z is depth from the camera, so the target sits 14 units closer to the camera than
        // the parent.
        parentPos.z -= 14;
        position.z = parentPos.z;
        _targetPos = _location.Cam.ScreenToWorldPoint( position );
    }

    public void OnDragEnd( Vector3 position ) {
        _dragging = false;
        transform.localScale = _startScale;

        MeshRenderer mesh = SpineController.GetComponent<MeshRenderer>();
        if( mesh != null ) {
            mesh.sortingOrder = _startSortValue;
        }

        if( _location != null ) {
            _location.RemoveInstrument( this, false );
            _location.HandleDropInstrument( InstrumentItem, position );
        }
    }
}
