/*
 * Drives a wash-station fan lever. Vertical dragging sets a target lever fraction, and Update
 * eases the actual fraction toward it, rotating the handle, lighting lamps and setting the fan
 * loop volume. While the pet's last state is drying, idle or empty, or the lever is held, the
 * lever switches the pet between drying and idle, swaps wash drips for drying drips and toggles
 * wind particles. Drying time builds only while dragging with the lever raised in the NEED_DRY
 * state. Once it passes the required time, lowering the lever completes the dry, and OnReset
 * clears the accumulated time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WashFanLever : WashItem
{
    #region Fields

    [SerializeField]
    private PetWashLocation _location;
    
    [SerializeField]
    private Transform _leverHandle;

    [SerializeField]
    private ParticleSystem _windEffects;

    [SerializeField]
    private List<GameObject> _leverLights;

    /// <summary>
    /// Seconds of active drying needed, used both for the progress fraction and for completing the
    /// dry.
    /// </summary>
    private float _requiredDryTime = 2f;
    private bool _dragging;

    /// <summary>
    /// The drag's screen-height fraction maps to the lever: 0.5 or below gives 0, 0.9 or above
    /// gives 1, and 0.7 gives 0.5.
    /// </summary>
    [SerializeField]
    private float _minScreenPercent = 0.50f;
    [SerializeField]
    private float _maxScreenPercent = 0.90f;

    /// <summary>
    /// Handle x rotation at lever 0 and at lever 1.
    /// </summary>
    [SerializeField]
    private float _bottomAngle = 23f;
    [SerializeField]
    private float _topAngle = -21.5f;

    private float _leverPercent;
    private float _targetLeverPercent;

    private bool _playingDryAnim;
    private float _cumulativeDryTime;
    private List<ParticleSystem> _windSubEffects = new List<ParticleSystem>();

    private bool _playingFanSFX;
    /// <summary>
    /// Handle returned when the fan loop starts, needed to change that loop's volume.
    /// </summary>
    private string _fanSFXLoopId = String.Empty;
    public Vector2 FanVolumeRange = new Vector2(0.25f, 1f);

    #endregion

    #region MonoBehaviour Methods

    // Use this for initialization
    void Start()
    {
        _leverPercent = 0f;
        _targetLeverPercent = 0f;
        
        if (_windEffects != null)
        {
            // GetComponentsInChildren includes the wind system itself, so the parent and its
            // children all get their velocities scaled.
            _windEffects.GetComponentsInChildren(_windSubEffects);
        }
    }

    void OnDestroy()
    {
        ToggleFanSFX(false);
    }

    #endregion

    // Update is called once per frame
    void Update()
    {
        // Update the lever position
        if (!Mathf.Approximately(_leverPercent, _targetLeverPercent))
        {
            float leverSpeedFactor = 0.5f;
            _leverPercent = MathUtils.SmoothedFloat(_leverPercent, _targetLeverPercent, leverSpeedFactor, Time.deltaTime);

            // Snapping near-zero values to exactly 0 keeps the `_leverPercent <= 0f` branch below
            // reachable, so drying can end.
            if (_leverPercent <= 0.01f)
            {
                _leverPercent = 0f;
            }

            // Clamp our lever percent between our bottom and top angles
            _leverPercent = Mathf.Clamp(_leverPercent, _topAngle, _bottomAngle);

            // Update the lever lights
            UpdateLeverLights(_leverPercent);

            // Set our lever percent
            Vector3 leverEuler = _leverHandle.localEulerAngles;
            // Lever 0 gives 23 degrees, lever 1 gives -21.5, and lever 0.5 gives 0.75.
            leverEuler.x = Mathf.Lerp(_bottomAngle, _topAngle, _leverPercent);
            _leverHandle.localEulerAngles = leverEuler;


            // Update volume of sfx
            SetFanSFXVolume(_leverPercent);
        }

        if (_location != null)
        {
            // Swap to dryer animation
            Character currentPet = _location.GetPet();

            if (currentPet != null)
            {
                bool playDryAnim = false;

                // Lever-driven animation runs only from these states or while dragging, so the
                // lever does not override other pet animations.
                if ((currentPet.AnimationController.GetLastRequestedState() == AnimNames.PET_GroomDry) || (currentPet.AnimationController.GetLastRequestedState() == AnimNames.GENERIC_Idle) || (string.IsNullOrEmpty(currentPet.AnimationController.GetLastRequestedState())))
                {
                    playDryAnim = true;
                }

                playDryAnim = playDryAnim || _dragging;

                // If something else changed the pet's state, clearing the flag makes the next
                // frame with a raised lever request drying again.
                if (currentPet.AnimationController.GetLastRequestedState() != AnimNames.PET_GroomDry)
                {
                    _playingDryAnim = false;
                }

                if (playDryAnim)
                {
                    // After enough drying, drying drips are turned off on every frame that passes
                    // this point.
                    if (_cumulativeDryTime > _requiredDryTime)
                    {
                        _location.EnableDryingDrips(false);
                    }

                    // Drying starts on the first frame the lever is above zero while not already
                    // in drying.
                    if (_leverPercent > 0f && !_playingDryAnim)
                    {
                        currentPet.AnimationController.GoToState(AnimNames.PET_GroomDry);

                        // Turn on drying specific drips if applicable
                        if (_location.DripsActive())
                        {
                            _location.EnableDrips(false);
                            _location.EnableDryingDrips(true);
                        }

                        // Turn on wind effects
                        EnableWindEffects(true);
                        _playingDryAnim = true;
                    }
                    else if (_leverPercent <= 0f && _playingDryAnim)
                    {
                        currentPet.AnimationController.GoToState(AnimNames.GENERIC_Idle);

                        // Turn back to regular wash drips when done drying
                        if (_location.DryingDripsActive())
                        {
                            _location.EnableDrips(true);
                            _location.EnableDryingDrips(false);
                        }

                        // Turn off wind effects
                        EnableWindEffects(false);
                        _playingDryAnim = false;

                        if (_cumulativeDryTime > _requiredDryTime && _location.GetWashState() == PetWashLocation.WashState.NEED_DRY)
                        {
                            _location.EnableDrips(false);
                            _location.OnDidDry();
                        }
                    }

                    currentPet.AnimationController.UpdateLiveParam("ActionBlend", _leverPercent);

                    // Update velocity based on how much we're dragging.
                    AdjustEffectVelocities(50f * _leverPercent, _windSubEffects);

                    // Time builds only while held and raised; 1 second of 2 gives progress 0.5,
                    // and the value is clamped at 1.
                    if (_dragging && _leverPercent > 0f && _location != null)
                    {
                        // Are we meant to be drying
                        if (_location.GetWashState() == PetWashLocation.WashState.NEED_DRY)
                        {
                            _cumulativeDryTime += Time.deltaTime;
                            _location.UpdateRequestProgress(Mathf.Clamp01(_cumulativeDryTime / _requiredDryTime));
                        }
                    }
                }
            }
        }


    }

    private void UpdateLeverLights(float percent)
    {
        if( _leverLights.Count == 0 )
        {
            return;
        }

        // Each light covers an equal share. With 4 lights, light i shows above 0.25 * i, so light
        // 0 is lit for any positive value and all four above 0.75.
        float div = 1f / _leverLights.Count;
        
        for( int i = 0; i < _leverLights.Count; i++ )
        {
            bool show = false;
            if( percent > (div * i) )
            {
                show = true;
            }

            
            _leverLights[i].SetActive(show);
        }

    }

    private void EnableWindEffects(bool enabled)
    {
        if (_windEffects == null)
        {
            return;
        }

        var withChildren = true;

        if (enabled)
        {
            _windEffects.Play(withChildren);
        }
        else
        {
            // StopEmitting lets particles already emitted finish instead of vanishing.
            _windEffects.Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    private void AdjustEffectVelocities(float velocityMultiplier, List<ParticleSystem> particleSystems)
    {
        foreach (var system in particleSystems)
        {
            var velocityModule = system.velocityOverLifetime;
            velocityModule.yMultiplier = velocityMultiplier;
        }
    }

    protected override void OnReset()
    {
        base.OnReset();

        _cumulativeDryTime = 0;
    }

    public override void DragStart(Vector3 screenPos, Vector3 hitPos)
    {
        base.DragStart(screenPos, hitPos);

        _dragging = true;
        // Starting the target at the current value keeps the lever from jumping before the first
        // DragUpdate.
        _targetLeverPercent = _leverPercent;

        if (_location != null)
        {
            _location.TriggerPetAnimation(AnimNames.PET_GroomDry);
        }

        Managers.SoundManager.StopSounds(SoundId.PetWash_Fan_Off);
        Managers.SoundManager.PlaySound(SoundId.PetWash_Fan_Start);

        ToggleFanSFX(true);
    }

    public override void DragEnd(Vector3 screenPos)
    {
        base.DragEnd(screenPos);

        _dragging = false;
        // A zero target lets Update ease the lever down, which then triggers the return to idle.
        _targetLeverPercent = 0f;

        Managers.SoundManager.StopSounds(SoundId.PetWash_Fan_Start);
        Managers.SoundManager.PlaySound(SoundId.PetWash_Fan_Off);

        ToggleFanSFX(false);
    }

    public override void DragUpdate(Vector3 screenPos)
    {
        base.DragUpdate(screenPos);

        if (_location == null)
        {
            return;
        }

        // Screen y is measured from the bottom, and InverseLerp clamps the result to 0..1.
        float userScreenPosPercent = screenPos.y / Screen.height;
        _targetLeverPercent = Mathf.InverseLerp(_minScreenPercent, _maxScreenPercent, userScreenPosPercent);
    }

    private void ToggleFanSFX(bool play)
    {
        // The flag prevents a second loop from starting; the loop starts silent and then follows
        // the lever through SetFanSFXVolume.
        if (play && !_playingFanSFX)
        {
            _playingFanSFX = true;
            Managers.SoundManager.StopSounds(SoundId.PetWash_Fan_Loop);

            _fanSFXLoopId = Managers.SoundManager.PlaySound(SoundId.PetWash_Fan_Loop);
            SetFanSFXVolume(0f);
        }
        else if (!play && _playingFanSFX)
        {
            _playingFanSFX = false;
            Managers.SoundManager.StopSounds(SoundId.PetWash_Fan_Loop);
        }
    }

    private void SetFanSFXVolume(float leverPercent)
    {
        // Volume changes only while dragging. With range 0.25..1 and lever 0.5, volume is 0.25 +
        // 0.75 * 0.5 = 0.625.
        if (_playingFanSFX && _dragging)
        {
            float range = FanVolumeRange.y - FanVolumeRange.x;
            float volume = FanVolumeRange.x + (range * leverPercent);
            Managers.SoundManager.AdjustVolume(_fanSFXLoopId, volume);
        }
    }
}
