/*
 * Shakes Target's local position with a sequence of short linear moves on a RedTween set, around
 * an origin recorded on the first Play after each enable. Play stops any running shake, derives a
 * move length and a move count from ShakeFrequency and ShakeTime, and appends moves that alternate
 * between positive and negative random offsets before returning to the origin. Stop ends and
 * discards the set and snaps Target back to the origin. Stop runs at the end of each shake and on
 * disable and destroy.
 */
using System;
using UnityEngine;

/// <summary> Shakes an object </summary>

public class Shake : MonoBehaviour {

    
    /// <summary>
    /// Falls back to this GameObject on enable when unset.
    /// </summary>
    public GameObject Target;
    public bool ShakeOnEnabled = true;
    public float ShakeTime = 1f;
    public float ShakeFrequency = 3f;
    public float ShakeIntensity = 0.2f;
    public bool Loop = false;
    /// <summary>
    /// Passed to the track's Loop call only when Loop is true.
    /// </summary>
    public int LoopCount = -1;
    public bool ShakeX = true;
    public bool ShakeY = true;
    public bool ShakeZ = false;
    
    /// <summary> Origianal location </summary>
    private Vector3 _origin = Vector3.zero;
    private Red.RedTween.Set _animShake;
    /// <summary>
    /// True once _origin holds Target's resting position. It is cleared on disable so the next
    /// enable records the origin again.
    /// </summary>
    private bool _recOrigin = false;

    private void OnEnable()
    {
        if (Target == null)
        {
            Target = gameObject;
        }
        if (ShakeOnEnabled)
        {
            Play();
        }
    }

    private void OnDisable()
    {
        _recOrigin = false;
        Stop();
    }

    private void OnDestroy()
    {
        Stop();
    }

    /// <summary> Shakes object </summary>
    public void Play()
    {
        if (Target == null || Target.activeInHierarchy == false)
        {
            return;
        }

        // Recording only once keeps a Play during a running shake from taking an offset position
        // as the origin.
        if (!_recOrigin)
        {
            _recOrigin = true;
            _origin = Target.transform.localPosition;
        }

        // Ends any running shake and snaps Target back, so two sets never move the target at once.
        Stop();

        _animShake = Red.RedTween.CreateSet("Shake");

        // duration of each shake
        float dur = 0.1f / ShakeFrequency;
        // Each move lasts 0.1 / ShakeFrequency. The defaults (frequency 3, time 1) therefore give
        // moves of about 0.033 and about 30 of them.
        int shakeCount = Mathf.CeilToInt(ShakeTime / dur);
        
        // pick value for different to shakes
        Vector3 dir1 = new Vector3(ShakeX ? UnityEngine.Random.Range(0.5f, 1f) : 0f, 
            ShakeY ? UnityEngine.Random.Range(0.5f, 1f) : 0f, 
            ShakeZ ? UnityEngine.Random.Range(0.5f, 1f) : 0f) * ShakeIntensity;

        // dir2's components fall between -1 and -0.5 times ShakeIntensity, opposite to dir1's 0.5
        // to 1, and disabled axes stay 0.
        Vector3 dir2 = new Vector3(ShakeX ? UnityEngine.Random.Range(-0.5f, -1f) : 0f,
            ShakeY ? UnityEngine.Random.Range(-0.5f, -1f) : 0f,
            ShakeZ ? UnityEngine.Random.Range(-0.5f, -1f) : 0f) * ShakeIntensity;
        
        
        // make shakes
        if (shakeCount == 1)
        {
            // going and return
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + (dir1 * 0.5f), dur * 0.5f, Red.EaseType.Linear);
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin, dur * 0.5f, Red.EaseType.Linear);

        }
        else if (shakeCount == 2)
        {
            // goint and return
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + (dir1 * 0.5f), dur, Red.EaseType.Linear);
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin, dur, Red.EaseType.Linear);

        }
        else if (shakeCount == 3)
        {
            // going to first shake, then inner, then return
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + dir1, dur, Red.EaseType.Linear);
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + (dir2 * 0.5f), dur, Red.EaseType.Linear);
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin, dur, Red.EaseType.Linear);
        }
        else
        {
            // For four or more moves, r random moves plus three settling moves keep the total at
            // shakeCount. For example, 30 moves give 27 random ones.
            int r = shakeCount - 3;
            for (int i = 0; i < r; i++)
            {
                Vector3 dir3 = Vector3.zero;
                // With sign at -1 the ranges cross zero, for example -0.5 to 1, so some moves land
                // on the other side.
                int sign = UnityEngine.Random.value > 0.5f ? 1 : - 1;

                // shaking around the different shakes
                if (i % 2 == 0)
                {
                    dir3 = new Vector3(ShakeX ? UnityEngine.Random.Range(0.5f * sign, 1f) : 0f,
                     ShakeY ? UnityEngine.Random.Range(0.5f * sign, 1f) : 0f,
                     ShakeZ ? UnityEngine.Random.Range(0.5f * sign, 1f) : 0f) * ShakeIntensity;
                }
                else
                {
                    dir3 = new Vector3(ShakeX ? UnityEngine.Random.Range(-0.5f * sign, -1f) : 0f,
                     ShakeY ? UnityEngine.Random.Range(-0.5f * sign, -1f) : 0f,
                     ShakeZ ? UnityEngine.Random.Range(-0.5f * sign, -1f) : 0f) * ShakeIntensity;
                }

                _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + dir3, dur, Red.EaseType.Linear);
            }
            
            // Choosing dir1 or dir2 by r's parity continues the loop's positive/negative
            // alternation, with half-size offsets before the final return to the origin.
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + ((r % 2 == 0 ? dir1 : dir2) * 0.5f), dur, Red.EaseType.Linear);
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin + ((r % 2 == 0 ? dir2 : dir1) * 0.5f), dur, Red.EaseType.Linear);
            _animShake.Track(0, true).AddLocalMoveTo(Target, _origin, dur, Red.EaseType.Linear);
        }
        
        if (Loop)
        {
            _animShake.Track(0, true).Loop(LoopCount);
        }

        // clean up when shake is finish
        _animShake.Track(0, true).AddWait(0f, Stop);

        _animShake.Play();
    }

    public void Stop()
    {
        // Does nothing when no shake is running, so OnDisable, OnDestroy and Play can all call it
        // freely.
        if (_animShake != null)
        {
            _animShake.ForceEnd();
            _animShake.Kill();
            _animShake = null;

            // Only a running shake has moved the target, so only then does it snap back to the
            // origin.
            Target.transform.localPosition = _origin;
        }
    }

}
