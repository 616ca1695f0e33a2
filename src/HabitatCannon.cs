/*
 * A cannon the player aims by dragging and fires by lighting its fuse. The rotate calls turn
 * screen-space drag angles around the pivot into a z rotation clamped to 0–90 degrees. LightFuse
 * runs the fuse flame for two seconds and then calls Fire, which plays the animation and schedules
 * the effects, the reaction signal, readiness and cleanup. If the load intercept holds an object,
 * it is thrown in an arc shaped by the pivot angle; otherwise confetti shows. The tweens and
 * timers share one tag, so OnDestroy cancels them together.
 */
using UnityEngine;
using Spine;

public class HabitatCannon : EnvObject
{
    public Transform Pivot;
    public GameObject Confetti;
    public GameObject Blast;
    public GameObject FuseFire;
    public SpriteRenderer Fuse;
    public SpineUtil Cannon;
    public DragIntercept CannonLoadIntercept;

    const string _tweenTag = "CannonTween";
    public float ReactRange = 10.0f;

    Vector2 _originalTouch;
    float _originalRot;
    float _originalAngle;
    Vector2 _cannonScreenPos;

    Camera _cam;
    bool _ready;

    int _fireCount;
    bool _dragAudioActive = false;

    protected override void Start()
    {
        base.Start();

        if(Managers.LocationManager != null && Managers.LocationManager.GetCurrentLocation<HabitatLocation>() != null)
        {
            _cam = Managers.LocationManager.GetCurrentLocation<HabitatLocation>().Env.EnvCam;
        }

        _ready = true;
    }

    void Update()
    {
        
    }

    void OnDestroy()
    {
        Red.RedTween.KillTweensWithTag(_tweenTag);
        return;
    }

    public void LightFuse()
    {
        if(!_ready)
            return;

        Debug.Log("Fuse Is lit.");
        // _ready stays false until the one-second timer in Fire, so the fuse cannot be relit while
        // it burns.
        _ready = false;
        Managers.SoundManager.PlaySound(SoundId.CannonLit);

        FuseFire.SetActive(true);
        Red.RedTween.LocalMoveBy(FuseFire, new Vector3(0f,-0.4f,0f), 2f, Red.EaseType.Linear, Fire, 0.0f, _tweenTag);
    }

    public void TiltUp()
    {
        Red.RedTween.Set tween = Red.RedTween.CreateSet(_tweenTag);
        tween.Track(0).AddLocalRotateTo(Pivot.gameObject, Vector3.zero, 0.25f, Red.EaseType.EaseInOutQuad);
        tween.Play();
    }

    public void TiltTo(Vector3 angle)
    {
        Red.RedTween.Set tween = Red.RedTween.CreateSet(_tweenTag);
        tween.Track(0).AddLocalRotateTo(Pivot.gameObject, angle, 0.25f, Red.EaseType.EaseInOutQuad);
        tween.Play();
    }

    public void Fire()
    {
        if(Cannon != null)
        {
            Cannon.PlayAnimation("animation", false, () =>
            {
                if(Cannon != null)
                    Cannon.Reset();
            });
        }

        Managers.SoundManager.PlaySound(SoundId.CannonFire);
        _fireCount++;

        // Timers fire at 0.15 s (effects and reaction), 1 s (ready again, flame reset) and 2.4 s
        // (blast and confetti hidden).
        Red.RedTween.Wait(0.15f, () =>
        {
            PlayFireEffects();
            ReactInfo info = new ReactInfo();
            info.Source = transform;
            info.FaceSource = true;
            info.Range = ReactRange;
            Signal.Send(SignalType.TriggerReaction, info);
        }, _tweenTag);

        Red.RedTween.Wait(1f, () =>
        {
            _ready = true;
            FuseFire.SetActive(false);
            FuseFire.transform.localPosition = Vector3.zero;
        }, _tweenTag);

        Red.RedTween.Wait(2.4f, () =>
        {
            Confetti.SetActive(false);
            Blast.SetActive(false);
        }, _tweenTag);
    }

