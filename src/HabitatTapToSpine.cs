/*
 * Plays a spine reaction on each tap. When TriggerTaps is positive, every TriggerTaps-th tap plays
 * a trigger instead. The trigger locks out taps and may show an effect after FXDelay. After its
 * idle, ResetTime passes, then Reset unlocks taps, hides the effect and plays the reset or idle
 * animation.
 */
using UnityEngine;

using Red;

public class HabitatTapToSpine : Touchable {
    public SpineUtil Spine;
    public string TapAnim;
    public string TapIdleAnim;
    public string TriggerIdleAnim;
    public string ResetAnim;

    public string TriggerAnim;
    public float ResetTime;
    public int TriggerTaps;

    public SoundId TapSound;
    public SoundId TriggerSound;
    public SoundId ResetSound;

    public GameObject TriggerFX;
    public float FXDelay;

    private int _taps;
    private RedTween.Set _tween;
    private bool _useTrigger;
    private bool _ready = true;

    // Use this for initialization
    protected override void Start () {
        // Zero or negative TriggerTaps sends every tap down the plain tap path.
        _useTrigger = TriggerTaps > 0;
        base.Start ();
    }

    // Update is called once per frame
    void Update () {

    }

    void OnDestroy() {
		RedTween.KillTweensWithTag( "triggerFX" );
		if(_tween != null ) {
			_tween.Kill();
		}
    }

    public override void Tap (Vector3 position, Vector3 hitPoint) {
        // Taps during a trigger are dropped and not counted.
        if (!_ready) {
            return;
        }
        _taps++;
        // Example with TriggerTaps 3: taps one and two play TapAnim, the third plays TriggerAnim
        // and resets the count.
        if (_useTrigger && _taps >= TriggerTaps) {
            _taps = 0;
            _ready = false;
            // SoundId.Unkknown marks an unset sound, so nothing is played for it.
            if (TriggerSound != SoundId.Unkknown) {
                Managers.SoundManager.PlaySound (TriggerSound, null);
            }
            Spine.PlayAnimation (TriggerAnim, false, TriggerIdle, 1f);
            if (TriggerFX != null) {
            	RedTween.Wait( FXDelay, () => {
                    TriggerFX.SetActive (true);
                }, "triggerFX");
            }
        } else {
            if (TapSound != SoundId.Unkknown) {
                Managers.SoundManager.PlaySound (TapSound, null);
            }
            Spine.PlayAnimation (TapAnim, false, TapIdle, 1f);
        }
    }

    private void TriggerIdle () {
        // The timer starts before the idle check, so Reset still runs when no trigger idle
        // animation is set; the stored handle lets OnDestroy kill it.
        _tween = RedTween.Wait( ResetTime, () => {
			Reset();
        });
        if (string.IsNullOrEmpty (TriggerIdleAnim)) {
            return;
        }
        Spine.PlayAnimation (TriggerIdleAnim, true);
    }

    private void TapIdle () {
        if (string.IsNullOrEmpty (TapIdleAnim)) {
            return;
        }
        Spine.PlayAnimation (TapIdleAnim, true);
    }

    private void Reset () {
        _ready = true;
		_tween = null;
        if (TriggerFX != null) {
            TriggerFX.SetActive (false);
        }
        if (string.IsNullOrEmpty (ResetAnim)) {
            if (!string.IsNullOrEmpty (TapIdleAnim)) {
                Spine.PlayAnimation (TapIdleAnim, true);
            }
        } else {
            if (ResetSound != SoundId.Unkknown) {
                Managers.SoundManager.PlaySound (ResetSound, null);
            }
            Spine.PlayAnimation (ResetAnim, false, TapIdle, 1f);
        }
    }
}
