/*
 * A rinse spout the player drags across the pet. While dragged, it eases toward the pointer
 * projected at the depth of its parent, never below a minimum height. On release it eases back to
 * the parent position. Touching WashPetEffects areas makes their suds fall away, and entering an
 * "InterestArea" counts as rinsing, which plays the rinse animation and drips. While the location
 * needs rinsing, Update blends this spout's rinse time with the number of still-sudsy areas into
 * smoothed progress, and release reports rinsing done once both conditions hold.
 */
using UnityEngine;

public class WashSpout : WashItem
{
    [SerializeField]
    private PetWashLocation     _location;
    [SerializeField]
    private Collider            _touchCollider;
    [SerializeField]
    private ParticleSystem      _particles;
    [SerializeField]
    private Animator            SpoutAnimator;

    float           _positionSmoothing      = 0.5f;
    float           _minY                   = -2.0f;
    float           _requiredRinseTime      = 2.0f;
    /// <summary>
    /// This is the number of sudsy areas treated as fully soapy when scaling suds progress.
    /// </summary>
    int             _requiredClearCount     = 19;

    bool            _dragging;
    bool            _dragStopping;
    Vector3         _targetPos;

    bool            _rinsing;
    float           _cumulativeRinseTime;
    float           _smoothedProgress;

    bool            _playingRinseSpraySFX;

    private void Start()
    {

    }

    void OnDestroy()
    {
        ToggleRinseSpraySFX(false);
    }

    void Update()
    {
        if (_dragging || _dragStopping)
        {
            transform.position = MathUtils.SmoothedVector(transform.position, _targetPos, _positionSmoothing, Time.deltaTime);

            // The spout snaps to its rest spot within 0.01 and clears the flag, so Update stops
            // moving it.
            if (_dragStopping && Vector3.Distance(transform.position, _targetPos) < 0.01f)
            {
                transform.position = _targetPos;
                _dragStopping = false;
            }
        }
        
        if (_location != null && _location.GetWashState() == PetWashLocation.WashState.NEED_RINSE)
        {
            // Progress is computed even while not rinsing, so the smoothed value still settles
            // toward the current minimum.
            float rinseProgress = Mathf.Clamp01(_cumulativeRinseTime / _requiredRinseTime);

            if (_rinsing)
            {
                _cumulativeRinseTime += Time.deltaTime;
                rinseProgress = Mathf.Clamp01(_cumulativeRinseTime / _requiredRinseTime);

                if (_location != null)
                {
                    _location.SetSchmutzFade(rinseProgress);
                }
            }
            
            // With 2 seconds required and 1 second rinsed, rinse progress is 0.5. If 5 of 19 areas
            // still have suds, the suds term is about 0.74. Progress takes the lower value, 0.5,
            // so both rinse time and suds removal must be done.
            float suds = 1.0f - Mathf.Clamp01(_location.SudsCount() / (float)_requiredClearCount);
            float minProgress = Mathf.Min(rinseProgress, suds);

            float smoothTime = 0.4f;
            _smoothedProgress = MathUtils.SmoothedFloat(_smoothedProgress, minProgress, smoothTime, Time.deltaTime);

            // Smoothing only approaches its target, so values above 0.999 are snapped to exactly
            // 1.
            if (_smoothedProgress > 0.999f)
            {
                _smoothedProgress = 1.0f;
            }

            _location.UpdateRequestProgress(_smoothedProgress);
        }
    }

    protected override void OnReset()
    {
        base.OnReset();

        _cumulativeRinseTime = 0.0f;
    }

    public override void DragStart(Vector3 screenPos, Vector3 hitPos)
    {
        base.DragStart(screenPos, hitPos);
        _dragging = true;
        _dragStopping = false;

        // The touch collider stays off during the drag and is turned back on at release.
        _touchCollider.enabled = false;

        _targetPos = transform.position;

        if (SpoutAnimator != null)
        {
            SpoutAnimator.SetTrigger("Start");
        }

        ToggleRinseSpraySFX(true);
    }
    
    public override void DragEnd(Vector3 screenPos)
    {
        base.DragEnd(screenPos);
        _dragging = false;
        _dragStopping = true;

        // The parent's position is the rest spot; _dragStopping lets Update ease the spout back
        // there.
        _targetPos = transform.parent.position;

        _touchCollider.enabled = true;

        if (SpoutAnimator != null)
        {
            SpoutAnimator.SetTrigger("Stop");
        }

        // This needs strictly more rinse time than required, the NEED_RINSE state and no suds
        // emitting anywhere at the location.
        if (_cumulativeRinseTime > _requiredRinseTime)
        {
            if (_location != null && _location.GetWashState() == PetWashLocation.WashState.NEED_RINSE && !_location.SudsActive())
            {
                _location.OnDidRinse();
            }
        }

        ToggleRinseSpraySFX(false);
    }

    public override void DragUpdate(Vector3 screenPos)
    {
        base.DragUpdate(screenPos);

        if (_location == null)
        {
            return;
        }

        // The pointer is mapped onto the depth of the rest spot, so the spout moves in that plane
        // relative to the camera.
        screenPos.z = _location.Cam.WorldToScreenPoint(transform.parent.position).z;
        _targetPos = _location.Cam.ScreenToWorldPoint(screenPos);

        if (_targetPos.y < _minY)
        {
            _targetPos.y = _minY;
        }
    }

    /// <summary>
    /// A nonzero value starts the spray; zero stops emission and lets drops already out finish.
    /// </summary>
    public void ParticlePlay( int value )
    {
        const bool withChildren = true;
        if (value != 0)
        {
            _particles.Play(withChildren);
        }
        else
        {
            _particles.Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    void OnTriggerEnter( Collider other )
    {
        if ( _dragging )
        {
            
            WashPetEffects effect = other.GetComponent<WashPetEffects>();
            if (effect != null)
            {
                // Suds on the touched area start falling away and its colour history is cleared.
                effect.StopEmittingSuds();
            }

            if (other.gameObject.tag == "InterestArea")
            {
                _rinsing = true;

                if (_location != null)
                {
                    _location.TriggerPetAnimation(AnimNames.PET_GroomRinse);
                }

                _location.EnableDrips(true);
            }            
        }
    }

    /// <summary>
    /// Exit is not gated on dragging, so rinsing also stops if the spout leaves after release.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "InterestArea")
        {
            _rinsing = false;

            if (_location != null)
            {
                Character pet = _location.GetPet();
                // The pet goes back to idle only if the rinse is still the last requested
                // animation.
                if (pet != null && pet.AnimationController.GetLastRequestedState() == AnimNames.PET_GroomRinse)
                {
                    _location.TriggerPetAnimation(AnimNames.GENERIC_Idle);
                }
            }
        }
    }

    /// <summary>
    /// The flag makes start and stop of the spray loop happen once per change, including from
    /// OnDestroy.
    /// </summary>
    void ToggleRinseSpraySFX(bool play)
    {
        if (play && !_playingRinseSpraySFX)
        {
            _playingRinseSpraySFX = true;
            Managers.SoundManager.PlaySound(SoundId.PetWash_RinseSpray_Loop);
        }
        else if (!play && _playingRinseSpraySFX)
        {
            _playingRinseSpraySFX = false;
            Managers.SoundManager.StopSounds(SoundId.PetWash_RinseSpray_Loop);
        }
    }
}
