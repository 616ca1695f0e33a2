/*
 * A tappable, draggable spotlight that swings to random points in time with the music. It adds the
 * switching of the light sprite and Light to the base squash tweens. OnBeat receives the number of
 * instruments playing and, after a beat interval that shortens as more instruments play, turns the
 * light toward a random screen point.
 */
using Red;
using UnityEngine;

public class DanceSpotlight : DanceTouchable {
        
    public GameObject LightSprite;
    public Light Spotlight;

    private RedTween.Set _animateLight;

    private int _beatCount;
    private readonly int[] _beatIntervals = { 16, 12, 8, 4, 4 };

    private bool _dragging;
        
    protected override void Start() {
        base.Start();
    }

    protected override RedTween.Set OnAnim() {
        RedTween.Set set = base.OnAnim();
        // The light switch is placed on a new track numbered past the base set's existing tracks.
        int trackId = set.TrackCount;

        set.Track( trackId + 1 ).AddWait( 0, () => {
            LightSprite.SetActive( true );
            Spotlight.enabled = true;
        } );

        return set;
    }

    protected override RedTween.Set OffAnim() {
        RedTween.Set set = base.OffAnim();
        int trackId = set.TrackCount;

        set.Track( trackId + 1 ).AddWait( 0, () => {
            LightSprite.SetActive( false );
            Spotlight.enabled = false;
        } );
        return set;
    }

    public override void OnDragStart( Vector3 position ) {
        base.OnDragStart( position );

        _dragging = true;
    }

    public override void OnDragEnd( Vector3 position ) {
        base.OnDragEnd( position );

        _dragging = false;
    }

    public void OnBeat( int instrumentCount ) {
        // The count advances on every beat, including skipped ones, and resets only when a move
        // fires.
        _beatCount++;

        if( instrumentCount == 0 || _dragging || !_on ) {
            return;
        }

        // Interval by instrument count: 1 gives 16 beats, 2 gives 12, 3 gives 8, and 4 or 5 give
        // 4; counts above 5 fall outside the table.
        int beats = _beatIntervals[instrumentCount - 1];

        if( beats > 0 && _beatCount % beats == 0 ) {
            _beatCount = 0;

            Vector2 randomScreenPos = new Vector2( Random.Range( 0, Screen.width ),
                                                   Random.Range( 0, Screen.height ) );
            // The random point goes through the same drag-offset adjustment as pointer input.
            Vector3 worldPos = ConvertScreenToWorldPlanePos( randomScreenPos );
            Animate( worldPos, instrumentCount );
        }
    }

    private void Animate( Vector3 lookPos, int instrumentCount ) {
        StopAnimating();

        Quaternion lookAt = Quaternion.LookRotation( lookPos - MoveObject.transform.position );
        // More instruments make a faster swing: 1 instrument gives t = 0.8 and 0.65 s, while 5
        // give 0.25 s.
        float t = 1- (float)instrumentCount/5;

        Vector2 animTimes = new Vector2( 0.25f, 0.75f );
        float time = animTimes.x + (animTimes.y - animTimes.x) * t;

        _animateLight = RedTween.CreateSet( "AnimateSpotlight" );
        _animateLight.Track( 0 ).AddStepFunction( val => {
            // Each step blends from the current rotation toward the target by the eased value and
            // reaches the target at 1.
            MoveObject.transform.rotation = Quaternion.Slerp( MoveObject.transform.rotation, lookAt, val );
        }, time, EaseType.EaseInOutBack );
        _animateLight.Play();
    }

    private void StopAnimating() {
        if( _animateLight != null ) {
            _animateLight.Kill();
            _animateLight = null;
        }
    }

    protected override void OnDestroy() {
        StopAnimating();

        base.OnDestroy();
    }
}
