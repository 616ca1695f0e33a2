/*
 * Drives one butterfly that a ButterflyDirector places, forwards taps for and sends between
 * landing points. GoToLanding marks it active and builds a three-track tween: a straight move,
 * vertical bobbing and per-step depth sorting. When the set ends, Arrive returns it to idle and
 * runs the director's callback once. Depth is recomputed from the butterfly's z against the
 * environment's back wall.
 */
using UnityEngine;

using Red;

public class ButterflyController : Touchable {
    public string Fly;
    public string Idle;
    public SpineUtil SpineFly;

    private int _currentLanding;
    private ButterflyDirector _director;
    private System.Action _arriveAction;
    private bool _active;

    public bool IsActive { get { return _active; } }
    public int Location { get { return _currentLanding; } }

    // Update is called once per frame
    void Update () {
    }

    void OnDestroy () {
        RedTween.KillTweensWithTag( "butterfly" );
    }

    public void Initialize (ButterflyDirector director, int landingPoint, Vector3 position) {
        _director = director;
        transform.position = position;
        _currentLanding = landingPoint;
        UpdateSort (0f);
        SpineFly.PlayAnimation (Idle, true, Arrive, 0.8f);
    }

    protected override void Activate (Vector3 position, Vector3 hitPoint, ActivateType type) {
        // The controller never picks its own destination; the director chooses a free landing and
        // calls GoToLanding back.
        _director.TapButterfly (this);
    }

    public void GoToLanding (int landingId, Vector3 pos, System.Action end) {
        _active = true;
        _currentLanding = landingId;
        _arriveAction = end;
        SpineFly.PlayAnimation (Fly, true);
        var dist = Vector3.Distance (transform.position, pos);
        // Example: dist 10 gives time 2, loops FloorToInt(1.5) = 1 and xDur 1.4 / 2 = 0.7.
        var time = dist * 0.2f;
        var loops = Mathf.FloorToInt (dist * 0.15f);
        var xDur = (time * 0.7f) / (loops * 2);
        Debug.Log ("Dist: " + dist + " - time: " + time + " - loops: " + loops);

        RedTween.Set flySeq = RedTween.CreateSet("butterfly");
        flySeq.Track (0).AddMoveTo (gameObject, pos, time+1.5f, EaseType.EaseInOutCubic);


        // Track 1 lasts 1.5 + 2·loops·xDur + 0.3·time = time + 1.5 when loops > 0, matching track
        // 0, and its offsets sum to zero. Below about 6.67 units loops is 0 and no bob pairs are
        // added.
        flySeq.Track (1).AddMoveToModifier (gameObject, new Vector3 (0, 1.5f, 0), 0.4f, EaseType.EaseOutQuad);
        flySeq.Track (1).AddMoveToModifier (gameObject, new Vector3 (0, -1f, 0), 0.5f, EaseType.EaseInOutQuad);
        flySeq.Track (1).AddMoveToModifier (gameObject, new Vector3 (0, .5f, 0), 0.6f, EaseType.EaseInOutQuad);
        for (int i = 0; i < loops; i++) {
            flySeq.Track (1).AddMoveToModifier (gameObject, new Vector3 (0, -1f, 0), xDur, EaseType.EaseInOutQuad);
            flySeq.Track (1).AddMoveToModifier (gameObject, new Vector3 (0, 1f, 0), xDur, EaseType.EaseInOutQuad);
        }
        flySeq.Track (1).AddMoveToModifier (gameObject, new Vector3 (0, -1f, 0), time * 0.3f, EaseType.EaseInQuad);

        flySeq.Track (2).AddStepFunction (UpdateSort, time + 1.5f);

        flySeq.SetEndAction (Arrive);
        flySeq.Play ();
    }

    private void Arrive () {
        _active = false;
        SpineFly.PlayAnimation (Idle, true, null, 0.8f);
        // Cleared after running so the callback fires at most once per flight.
        if (_arriveAction != null) {
            _arriveAction ();
            _arriveAction = null;
        }
    }

    private void UpdateSort (float val) {
        var z = gameObject.transform.position.z;
        if (z > _director.Sorter.Env.SpriteSortBackWall) {
            return;
        }
        // Behind the back wall (larger z) the depth is left as it was. Example: wall 10 and z 7
        // give 15 · 5 = 75; z 9 gives 25, raised to the floor of 30.
        int posSort = Mathf.RoundToInt ((_director.Sorter.Env.SpriteSortBackWall - z) * 5);
        var sort = posSort * 5;
        if (sort < 30) sort = 30;
        SpineFly.SetDepth (sort);
    }
}
