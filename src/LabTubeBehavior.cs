/*
 * Cycles a group of sprites through a list of colors. Update adds unscaled time. After each period
 * of 60/CyclesPerMinute seconds, ChangeColors fades every sprite from the current color to the
 * next. Each sprite starts 0.3 × TransitionTime later than the one before it. _ready stays false
 * during the fade, so no new cycle starts. EndColorChange then advances the color index and
 * restarts the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabTubeBehavior : MonoBehaviour
{
    public List<Color> CycleColors;

    public List<SpriteRenderer> Fill;

    public float CyclesPerMinute;
    public float TransitionTime;

    private float _timer;

    private float _cycleTime;

    private int _currentColor;
    private int _nextColor;

    private bool _ready = false;

	void Start ()
    {
        _timer = 0;

        // With 12 cycles per minute this gives 5 seconds. A value of 0 gives an infinite float, so
        // the colors never change.
        _cycleTime = 60 / CyclesPerMinute;

        _ready = true;
        SetStartValue();
    }
	
	void Update ()
    {
        if ( !_ready )
        {
            return;
        }

        // Unscaled time keeps the cycle running when Time.timeScale is 0.
        _timer += Time.unscaledDeltaTime;

        if ( _timer >= _cycleTime )
        {
            ChangeColors();
        }
	}

    private void OnDestroy()
    {
        Red.RedTween.KillTweensWithTag( "labTube" );
    }

    private void SetStartValue()
    {
        for ( int i = 0; i < Fill.Count; i++ )
        {
            Fill[ i ].color = CycleColors[ 0 ];
        }
    }

    private void ChangeColors()
    {
        _ready = false;

        _nextColor = GetNextColor();

        Red.RedTween.Set tween = Red.RedTween.CreateSet( "labTube" );

        Color start = CycleColors[ _currentColor ];
        Color end = CycleColors[ _nextColor ];

        for ( int i = 0; i < Fill.Count; i++ )
        {
            // The loop index is copied so that each lambda captures its own sprite.
            int index = i;

            // With TransitionTime 1, sprite 2 waits 0.6 seconds and finishes its fade at 1.6
            // seconds.
            tween.Track( index ).AddWait( TransitionTime * 0.3f * index );

            Red.TweenFunction fn = ( value ) =>
            {
                Color color = Color.Lerp( start, end, value );

                Fill[ index ].color = color;
            };

            tween.Track( index ).AddStepFunction( fn, TransitionTime, Red.EaseType.Linear );
        }

        tween.SetEndAction( EndColorChange );
        tween.Play();
    }

    private void EndColorChange()
    {
        _currentColor = _nextColor;
        _timer = 0.0f;

        _ready = true;
    }

    private int GetNextColor()
    {
        // After the last color the cycle wraps back to index 0.
        if ( _currentColor >= CycleColors.Count - 1 )
        {
            return 0;
        }
        else
        {
            return _currentColor + 1;
        }
    }
}
