/*
 * Lifts an engaged character's object on a stream of air. Engage either hops the intercepted
 * object onto the spout and then turns it on, or turns it on at once. Disengage turns it off and,
 * unless immediate, hops the object off before FinishDisengage runs. Every movement is one
 * RedTween set held in _objTween, and each new motion kills the previous one, so one motion drives
 * MoveTarget at a time. While on, OnIdleTween bobs the object in a self-repeating loop, and
 * ToggleSoundLoop keeps the ambient loop from being started twice.
 */
using UnityEngine;
using DG.Tweening;
using Red;
using MovementEffects;

public class JungleSpout : EnvObject 
{
    public SpineUtil SpoutSpine;

    public SpineUtil AirSpine;

    public Transform OffMarker;

    public Transform OnMarker;

    public Transform HopOffTarget;

    public SoundId TurnOnOffSound;

    public SoundId ActiveSoundLoop;

    private bool _ready = false;

    private bool _on = false;

    /// <summary>
    /// Set by Engage; TurnOn puts it in the PickedUp state and TurnOff returns it to Idle and
    /// clears it.
    /// </summary>
    private Character _pet;

    /// <summary>
    /// The single active movement tween; end actions set it back to null.
    /// </summary>
    private Red.RedTween.Set _objTween;

    private System.Action _hopOffEndAction;

    /// <summary>
    /// Guards ToggleSoundLoop so repeated calls neither start a second loop nor stop one that is
    /// not playing.
    /// </summary>
    private bool _playingSFXLoop;

    #region Unity Methods

    public override bool Engageable
    {
        // True while at least one intercept in _myIntercepts is not full; an empty array gives
        // false.
        get
        {
            for (int i = 0; i < _myIntercepts.Length; ++i)
            {
                if (!_myIntercepts[i].IsFull)
                    return true;
            }
            return false;
        }
    }

    private void Start () 
    {
		
	}
	
	private void Update () 
    {
	}

    void OnDestroy()
    {
        ToggleSoundLoop(false);

        if (_objTween != null)
        {
            _objTween.Kill();
            _objTween = null;
        }
    }

