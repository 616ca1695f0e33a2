/*
 * Represents one area of the hatchery, linked to neighbouring areas through NextArea and PrevArea,
 * that plays its intro audio when activated. Start caches the current HatcheryLocation when a
 * location manager exists, and the lifecycle methods only log here, being virtual so subclasses
 * can add behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Red;

public class HatchArea : MonoBehaviour 
{
    public HatcheryLocation.States State;

    public Transform Target;

    public Transform PlatformTarget;

    public HatchArea NextArea;

    public HatchArea PrevArea;

    public SoundId IntroSound;

    /// <summary>
    /// A negative value means no specific clip, so Activate calls PlaySound without an index.
    /// </summary>
    public int IntroClipIndex = -1;

    public SoundId IntroVO;

    /// <summary>
    /// Stays null if no location manager exists at Start.
    /// </summary>
    protected HatcheryLocation _location;

    protected bool _parallaxActive = true;

    #region Properties

    public bool ParallaxActive
    {
        get
        {
            return _parallaxActive;
        }
    }

    #endregion

    private void Start()
    {
        if (Managers.LocationManager != null)
        {
            _location = Managers.LocationManager.GetCurrentLocation<HatcheryLocation>();
        }
    }

    void Update () 
    {
		
	}

    #region Public Methods

    public virtual void Activate()
    {
        Debug.Log("Activate " + State.ToString() + " Area.");

        // SoundId.Unkknown marks the sound as unset, so nothing plays for it.
        if (IntroSound != SoundId.Unkknown)
        {
            if (IntroClipIndex >= 0)
                Managers.SoundManager.PlaySound(IntroSound, IntroClipIndex);
            else
                Managers.SoundManager.PlaySound(IntroSound);
        }

        if (IntroVO != SoundId.Unkknown)
        {
            // The voice-over starts 2 seconds after activation, through a coroutine on this
            // component.
            StartCoroutine(DelayPlaySound(2f, IntroVO));
        }
    }

    private IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
       yield return new WaitForSeconds(delay);
       Managers.SoundManager.PlaySound(sfx);
    }

    public virtual void Deactivate()
    {
        Debug.Log("Deactivate " + State.ToString() + " Area.");
    }

    public virtual void EnterArea()
    {
        Debug.Log("Now Entering " + State.ToString() + " Area.");
    }

    public virtual void ExitArea(bool quitting = false)
    {
        Debug.Log("Now Exiting " + State.ToString() + " Area.");
    }

    /// <summary>
    /// Empty here; subclasses override it to react to taps.
    /// </summary>
    public virtual void HandleTap(Vector3 position)
    {
    
    }

    #endregion

}
