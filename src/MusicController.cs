/*
 * Plays a list of looping clips on one AudioSource, optionally after a one-shot intro, and fades
 * in and out with an eased tween. Initialize records the source's volume as the fade target, so it
 * must run before fading. Only one tween is held at a time, and starting a clip or a fade-out
 * first terminates the existing one.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

public class MusicController : MonoBehaviour
{
    public List<AudioClip>    Clips;
    public AudioClip          Intro;
    public AudioSource        Source;

    int                 _currentClip = 0;
    float               _targetVolume = 0f;

    Red.RedTween.Set    _fadeTween = null;
	
	void Start () {
	
	}
	
	void Update () {
	
	}

    public void Initialize()
    {
        // If Initialize is never called, _targetVolume stays 0 and every fade-in leaves the source
        // silent.
        _targetVolume = Source.volume;
    }

    public void Terminate()
    {
        if (_fadeTween != null)
        {
            _fadeTween.Kill();
        }

        _fadeTween = null;
    }

    public void PlayIntro()
    {
        if (Intro == null)
        {
            PlayMusic(0);
        }
        else
        {
            Source.clip = Intro;
            Source.loop = false;
            Source.Play();

            // The wait is stored in _fadeTween, so a Terminate or PlayMusic call before the intro
            // ends cancels the switch to clip 0.
            _fadeTween = RedTween.Wait(Intro.length, ()=> 
            {
                PlayMusic(0);
            });
        }
    }

    /// <summary>
    /// If no clip has that name, nothing changes; if several share it, the first match wins.
    /// </summary>
    public void PlayMusic(string startClip, float fadeIn = 0f)
    {
        for(int i = 0; i < Clips.Count; ++i)
        {
            if (Clips[i].name == startClip)
            {
                PlayMusic(Clips[i], fadeIn);
                _currentClip = i;
                break;
            }
        }
    }

    public void PlayMusic(int i, float fadeIn = 0f)
    {
        // Indices out of range are ignored, including any index when the list is empty.
        if (i >= 0 && i < Clips.Count)
        {
            PlayMusic(Clips[i], fadeIn);
            _currentClip = i;
        }
    }

    void PlayMusic(AudioClip c, float fadeIn)
    {
        Terminate();

        Source.clip = c;
        Source.loop = true;
        Source.Play();

        // With no fade, the clip plays at the source's current volume. Otherwise the volume starts
        // at 0 and eases up to the target.
        if (Mathf.Approximately(fadeIn, 0f))
            return;

        Source.volume = 0f;
        _fadeTween = RedTween.CreateSet("FadeIn", null);       
        _fadeTween.Track(0).AddStepFunction(FadeIn, fadeIn, EaseType.EaseInQuad);
        _fadeTween.SetEndAction(() =>
        {
            _fadeTween = null;
        });
        _fadeTween.Play();
    }

    public void StopMusic(float fadeOut = 0f)
    {
        // A zero fade stops the source at once. Otherwise the volume eases from the target down to
        // 0, and the source stops when the tween ends.
        if (Mathf.Approximately(fadeOut, 0f))
        {
            Source.Stop();
        }
        else
        {
            Terminate();

            _fadeTween = RedTween.CreateSet("FadeIn", null);
            _fadeTween.Track(0).AddStepFunction(FadeOut, fadeOut, EaseType.EaseInQuad);
            _fadeTween.SetEndAction(() =>
            {
                _fadeTween = null;
                Source.Stop();
            });
            _fadeTween.Play();
        }
    }

    /// <summary>
    /// The step value runs from 0 to 1; for example, 0.5 with a target of 0.8 sets the volume to
    /// 0.4.
    /// </summary>
    void FadeIn(float val)
    {
        Source.volume = Mathf.Lerp(0f, _targetVolume, val);
    }

    void FadeOut(float val)
    {
        Source.volume = Mathf.Lerp(_targetVolume, 0f, val);
    }
}
