/*
 * Squashes the drum to 0.6 scale in 0.1 s, then bounces it back to full size over 0.55 s. Any
 * running bounce is killed first, so a quick second hit restarts it.
 */
using UnityEngine;

public class HabitatDrum : EnvObject
{
    Red.RedTween.Set _anim;

    protected override void Start()
    {
        base.Start();
    }

    void Update()
    {
        
    }

    public void AnimateDrum()
    {
        if(_anim != null)
        {
            _anim.Kill();
            _anim = null;
        }

        _anim = Red.RedTween.CreateSet();
        _anim.Track(0).AddScaleTo(gameObject, Vector3.one * 0.6f, 0.1f, Red.EaseType.EaseOutQuad);
        _anim.Track(0).AddScaleTo(gameObject, Vector3.one, 0.55f, Red.EaseType.EaseOutBounce);
        _anim.SetEndAction(()=>
        {
            _anim = null;
        });
        _anim.Play();
    }
}
