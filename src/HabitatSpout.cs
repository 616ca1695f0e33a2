/*
 * Runs one water spout in a HabitatSpouts group: it turns on and off through Spine animations and
 * moves a dropped object or an engaged pet between its off and on markers. _ready blocks Select
 * while a turn animation runs, and _on only becomes true when the turn-on animation completes.
 * _objTween holds the one active movement of the occupant, and each new movement kills the
 * previous one. An engaged pet goes SetCharacter, then HopOn, then TurnOn, then the OnIdleTween
 * loop; it leaves through RemoveCharacter, then TurnOff(true), then HopOff, then EndHopOff, which
 * runs the caller's end action. SetControl must be called before TurnOn or HopOff, since both use
 * _control.
 */
using System;
using Red;
using UnityEngine;

public class HabitatSpout : Touchable {
    public SpineUtil Spine;
    public string TurnOnAnim;
    public string TurnOffAnim;
    public string IdleOnAnim;
    public string IdleOffAnim;
    /// <summary>
    /// OffMarker is where the occupant rests while the spout is off and where HopOn lands; OnMarker
    /// is where it rides while the spout is on.
    /// </summary>
    public Transform OffMarker;
    public Transform OnMarker;

    public string PetOnAnim;
    public string PetOffAnim;

    public AudioClip TurnOnSFX;
    public AudioClip LoopOnSFX;

    public InterceptSpout Intercept;

    private HabitatSpouts _control;

    /// <summary>
    /// Cleared as soon as TurnOff starts, but set only when the turn-on animation ends.
    /// </summary>
    private bool _on;

    /// <summary>
    /// The transform that is moved: the MoveTarget for dropped objects, the character's own object
    /// for engaged pets.
    /// </summary>
    private GameObject _obj;
    private Character _pet;

    private RedTween.Set _objTween;
    /// <summary>
    /// The end action passed to RemoveCharacter, kept until EndHopOff runs it.
    /// </summary>
    private Action _hopOffEndAction;

    private AudioSource _waterSound;
    /// <summary>
    /// Handle from PlaySound, used to stop the loop; empty means no water sound is playing, so
    /// TurnOn never starts a second one.
    /// </summary>
    private string _soundInstance;
    private bool _occupied;

    private bool _ready = true;

    public bool IsOn {
        get { return _on; }
    }

    public bool IsOccupied {
        get { return _occupied; }
    }

    public Character OccupyingPet {
        get { return _pet; }
    }

    protected override void Start() {
        base.Start();
    }

    void Update() {
    }

    void OnDestroy() {
        //non-world sounds
        if (Managers.SoundManager != null) {
            Managers.SoundManager.StopSounds(SoundId.WaterSpout);
        }

        if (_objTween != null) {
            _objTween.Kill();
        }
    }

    public void SetControl(HabitatSpouts ctrl) {
        _control = ctrl;
    }

    public void Select() {
        // Taps are ignored while a turn-on or turn-off animation is running.
        if (!_ready) { return; }


        if (_on) {
            TurnOff(false);
        } else {
            TurnOn();
        }
    }


    public void DropOn(EnvObject obj, bool isPet) {
        UnityEngine.Debug.Log("Spout Intercept.");
        _obj = obj.MoveTarget;
        _occupied = true;

        if (isPet) {
            // When isPet is true, obj is expected to be a PetDrag, and its Pet becomes the
            // occupant.
            PetDrag draggedObj = obj as PetDrag;
            _pet = draggedObj.Pet;
        }

        TurnOn();
    }

    /// <summary>
    /// Clears the occupant and re-enables taps, but leaves _on and the water sound as they are.
    /// </summary>
    public void DragOff(bool isPet) {
        if (_objTween != null) {
            _objTween.Kill();
            _objTween = null;
        }

        _obj = null;
        _ready = true;
        _occupied = false;

        UnityEngine.Debug.Log("Spout Disengage");

        if (_pet != null) {
            _pet = null;
        }
    }

    public void SetCharacter(Character character, bool immediate) {
        _pet = character;

        // Taps stay blocked until the next turn animation finishes and sets _ready again.
        _ready = false;
        _occupied = true;
        _obj = character.gameObject;
        if (_pet.DragEnvObject != null) {
            // The shadow is hidden while the pet rides the spout; EndHopOff fades it back in.
            _pet.DragEnvObject.ShadowManager.FadeShadow(false, 0.2f);
        }

        // Hands the pet's drag object to this spout's intercept if another intercept holds it.
        if (Intercept != null && _pet.DragEnvObject != null && _pet.DragEnvObject.InterceptedBy != Intercept) {
            Intercept.NonDragInterceptObject(_pet.DragEnvObject);
        }

        if (immediate) {
            TurnOn();
        } else {
            // If the spout is running it turns off first and hops the pet on after; HopOn's end
            // action then turns the spout on with the pet aboard.
            if (_on) {
                TurnOff(false, HopOn);
            } else {
                HopOn();
            }
        }
    }