    public void PlayFireEffects()
    {
        if(CannonLoadIntercept.IsFull)
        {
            Blast.SetActive(true);

            EnvObject go = CannonLoadIntercept.Load;

            go.MoveTarget.SetActive(true);
            go.MoveTarget.transform.localScale = Vector3.one;
            go.MoveTarget.transform.position = CannonLoadIntercept.transform.position + new Vector3(0f, -0.5f, 0f);

            // The distance peaks at a 60-degree pivot, where it is 3600 * 0.0025 = 9 units. At 0
            // degrees it is 0, and at 90 degrees it is (3600 - 900) * 0.0025 = 6.75.
            float targetXMod = (-Mathf.Pow(60f - Pivot.localEulerAngles.z , 2.0f) + 3600f) * 0.0025f;
            // The offset is taken from this cannon's MoveTarget, not the load's, and the result
            // then goes through the map's VerifyDestination.
            Vector3 targetLoc = new Vector3(MoveTarget.transform.position.x - targetXMod, MoveTarget.transform.position.y, MoveTarget.transform.position.z);
            targetLoc = _map.VerifyDestination(go, targetLoc, true);

            // The height falls as the pivot rises. At 0 degrees it is 81 * 0.06 = 4.86, so
            // tossTime is 0.736 s. At 90 degrees 9 squared cancels 81, giving height 0 and time
            // 0.25 s.
            float tossHeight = (-Mathf.Pow(Pivot.localEulerAngles.z*0.1f, 2.0f) + 81f) *0.06f;
            float tossTime = 0.25f + tossHeight * 0.1f;

            Red.RedTween.Set tween = Red.RedTween.CreateSet(_tweenTag);
            tween.Track(0).AddMoveTo(go.MoveTarget, targetLoc, tossTime, Red.EaseType.Linear);
            // The up and down offsets, each half of tossTime, ride on the straight move of track 0
            // to make the arc.
            tween.Track(1).AddMoveToModifier(go.MoveTarget, new Vector3(0f, tossHeight ,0f), tossTime*0.5f, Red.EaseType.EaseOutQuad);
            tween.Track(1).AddMoveToModifier(go.MoveTarget, new Vector3(0f, -tossHeight ,0f), tossTime*0.5f, Red.EaseType.EaseInQuad);

            // Sort order and shadow update only during the first half-second of flight; the end
            // action updates them once more.
            tween.Track(2).AddStepFunction( (float t)=>
            {
                go.UpdateSpriteOrder();
                go.ShadowManager.UpdateShadow(false);
            }, 0.5f, Red.EaseType.Linear );

            tween.SetEndAction (()=>
            {
                CannonLoadIntercept.ReleaseObject();
                go.UpdateSpriteOrder();
                go.ShadowManager.UpdateShadow(false);
            });

            tween.Play();
            go.ShadowManager.FadeShadow(true, 0.25f, false);

        }
        else
        {
            Confetti.SetActive(true);
            Blast.SetActive(true);
        }
    }

    public void StartRotate(Vector3 position)
    {
        _originalTouch = (Vector2)position;
        _originalRot = Pivot.localEulerAngles.z;
        _cannonScreenPos = (Vector2)_cam.WorldToScreenPoint(Pivot.transform.position);
        Vector2 diff = _cannonScreenPos - _originalTouch;
        // Vector2.Angle is unsigned (0–180), so touches right of the pivot are negated to give a
        // signed angle.
        _originalAngle = Vector2.Angle(Vector2.up, diff);
        if(position.x > _cannonScreenPos.x)
        {
            _originalAngle *= -1f;
        }
        Debug.Log("Angle: " + _originalAngle + " - Rot: " + _originalRot);
    }

    public void ContinueRotate(Vector3 position, Vector3 delta)
    {
        Vector2 diff = _cannonScreenPos - (Vector2)position;
        float angle = Vector2.Angle(Vector2.up, diff);
        if(position.x > _cannonScreenPos.x)
        {
            angle *= -1;
        }

        // Example: starting at rotation 30, with the angle moving from 10 to -20, rotMod is 30 and
        // finalAngle is 60.
        float rotMod = (_originalAngle - angle);
        float finalAngle = (_originalRot + rotMod) % 360f;
        // C# % keeps the sign, so negative sums stay below 0 and snap to 0, as do values past 225.
        // Values between 90 and 225 clamp to 90.
        if(finalAngle > 225f || finalAngle < 0f)
        {
            finalAngle = 0f;
        }
        else if(finalAngle > 90f)
        {
            finalAngle = 90f;
        }

        Pivot.localEulerAngles = new Vector3(0f, 0f, finalAngle);

        // Only one drag sound plays at a time; the flag is cleared in the sound's callback.
        if(_dragAudioActive == false)
        {
            _dragAudioActive = true;
            Managers.SoundManager.PlaySound(SoundId.CannonMove, () => { _dragAudioActive = false; });
        }
    }

    public void EndRotate(Vector3 position)
    {
    }
}
