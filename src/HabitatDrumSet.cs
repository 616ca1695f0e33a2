/*
 * Runs a set of drums, using the touched Touchable's Id as the index into Drums, DrumFX and
 * _animations. Each hit plays that drum's sound, spawns its effect if one exists and bounces it.
 * Each hit also sends a dance reaction, through one ReactInfo built in Start, to listeners within
 * ReactRange.
 */
using UnityEngine;
using System.Collections.Generic;

public class HabitatDrumSet : EnvObject
{
    public List<GameObject> DrumFX;
    public List<Touchable> Drums;

    Red.RedTween.Set[] _animations;

    ReactInfo _reactInfo;
    public float ReactRange = 5.0f;

    protected override void Start()
    {
        base.Start();
        _reactInfo = new ReactInfo();
        _reactInfo.Source = transform;
        _reactInfo.FaceForward = true;
        _reactInfo.Range = ReactRange;
        _reactInfo.WaitOverride = 3f;

        string[] anims = new string[]{AnimNames.PET_DanceReact1, AnimNames.PET_DanceReact2};
        _reactInfo.RandomReactAnims = new List<string>(anims);

        // There is one tween slot per drum, so each bounce is restarted on its own. AnimateDrum
        // needs Start to have run first.
        _animations = new Red.RedTween.Set[Drums.Count];
    }

    public void TouchDrum(Touchable touchable)
    {
        Debug.Log("Hit Drum: " + touchable.Id);

        // Ids outside 0 to Drums.Count - 1 are ignored. DrumFX may be shorter than Drums, so its
        // length is checked again below.
        if(touchable.Id >= Drums.Count || touchable.Id < 0)
            return;

        if(Drums[touchable.Id] == null)
            return;

        Managers.SoundManager.PlaySound(SoundId.SteelDrum, touchable.Id);

        if(DrumFX.Count > touchable.Id && DrumFX[touchable.Id] != null)
        {
            PlayFX(touchable.Id, touchable.gameObject.transform.position);
        }

        AnimateDrum(touchable.Id, touchable.gameObject);
        Signal.Send(SignalType.TriggerReaction, _reactInfo);
    }

    void PlayFX(int index, Vector3 position)
    {
        GameObject go = Instantiate(DrumFX[index], gameObject.transform.parent);
        go.transform.position = position;
        go.SetActive(true);
    }

    public void AnimateDrum(int index, GameObject go)
    {
        if(_animations[index] != null)
        {
            _animations[index].Kill();
            _animations[index] = null;
        }

        _animations[index] = Red.RedTween.CreateSet();
        _animations[index].Track(0).AddScaleTo(go, Vector3.one * 0.6f, 0.1f, Red.EaseType.EaseOutQuad);
        _animations[index].Track(0).AddScaleTo(go, Vector3.one, 0.55f, Red.EaseType.EaseOutBounce);
        _animations[index].SetEndAction(()=>
        {
            // The lambda captures index, so a finished tween clears only its own drum's slot.
            _animations[index] = null;
        });
        _animations[index].Play();
    }
}
