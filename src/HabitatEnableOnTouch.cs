/*
 * Shows ObjectToEnable when it is touched or tapped, with ActOnTouch choosing which input counts.
 * Without Toggle the object hides itself after DisableTime; with Toggle each activation flips it
 * on or off. Each activation locks input until RefreshTime passes. The timers are tagged with the
 * object's name so that OnDestroy can cancel them.
 */
using UnityEngine;

public class HabitatEnableOnTouch : Touchable
{
    public GameObject ObjectToEnable;
    public float DisableTime;
    public float RefreshTime;
    public bool Toggle;
    public SoundId DisableSound;

    bool _on;
    bool _ready = true;

    protected override void Start()
    {
        ObjectToEnable.SetActive(false);
        _ready = true;
        base.Start();
    }

    public override void Touch(Vector3 position, Vector3 hitPoint)
    {
        if(!ActOnTouch)
            return;

        if(!_ready)
            return;

        Activate();
    }

    public override void Tap(Vector3 position, Vector3 hitPoint)
    {
        if(ActOnTouch)
            return;

        if(!_ready)
            return;

        Activate();
    }

    void DisableObject()
    {
        _on = false;
        ObjectToEnable.SetActive(false);
        // Disabling also schedules the refresh, so a toggled-off object can be activated again
        // after RefreshTime.
        Red.RedTween.Wait(RefreshTime, RefreshTouchable, ObjectToEnable.name+"_ready");
        if(DisableSound != SoundId.Unkknown)
            Managers.SoundManager.PlaySound(DisableSound, null, transform.position);
    }

    void EnableObject()
    {
        _on = true;
        ObjectToEnable.SetActive(true);
        Red.RedTween.Wait(RefreshTime, RefreshTouchable, ObjectToEnable.name+"_ready");
        // Each enable without Toggle starts its own hide timer.
        if(!Toggle)
            Red.RedTween.Wait(DisableTime, DisableObject, ObjectToEnable.name + "_wait");
        if(Shake && ShakeComponent != null) ShakeComponent.Shake();
        if(ActivateSound != SoundId.Unkknown) Managers.SoundManager.PlaySound(ActivateSound, null, transform.position);
    }

    void RefreshTouchable()
    {
        _ready = true;
    }

    void OnDestroy()
    {
        Red.RedTween.KillTweensWithTag(ObjectToEnable.name+"_wait");
        Red.RedTween.KillTweensWithTag(ObjectToEnable.name+"_ready");
    }

    void Activate()
    {
        _ready = false;

        // With Toggle off, this always enables, even when the object is already on.
        if(!Toggle || !_on)
            EnableObject();
        else
            DisableObject();
    }
}