    public override void Terminate()
    {
        ToggleSoundLoop(false);
        base.Terminate();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Turning off from a touch never hops the object off.
    /// </summary>
    public void TouchActivate(Touchable touchable)
    {
        if (_on)
        {
            TurnOff(false);
        }
        else
        {
            TurnOn();
        }
    }

    public override void Engage(Character character, bool immediate)
    {
        Debug.Log("Jungle Spout Engage.");
        base.Engage(character, immediate);

        _pet = character;
        // Immediate engagement skips the HopOn animation and turns the spout on at once.
        if (immediate)
        {
            TurnOn();
        }
        else
        {
            HopOn();
        }
    }

    public override void Disengage(Character character, bool immediate, System.Action endAction)
    {
        Debug.Log("Jungle Spout Disengage.");
        // A non-immediate disengage passes hopOff = true, so FinishDisengage waits for the drop
        // and then the hop-off tween; an immediate one runs it right after the drop.
        // PetDrag.StartDrag uses the immediate form.
        if (immediate)
        {
            TurnOff(false, delegate() 
            {
                FinishDisengage(character, immediate, endAction);
            });
        }
        else
        {
            TurnOff(true, delegate() 
            {
                FinishDisengage(character, immediate, endAction);
            });
        }
        // Runs right away, before either tween ends.
        ToggleSoundLoop(false);

    }

    protected override void FinishDisengage(Character character, bool immediate, System.Action endAction)
    {
        base.FinishDisengage(character, immediate, endAction);
    }

    #endregion

    #region Spout Logic

    public void TurnOff(bool hopOff, System.Action offAction = null)
    {
        _ready = false;
        _on = false;

        Managers.SoundManager.PlaySound(TurnOnOffSound);
        SpoutSpine.PlayAnimation("end");
        AirSpine.gameObject.SetActive(false);

        // Without an intercepted object the method returns here, so offAction, and with it
        // FinishDisengage, is not invoked and _pet keeps its value.
        if (MyInterceptedObject == null)
            return;

        if (_objTween != null)
            _objTween.Kill();
        
        _objTween = RedTween.CreateSet("drop", null);

        // Track 0 drops the object to OffMarker in 0.25 s while track 1 stretches it to 1.2 height
        // for 0.2 s and back for 0.1 s, a 0.3 s squash.
        _objTween.Track(0, true).AddMoveTo(MyInterceptedObject.MoveTarget, OffMarker.position, 0.25f, EaseType.EaseInQuad);

        _objTween.Track(1, true).AddScaleTo(MyInterceptedObject.MoveTarget, new Vector3(1f, 1.2f, 1f), 0.2f, EaseType.EaseInOutQuad);
        _objTween.Track(1, true).AddScaleTo(MyInterceptedObject.MoveTarget, new Vector3(1f, 1f, 1f), 0.1f, EaseType.EaseInOutQuad);

        // Decides what follows the drop: a hop-off that receives offAction, or offAction directly.
        _objTween.SetEndAction(delegate () 
        {
            _objTween = null;
            if (hopOff)
            {
                HopOff(offAction);
            }
            else if(offAction != null)
            {
                offAction();
            }

        });

        _objTween.Play();

        // Runs as soon as the tween starts, not when it ends.
        if (_pet != null)
        {
            _pet.AnimationController.GoToState("Idle");
            _pet = null;
        }

    }

    public void TurnOn()
    {
        _ready = false;
        _on = true;

        Managers.SoundManager.PlaySound(TurnOnOffSound);

        // "start" plays once, then its callback switches to the looping "play" animation.
        SpoutSpine.PlayAnimation("start", false, delegate() 
        {
            SpoutSpine.PlayAnimation("play", true);
        });

        AirSpine.gameObject.SetActive(true);
        AirSpine.PlayAnimation("wind", true);

        // Without an intercepted object only the animations and the on/off sound change; the pet
        // state and loop sound are skipped as well.
        if (MyInterceptedObject == null)
            return;
        if (_objTween != null)
            _objTween.Kill();
        
        _objTween = RedTween.CreateSet("turnOn", null);

        // Track 0 slides the object to OnMarker in 0.25 s; track 1 adds vertical offsets of +1,
        // -1.2, +0.3 and -0.1 over 1 s in all, a bounce whose offsets add to zero.
        _objTween.Track(0, true).AddMoveTo(MyInterceptedObject.MoveTarget, OnMarker.position, 0.25f, EaseType.Linear);

        _objTween.Track(1, true).AddMoveToModifier(MyInterceptedObject.MoveTarget, new Vector3(0f, 1f, 0f), 0.25f, EaseType.EaseInOutQuad);
        _objTween.Track(1, true).AddMoveToModifier(MyInterceptedObject.MoveTarget, new Vector3(0f, -1.2f, 0f), 0.35f, EaseType.EaseInOutQuad);
        _objTween.Track(1, true).AddMoveToModifier(MyInterceptedObject.MoveTarget, new Vector3(0f, 0.3f, 0f), 0.25f, EaseType.EaseInOutQuad);
        _objTween.Track(1, true).AddMoveToModifier(MyInterceptedObject.MoveTarget, new Vector3(0f, -0.1f, 0f), 0.15f, EaseType.EaseInOutQuad);

        // Starts the idle bob instead of clearing _objTween, since OnIdleTween replaces it.
        _objTween.SetEndAction(delegate () 
        {
            OnIdleTween();

        });

        _objTween.Play();

        if (_pet != null)
        {
            _pet.AnimationController.GoToState("PickedUp");
        }

        ToggleSoundLoop(true);
    }

    public void HopOn()
    {
        // Checks MoveTarget, not MyInterceptedObject itself.
        if (MyInterceptedObject.MoveTarget == null)
        {
            Debug.LogWarning("Tried to Hop on but Object is null.");
            return;
        }
        
        if (_objTween != null)
            _objTween.Kill();
        
        _objTween = RedTween.CreateSet("anim", null);

        // Track 0 squashes to 0.75, stretches to 1.25 and settles over 0.9 s; tracks 1 and 2 both
        // wait 0.2 s and then run 0.6 s, so the slide to OffMarker and the 1.5-unit up-and-down
        // arc line up as one hop.
        _objTween.Track(0, true).AddScaleTo(MyInterceptedObject.MoveTarget, new Vector3(1f, 0.75f, 1f), 0.2f, EaseType.EaseInOutQuad);
        _objTween.Track(0, true).AddScaleTo(MyInterceptedObject.MoveTarget, new Vector3(1f, 1.25f, 1f), 0.2f, EaseType.EaseInOutQuad);
        _objTween.Track(0, true).AddScaleTo(MyInterceptedObject.MoveTarget, new Vector3(1f, 1f, 1f), 0.5f, EaseType.EaseInOutQuad);

        _objTween.Track(1, true).AddWait(0.2f);

        _objTween.Track(1, true).AddMoveTo(MyInterceptedObject.MoveTarget, OffMarker.position, 0.6f, EaseType.EaseInOutQuad);

        _objTween.Track(2, true).AddWait(0.2f);

        _objTween.Track(2, true).AddMoveToModifier(MyInterceptedObject.MoveTarget, new Vector3(0f, 1.5f, 0f), 0.3f, EaseType.EaseInOutQuad);
        _objTween.Track(2, true).AddMoveToModifier(MyInterceptedObject.MoveTarget, new Vector3(0f, -1.5f, 0f), 0.3f, EaseType.EaseInQuad);

        _objTween.SetEndAction(delegate () 
        {
            _objTween = null;
            // The hop ends by turning the spout on, which starts the lift and then the idle bob.
            TurnOn();
        });

        _objTween.Play();
    }

    public void HopOff(System.Action endAction)
    {
        if (MyInterceptedObject.MoveTarget == null)
        {
            Debug.LogWarning("Tried to Hop off but Object is null.");
            return;
        }
        if (_objTween != null)
            _objTween.Kill();
        Debug.Log("Hop Off");
        // The tween steps use this local rather than reading MyInterceptedObject again.
        GameObject target = MyInterceptedObject.MoveTarget;
        _objTween = RedTween.CreateSet("hopOff", null);

        // Track 1 slides to HopOffTarget after 0.15 s and ends at 0.75 s; track 2 arcs 1.5 units
        // up and down after 0.2 s and ends at 0.8 s.
        _objTween.Track(1, true).AddWait(0.15f);

        _objTween.Track(1, true).AddMoveTo(target, HopOffTarget.position, 0.6f, EaseType.EaseInOutQuad);

        _objTween.Track(2, true).AddWait(0.2f);


        _objTween.Track(2, true).AddMoveToModifier(target, new Vector3(0f, 1.5f, 0f), 0.3f, EaseType.EaseOutQuad);
        _objTween.Track(2, true).AddMoveToModifier(target, new Vector3(0f, -1.5f, 0f), 0.3f, EaseType.EaseInQuad);

        _objTween.SetEndAction(delegate () 
        {
            _objTween = null;
            if (endAction != null)
            {
                endAction();
            }
        });

        _objTween.Play();

    }

    void OnIdleTween()
    {
        // The _on check ends the loop once TurnOff has run, even if the idle tween was not killed.
        if (!_on)
            return;

        // Each cycle picks a fresh height and duration: with dist 0.2 and time 0.3 the object
        // rises 0.2 over 0.3 s and returns, a 0.6 s bob.
        float dist = UnityEngine.Random.Range(0.1f, 0.3f);
        float time = UnityEngine.Random.Range(0.2f, 0.4f);

        _objTween = RedTween.CreateSet("idle", null);

        _objTween.Track(0, true).AddMoveBy(MyInterceptedObject.MoveTarget, new Vector3(0f,  dist, 0f), time, EaseType.EaseInOutQuad);
        _objTween.Track(0, true).AddMoveBy(MyInterceptedObject.MoveTarget, new Vector3(0f, -dist, 0f), time, EaseType.EaseInOutQuad);

        // Re-schedules itself, so the bob repeats until _on is false or the tween is killed.
        _objTween.SetEndAction(delegate () 
        {
            OnIdleTween();
        });

        _objTween.Play();
    }

    #endregion

    #region Private Methods

    void ToggleSoundLoop(bool play)
    {
        if (play && !_playingSFXLoop)
        {
            _playingSFXLoop = true;
            // Played at the spout's position; StopSounds later stops it by its id.
            Managers.SoundManager.PlaySound(ActiveSoundLoop,null,gameObject.transform.position);
        }
        else if (!play && _playingSFXLoop)
        {
            _playingSFXLoop = false;
            Managers.SoundManager.StopSounds(ActiveSoundLoop);
        }
    }

    #endregion

}
