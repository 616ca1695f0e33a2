/*
 * Moves Ship in a loop from StartMarker to EndMarker over TransitTime, jumping back to the start
 * each time it arrives. Select kills the sail tween, shows the bubbles and nudges the ship 0.75
 * units left. The sinking animation starts after 0.75 seconds, and Restart runs after 4.5 more.
 * Restart clears _selected, so the ship can be selected again.
 */
using UnityEngine;
using Spine;

public class BeachSailingShip : Touchable
{
    public SpineUtil Spine;
    public Transform StartMarker;
    public Transform EndMarker;
    public float TransitTime;
    public GameObject BubbleFX;
    public GameObject Ship;

    bool _selected;
    Red.RedTween.Set _tween;
    bool _ready = true;

    void Start()
    {
        Restart();
    }

    void Update()
    {

    }

    void OnDestroy()
    {
        if(_tween != null)
        {
            _tween.Kill();
        }
    }

    public void Select()
    {
        if(!_ready || _selected)
            return;

        if(_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }

        BubbleFX.SetActive(true);
        _tween = Red.RedTween.CreateSet("sink ship");

        _tween.Track(0).AddWait(0.75f, ()=>
        {
            Spine.Reset();
            Spine.PlayAnimation("sinking", false);
        });
        // The waits on track 0 run in sequence, so Restart fires 0.75 + 4.5 = 5.25 seconds after
        // Select.
        _tween.Track(0).AddWait(4.5f, Restart);

        _tween.Track(1).AddMoveBy(Ship, new Vector3(-0.75f,0f,0f), 0.75f, Red.EaseType.EaseOutQuad);

        _tween.Play();
        _selected = true;
    }

    void Restart()
    {
        _tween = null;
        Ship.transform.position = StartMarker.position;
        Spine.PlayAnimation("sailing", false);
        BubbleFX.SetActive(false);
        _tween = Red.RedTween.CreateSet("sail");
        _tween.Track(0).AddMoveTo(Ship, EndMarker.position, TransitTime, Red.EaseType.Linear);

        _tween.SetEndAction(Restart);
        _tween.Play();
        _selected = false;
    }
}
