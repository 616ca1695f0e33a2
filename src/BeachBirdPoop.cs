/*
 * Plays a poop animation when Poop is called, then shows the splat sprite at full opacity, waits
 * one second and fades it out linearly over three. Splat kills any running splat tween first, so a
 * new poop restarts the fade. _splatAnim clears itself when the fade ends.
 */
using Spine;
using UnityEngine;

public class BeachBirdPoop : Touchable
{
    public SpineUtil Anim;
    public SpriteRenderer SplatImg;

    Red.RedTween.Set _splatAnim;
    int _poopCount;
    bool _ready = true;

    protected override void Start()
    {
        base.Start();
    }

    void Update()
    {

    }

    void OnDestroy()
    {
        if(_splatAnim != null)
        {
            _splatAnim.Kill();
            _splatAnim = null;
        }
    }

    public void Poop()
    {
        if(!_ready)
            return;

        _poopCount++;
        Anim.PlayAnimation("poop", false, Splat);
    }

    void Splat()
    {
        _ready = true;
        if(_splatAnim != null)
        {
            _splatAnim.Kill();
            _splatAnim = null;
        }

        SplatImg.color = new Color(1f, 1f, 1f, 1f);
        _splatAnim = Red.RedTween.CreateSet("splat");
        _splatAnim.Track(0).AddWait(1.0f);
        _splatAnim.Track(0).AddStepFunction(FadeSplat, 3.0f, Red.EaseType.Linear);
        _splatAnim.SetEndAction(()=>
        {
            _splatAnim = null;
        });
        _splatAnim.Play();
    }

    void FadeSplat(float val)
    {
        // val runs from 0 to 1 over the three seconds, so alpha goes from 1 to 0.
        SplatImg.color = new Color(1f, 1f, 1f, 1f - val);
    }
}
