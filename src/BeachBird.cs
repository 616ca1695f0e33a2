/*
 * Chirps on each tap, and when the tap count reaches TapThreshold it chirps once more, then flies
 * off, hides and pops back up at its ReturnPoint. _ready ignores taps from the start of the flight
 * until Return runs, and _taps resets to zero when the bird flies. _anim holds whichever tween is
 * running (the flight set, the one-second wait or the pop-up move) so that OnDestroy can kill it.
 * Fly also sends a reaction signal to listeners within ReactRange.
 */
using Spine;
using UnityEngine;

public class BeachBird : Touchable
{
    public int TapThreshold;
    public Transform ReturnPoint;
    public SpineUtil Anim;

    public float ReactRange = 10.0f;

    int _taps;

    Red.RedTween.Set _anim;
    bool _ready;

    protected override void Start()
    {
        _ready = true;
        base.Start();
    }

    void Update()
    {

    }

    public override void Tap(Vector3 position, Vector3 hitPoint)
    {
        if(!_ready)
            return;

        Debug.Log("Tap Bird: ");

        _taps++;
        // This is an equality test. With TapThreshold 3, taps one and two only chirp and the third
        // starts the flight. A threshold of zero or less is never reached.
        if(_taps == TapThreshold) 
        {
            _ready = false;
            _taps = 0;
            Sing(Fly);
        }
        else
        {
            Sing();
        }
    }

    void OnDestroy()
    {
        if(_anim != null)
        {
            _anim.Kill();
            _anim = null;
        }
    }

    void Sing(System.Action end = null)
    {
        Managers.SoundManager.PlaySound(SoundId.SeagullSqueek, Id, null, Vector3.zero);
        Anim.PlayAnimation("chirp", false, end);
    }

    void Fly()
    {
        Debug.Log("Fly");
        Vector3 endPos = ReturnPoint.position + new Vector3(-9f, 7f, -3f);

        Anim.PlayAnimation("fly", true);
        Anim.SetDepth(1000);

        float hopHeight = Random.Range(0.75f, 1.25f);
        float landHeight = Random.Range(-1.0f, -1.5f);
        float xMov = Random.Range(-5f, -10f);

        _anim = Red.RedTween.CreateSet("flyAnim");
        // Track 0 hops up, dips below the return point, then rises 8 units, taking 0.25 + 0.55 +
        // 0.85 = 1.65 seconds. That matches the 1.65-second offset on track 1.
        _anim.Track(0).AddMoveTo(gameObject, ReturnPoint.position + new Vector3(0f, hopHeight, 0f), 0.25f, Red.EaseType.EaseOutQuad);
        _anim.Track(0).AddMoveTo(gameObject, ReturnPoint.position + new Vector3(0f, landHeight, 0f), 0.55f, Red.EaseType.EaseInOutCubic);
        _anim.Track(0).AddMoveTo(gameObject, ReturnPoint.position + new Vector3(0f, 8f, 0f), 0.85f, Red.EaseType.EaseInCubic);
        _anim.Track(1).AddMoveToModifier(gameObject, new Vector3(xMov, 0f, -3f), 1.65f, Red.EaseType.EaseInCubic);

        _anim.SetEndAction(EndFlyAway);
        _anim.Play();

        Managers.SoundManager.PlaySound(SoundId.SeagullFly, Id);

        // React
        ReactInfo info = new ReactInfo();
        info.Source = transform;
        info.FaceSource = true;
        info.Range = ReactRange;
        info.ReactAnimOverride = AnimNames.PET_LookUp;
        Signal.Send(SignalType.TriggerReaction, info);
    }

    void EndFlyAway()
    {
        Anim.GameObj.SetActive(false);
        Anim.Loop(false);

        // This replaces the finished flight set, so OnDestroy can still cancel the pending return.
        _anim = Red.RedTween.Wait(1f, Return);
    }

    void Return()
    {
        _ready = true;

        gameObject.transform.localPosition = Vector3.zero;
        Anim.SetDepth(220);

        Anim.GameObj.SetActive(true);
        Anim.PlayAnimation("popup", false);

        // The bird starts one unit below its local origin and moves up by one, so it ends at the
        // origin.
        gameObject.transform.localPosition = new Vector3(0, -1, 0);
        _anim = Red.RedTween.LocalMoveBy(gameObject, new Vector3(0, 1, 0), 0.5f, Red.EaseType.EaseOutQuad);
    }
}