    public void RemoveCharacter(Character character, bool immediate, Action endAction) {
        // For a character that is not on this spout, the end action runs at once, so the
        // controller's countdown in Disengage still reaches zero.
        if (_pet != character) {
            if (endAction != null) {
                endAction();
            }

            return;
        }

        _hopOffEndAction = endAction;
        // Immediate removal skips all movement and clears the occupant where it stands.
        if (immediate) {
            if (_objTween != null) {
                _objTween.Kill();
                _objTween = null;
            }

            EndHopOff();
        } else {
            if (_on) {
                TurnOff(true);
            } else {
                HopOff();
            }
        }
    }


    /// <summary>
    /// Squashes and stretches over 0.9 s on track 0, while after 0.2 s tracks 1 and 2 carry the
    /// occupant to OffMarker in a 1.5-unit arc lasting 0.6 s; TurnOn runs when the set ends.
    /// </summary>
    public void HopOn() {
        if (_obj == null) {
            Debug.LogWarning("Tried to Hop on but Object is null.");
            return;
        }

        _objTween = RedTween.CreateSet("anim");
        _objTween.Track().AddScaleTo(_obj, new Vector3(1f, 0.75f, 1f), 0.2f, EaseType.EaseInOutQuad);
        _objTween.Track().AddScaleTo(_obj, new Vector3(1f, 1.25f, 1f), 0.2f, EaseType.EaseInOutQuad);
        _objTween.Track().AddScaleTo(_obj, new Vector3(1f, 1f, 1f), 0.5f, EaseType.EaseInOutQuad);

        _objTween.Track(1).AddWait(0.2f);
        _objTween.Track(1).AddMoveTo(_obj, OffMarker.position, 0.6f, EaseType.EaseInOutQuad);

        _objTween.Track(2).AddWait(0.2f);
        _objTween.Track(2).AddMoveToModifier(_obj, new Vector3(0, 1.5f, 0), 0.3f, EaseType.EaseInOutQuad);
        _objTween.Track(2).AddMoveToModifier(_obj, new Vector3(0, -1.5f, 0), 0.3f, EaseType.EaseInQuad);


        _objTween.SetEndAction(() => {
            _objTween = null;
            TurnOn();
        });
        _objTween.Play();
    }

    public void HopOff() {
        if (_obj == null) {
            Debug.LogWarning("Tried to Hop off but Object is null.");
            return;
        }

        Debug.Log("Hop Off");

        // Needs _pet to be set; the controller supplies a landing point near the spout.
        Vector3 targetP = _control.GetJumpOffTarget(_pet.DragEnvObject);

        _objTween = RedTween.CreateSet("drop");
        _objTween.Track(1).AddWait(0.15f);
        _objTween.Track(1).AddMoveTo(_obj, targetP, 0.6f, EaseType.EaseInOutQuad);

        _objTween.Track(2).AddWait(0.2f);
        _objTween.Track(2).AddMoveToModifier(_obj, new Vector3(0, 1.5f, 0), 0.3f, EaseType.EaseOutQuad);
        _objTween.Track(2).AddMoveToModifier(_obj, new Vector3(0, -1.5f, 0), 0.3f, EaseType.EaseInQuad);


        _objTween.SetEndAction(EndHopOff);
        _objTween.Play();
    }

    /// <summary>
    /// Also needs _pet; the stored end action is cleared after it runs, so it fires at most once.
    /// </summary>
    void EndHopOff() {
        _occupied = false;
        if (_pet.DragEnvObject != null) {
            _pet.DragEnvObject.ShadowManager.FadeShadow(true, 0.2f);
        }
        _pet = null;
        _obj = null;
        if (_hopOffEndAction != null) {
            _hopOffEndAction();
        }

        _hopOffEndAction = null;
    }


