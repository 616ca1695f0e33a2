/*
 * Shows one objective icon in a dialog and swaps it for a completed icon with a particle effect
 * and a scale pulse. SetObjective(true) starts the PlayFX coroutine, which creates the effect
 * under FXPos once and reuses it afterwards. SetObjective(false) stops that coroutine, shows the
 * objective icon again and hides the effect. Terminate destroys the effect and kills any running
 * scale tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CrayonSortObjective : DialogModule
{
    [Header( "References:" )]
    public Image Objective;
    public Image Completed;
    public Transform FXPos;
    public GameObject FXPrefab;

    [Header( "Settings:" )]
    public float AnimateScaleTo = 1.2f;

    public float AnimateTime = 0.5f;
    public Red.EaseType AnimateEase = Red.EaseType.EaseInOutQuad;

    public float CompletedDelayTime = 0.5f;
    public float CompletedFXTime = 1.2f;

    [HideInInspector]
    public int Index;

    private Red.RedTween.Set _anim;
    private GameObject _fxSpawn;
    private Coroutine _fxRoutine;

    protected override void Initialize()
    {
    }

    public override void Terminate()
    {
        if ( _fxSpawn != null )
        {
            Destroy( _fxSpawn );
            _fxSpawn = null;
        }

        KillAnimations();
    }

    public void SetObjective( bool completed )
    {
        if ( completed )
        {
            _fxRoutine = StartCoroutine( PlayFX() );
        }
        else
        {
            if ( _fxRoutine != null )
            {
                // A coroutine stopped midway can leave the effect active and the icons already
                // swapped, so both are reset below.
                StopCoroutine( _fxRoutine );
                _fxRoutine = null;
            }

            Objective.gameObject.SetActive( true );
            Completed.gameObject.SetActive( false );

            if ( _fxSpawn != null )
            {
                _fxSpawn.SetActive( false );
            }
        }
    }

    private IEnumerator PlayFX()
    {
        if ( _fxSpawn == null )
        {
            // The effect is created only once and is parented without keeping its world position,
            // so it sits exactly on FXPos at unit scale.
            _fxSpawn = Instantiate( FXPrefab );
            _fxSpawn.transform.SetParent( FXPos, false );
            _fxSpawn.transform.localPosition = Vector3.zero;
            _fxSpawn.transform.localScale = Vector3.one;
        }

        if ( _fxSpawn != null )
        {
            _fxSpawn.SetActive( true );

            // The effect plays for CompletedDelayTime before the pulse starts and the icons swap.
            yield return new WaitForSeconds( CompletedDelayTime );

            _anim = Red.RedTween.CreateSet( "Scale" );
            // Both steps go on track 0: the scale rises to AnimateScaleTo and then falls back to
            // 1, each step taking half of AnimateTime. The default 0.5 gives 0.25 seconds each.
            _anim.Track( 0, true ).AddScaleTo( gameObject, AnimateScaleTo, AnimateTime * 0.5f, AnimateEase );
            _anim.Track( 0, true ).AddScaleTo( gameObject, 1f, AnimateTime * 0.5f, AnimateEase );
            _anim.Play();

            Objective.gameObject.SetActive( false );
            Completed.gameObject.SetActive( true );

            // The effect stays visible for CompletedFXTime in all, counted from activation. The
            // defaults give 0.5 + 0.7 = 1.2 seconds.
            yield return new WaitForSeconds( CompletedFXTime - CompletedDelayTime );

            _fxSpawn.SetActive( false );
        }
    }

    private void KillAnimations()
    {
        if ( _anim != null )
        {
            _anim.Kill();
            _anim = null;
        }
    }
}
