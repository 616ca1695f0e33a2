/*
 * A soap bar the player drags over the pet. While dragged, it eases toward the point and facing
 * given by the location's wall raycast, and its shadow fades with distance from its rest spot.
 * Touching a WashPetEffects area tints that area's suds. Staying inside an "InterestArea" trigger
 * counts as scrubbing: it plays the scrub animation, head look and loop sound, and while the
 * location needs soap it feeds a shared scrub timer into request progress. On release, enough
 * scrub time plus active suds reports soaping done, and a tween brings the soap back to its local
 * origin.
 */
using UnityEngine;
using System.Collections.Generic;
using Red;

public class WashSoap : WashItem
{
    [SerializeField]
    private PetWashLocation     _location;
    [SerializeField]
    private Transform           RotationObject;
    [SerializeField]
    private SpriteRenderer      Shadow;
    [SerializeField]
    private Transform           LookTarget;
    [SerializeField]
    private Color               PrimaryColor;
    [SerializeField]
    private Color               SecondaryColor;
    [SerializeField]
    List<ParticleSystem>        PrimaryParticles;
    [SerializeField]
    List<ParticleSystem>        SecondaryParticles;

    /// <summary>
    /// These are per-frame smoothing factors passed to MathUtils, the distance over which the
    /// shadow fades out, and the head-look weight.
    /// </summary>
    float       _positionSmoothing      = 0.2f;
    float       _rotationSmoothing      = 0.3f;
    float       _shadowFadeDist         = 2.5f;
    float       _headLookStrength       = 0.5f;
    
    bool        _dragging;
    Vector3     _targetPos;
    Quaternion  _targetRot;
    Color       _shadowBaseColor;
    RedTween.Set _endAnim;

    bool        _scrubbing;
    Vector3     _lastScreenPos      = Vector3.zero;

    bool        _playingSoapMoveSFX;
    bool        _playingSoapScrubSFX;

    /// <summary>
    /// Both fields are static, so scrubbing with any WashSoap adds to one shared total, and OnReset
    /// on any soap zeroes it.
    /// </summary>
    static float s_requiredScrubTime = 2.0f;
    static float s_cumulativeScrubTime;

    void Start()
    {
        if (Shadow != null)
        {
            _shadowBaseColor = Shadow.color;
        }

        foreach (ParticleSystem ps in PrimaryParticles)
        {
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.material.color = PrimaryColor;
        }

        foreach (ParticleSystem ps in SecondaryParticles)
        {
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            renderer.material.color = SecondaryColor;
        }

        OnReset();
    }

    void OnDestroy()
    {
        if (_endAnim != null)
        {
            _endAnim.ForceEnd();
        }

        // Each loop is stopped only if this soap's flag shows it started that loop.
        ToggleSoapMoveSFX(false);
        ToggleSoapSrubSFX(false);
    }

    void Update()
    {
        if (_dragging)
        {
            transform.position = MathUtils.SmoothedVector(transform.position, _targetPos, _positionSmoothing, Time.deltaTime);
            RotationObject.rotation = MathUtils.SmoothedRotation(RotationObject.rotation, _targetRot, _rotationSmoothing, Time.deltaTime);
            UpdateShadow();
        }

        if (_scrubbing)
        {
            // Time only accumulates while the location is in NEED_SOAP. With 2 seconds required, 1
            // second of scrubbing shows 0.5, and progress is capped at 1.
            if (_location != null && _location.GetWashState() == PetWashLocation.WashState.NEED_SOAP)
            {
                s_cumulativeScrubTime += Time.deltaTime;
                _location.UpdateRequestProgress(Mathf.Clamp01(s_cumulativeScrubTime / s_requiredScrubTime));
            }
        }
    }

    protected override void OnReset()
    {
        base.OnReset();
        s_cumulativeScrubTime = 0.0f;
    }

    public override void DragStart(Vector3 screenPos, Vector3 hitPos)
    {
        base.DragStart(screenPos, hitPos);
        _dragging = true;

        if (_endAnim != null)
        {
            // A running return tween is ended so it does not fight the drag for the position.
            _endAnim.ForceEnd();
        }

        // Targets start at the current pose, so nothing jumps before the first wall hit.
        _targetPos = transform.position;
        _targetRot = RotationObject.rotation;

        ToggleSoapMoveSFX(true);
    }