    public void TurnOff(bool hopOff, Action offAction = null) {
        _ready = false;

        _on = false;

        // With no Spine animation, the callback never runs, so _ready stays false and offAction is
        // not called.
        if (Spine.Animation != null) {
            Spine.PlayAnimation(TurnOffAnim, false, () => {
                _ready = true;
                if (_waterSound != null) {
                    _waterSound = null;
                }

                Managers.SoundManager.StopSound(_soundInstance);
                _soundInstance = null;

                Spine.PlayAnimation(IdleOffAnim, false);

                if (offAction != null) {
                    offAction();
                }
            });
        }

        // With no occupant, only the spout animation changes.
        if (_obj == null || !_occupied) {
            return;
        }

        if (_objTween != null) {
            _objTween.Kill();
        }

        // The occupant drops to OffMarker in 0.25 s with a brief 1.2 stretch; when hopOff is true,
        // HopOff follows.
        _objTween = RedTween.CreateSet("drop");
        _objTween.Track().AddMoveTo(_obj, OffMarker.position, 0.25f, EaseType.EaseInQuad);

        _objTween.Track(1).AddScaleTo(_obj, new Vector3(1f, 1.2f, 1f), 0.2f, EaseType.EaseInOutQuad);
        _objTween.Track(1).AddScaleTo(_obj, new Vector3(1f, 1f, 1f), 0.1f, EaseType.EaseInOutQuad);
        _objTween.SetEndAction(() => {
            if (hopOff) {
                HopOff();
            }
        });
        _objTween.Play();

        if (!string.IsNullOrEmpty(PetOffAnim) && _pet != null) {
            _pet.AnimationController.GoToState(PetOffAnim);
        }
    }

    public void TurnOn(Action onAction = null) {
        // Turns off every other spout that is on before starting this one.
        _control.TurnOnSpout(this);

        // _ready and _on are only set again in the animation callback below, once the turn-on
        // finishes.
        _ready = false;

        //start looping water sfx if not started
        if (string.IsNullOrEmpty(_soundInstance)) {
            _soundInstance = Managers.SoundManager.PlaySound(SoundId.WaterSpout, null, transform.position);
        }

        Spine.PlayAnimation(TurnOnAnim, false, () => {
            _ready = true;
            _on = true;
            Spine.PlayAnimation(IdleOnAnim, true);

            if (onAction != null) {
                onAction();
            }
        });

        if (_obj == null || !_occupied) {
            return;
        }

        if (_objTween != null) {
            _objTween.Kill();
        }

        // The occupant slides to OnMarker in 0.25 s while track 1 bobs it by +1, -1.2, +0.3 and
        // -0.1; these sum to zero over 1.0 s, so it settles on the marker before the idle loop
        // starts.
        _objTween = RedTween.CreateSet("turnOn");
        _objTween.Track().AddMoveTo(_obj, OnMarker.position, 0.25f, EaseType.Linear);

        _objTween.Track(1).AddMoveToModifier(_obj, new Vector3(0, 1f, 0), 0.25f, EaseType.EaseInOutQuad);
        _objTween.Track(1).AddMoveToModifier(_obj, new Vector3(0, -1.2f, 0), 0.35f, EaseType.EaseInOutQuad);
        _objTween.Track(1).AddMoveToModifier(_obj, new Vector3(0, 0.3f, 0), 0.25f, EaseType.EaseInOutQuad);
        _objTween.Track(1).AddMoveToModifier(_obj, new Vector3(0, -0.1f, 0), 0.15f, EaseType.EaseInOutQuad);

        _objTween.SetEndAction(OnIdleTween);
        _objTween.Play();

        if (!string.IsNullOrEmpty(PetOnAnim) && _pet != null) {
            _pet.AnimationController.GoToState(PetOnAnim);
        }
    }


    /// <summary>
    /// Builds a fully 3D loop at half volume that fades linearly between 12 and 20 units from the
    /// spout.
    /// </summary>
    void LoopWaterSFX() {
        SpatializeInfo info = new SpatializeInfo();
        info.Enabled = true;
        info.SpatialBlend = 1f;
        info.Position = transform.position;
        info.RolloffMode = AudioRolloffMode.Linear;
        info.MinDist = 12;
        info.MaxDist = 20;

        _waterSound = Managers.SoundManager.LoopSound(LoopOnSFX, 0.5f, info);
    }

    /// <summary>
    /// Re-arms itself after each bob until the spout is off; each cycle picks a height of 0.1 to
    /// 0.3 and a half-duration of 0.2 to 0.4 s, and goes up and down by the same height so the
    /// occupant does not drift.
    /// </summary>
    void OnIdleTween() {
        if (!_on) {
            return;
        }

        float height = UnityEngine.Random.Range(0.1f, 0.3f);
        float dur = UnityEngine.Random.Range(0.2f, 0.4f);

        _objTween = RedTween.CreateSet("idle");
        _objTween.Track().AddMoveBy(_obj, new Vector3(0, height, 0), dur, EaseType.EaseInOutQuad);
        _objTween.Track().AddMoveBy(_obj, new Vector3(0, -height, 0), dur, EaseType.EaseInOutQuad);

        _objTween.SetEndAction(OnIdleTween);
        _objTween.Play();
    }
}