    public override void DragEnd(Vector3 screenPos)
    {
        base.DragEnd(screenPos);
        _dragging = false;

        RotationObject.localRotation = Quaternion.identity;
        UpdateShadow();

        // This needs strictly more scrub time than required, the NEED_SOAP state and suds still
        // emitting at the location.
        if (s_cumulativeScrubTime > s_requiredScrubTime)
        {
            if (_location != null && _location.GetWashState() == PetWashLocation.WashState.NEED_SOAP && _location.SudsActive())
            {
                _location.OnDidSoap();
            }
        }

        // Distance from the rest spot divided by 10, kept between 0.25 and 1. For a soap 4 units
        // away this gives 0.4: a 0.2 s move home, and track 1 offsets it 0.8 up over 0.1 s and
        // then 0.8 down over 0.1 s.
        float normalizedDist = Mathf.Clamp(transform.localPosition.magnitude / 10.0f, 0.25f, 1.0f);

        float animDur = 0.5f * normalizedDist;
        _endAnim = RedTween.CreateSet("WashSoapEnd");
        _endAnim.Track(0).AddLocalMoveTo(gameObject, Vector3.zero, animDur);
        _endAnim.Track(0).AddStepFunction((float percent) => { UpdateShadow(); }, animDur);
        _endAnim.Track(1).AddMoveToModifier(gameObject, new Vector3(0, 2 * normalizedDist, 0), animDur * 0.5f, EaseType.EaseOutCubic);
        _endAnim.Track(1).AddMoveToModifier(gameObject, new Vector3(0, -2 * normalizedDist, 0), animDur * 0.5f, EaseType.EaseInQuint);
        _endAnim.SetEndAction(() => 
        {
            transform.localPosition = Vector3.zero;
            UpdateShadow();
            // The end action snaps exactly home and clears _endAnim, so later drags or OnDestroy
            // do not end a finished set.
            _endAnim = null;
        });
        _endAnim.Play();

        ToggleSoapMoveSFX(false);
        ToggleSoapSrubSFX(false);
    }

    public override void DragUpdate(Vector3 screenPos)
    {
        base.DragUpdate(screenPos);

        if (_location == null)
        {
            return;
        }

        RaycastHit hit;

        // Targets change only when the wall cast hits; otherwise the soap keeps heading to its
        // last hit point.
        if (_location.DragWallCast(screenPos, out hit))
        {
            _targetPos = hit.point;
            // Looking along the negated surface normal turns the soap to face into the wall.
            _targetRot = Quaternion.LookRotation(-hit.normal, Vector3.up);
        }

        // Sounds play only if the pointer moved since the last update; a still finger silences the
        // move loop and the scrub loop.
        ToggleSoapMoveSFX(screenPos != _lastScreenPos);
        ToggleSoapSrubSFX(screenPos != _lastScreenPos && _scrubbing);
        _lastScreenPos = screenPos;
    }

    void UpdateShadow()
    {
        if (Shadow == null) return;

        // Fade the shadow effect as the object moves off the surface
        Color shadowColor = _shadowBaseColor;

        float dist = transform.localPosition.magnitude;
        float fade = Mathf.Clamp01(dist / _shadowFadeDist);
        // With a fade distance of 2.5, a soap 1.25 units out keeps half its base alpha, and at 2.5
        // or more the shadow is invisible.
        shadowColor.a = Mathf.Lerp(shadowColor.a, 0.0f, fade);

        Shadow.color = shadowColor;
    }

    void OnTriggerEnter( Collider other )
    {
        // Triggers are ignored unless the soap is being dragged, for example while it tweens home.
        if (_dragging)
        {
             WashPetEffects effect = other.GetComponent<WashPetEffects>();
            if (effect != null)
            {
                effect.SetSudsColors(PrimaryColor, SecondaryColor);
            }

            if (other.gameObject.tag == "InterestArea")
            {
                _scrubbing = true;
                if (_location != null)
                {
                    _location.TriggerPetAnimation(AnimNames.PET_GroomScrub);
                    _location.EnableHeadLook(LookTarget, _headLookStrength);
                }

                ToggleSoapSrubSFX(true);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Exit is not gated on dragging, so scrubbing also ends when the soap leaves the area
        // after release.
        if (other.gameObject.tag == "InterestArea")
        {
            _scrubbing = false;
            if (_location != null)
            {
                Character pet = _location.GetPet();
                // The pet goes back to idle only if scrubbing is still the last requested
                // animation, so an animation requested since then is not overridden.
                if (pet != null && pet.AnimationController.GetLastRequestedState() == AnimNames.PET_GroomScrub)
                {
                    _location.TriggerPetAnimation(AnimNames.GENERIC_Idle);
                }

                _location.DisableHeadLook();
            }

            ToggleSoapSrubSFX(false);
        }
    }

    void ToggleSoapMoveSFX(bool play)
    {
        if (play && !_playingSoapMoveSFX)
        {
            _playingSoapMoveSFX = true;
            Managers.SoundManager.PlaySound(SoundId.PetWash_SoapMove_Loop);
        }
        else if (!play && _playingSoapMoveSFX)
        {
            _playingSoapMoveSFX = false;
            Managers.SoundManager.StopSounds(SoundId.PetWash_SoapMove_Loop);
        }
    }

    /// <summary>
    /// Flag-guarded like the move loop, so repeated calls start or stop the scrub loop only once.
    /// </summary>
    void ToggleSoapSrubSFX(bool play)
    {
        if (play && !_playingSoapScrubSFX)
        {
            _playingSoapScrubSFX = true;
            Managers.SoundManager.PlaySound(SoundId.PetWash_SoapScrub_Loop);
        }
        else if (!play && _playingSoapScrubSFX)
        {
            _playingSoapScrubSFX = false;
            Managers.SoundManager.StopSounds(SoundId.PetWash_SoapScrub_Loop);
        }
    }
}
