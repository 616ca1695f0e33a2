/*
 * Intercepts a dragged object for a cannon. The object hops into the barrel while the cannon tilts
 * up; then the object is hidden and the cannon returns to its earlier tilt. CannonLoad exposes the
 * held object until ReleaseObject clears it.
 */
using UnityEngine;
using Red;

public class InterceptCannon : DragIntercept
{
    public HabitatCannon Cannon;

    public EnvObject CannonLoad { get { return _obj; } }
    
    public override void InterceptObject (EnvObject obj) { 
        base.InterceptObject (obj);
    }

    public override void ReleaseObject () {
        _obj = null;
    }

    protected override void InterceptAnimation (System.Action endAction) {
        HopIntoCannon (_obj, endAction);
    }

    private void HopIntoCannon (EnvObject obj, System.Action endAction) {
        // Saved before TiltUp so the end action can restore the earlier tilt.
        var cannonTilt = Cannon.Pivot.localEulerAngles;
        Cannon.TiltUp ();

        var sequence = RedTween.CreateSet ("hop", null);
        sequence.Track (0).AddScaleTo (obj.MoveTarget, new Vector3 (1f, 1.25f, 1f), 0.15f, EaseType.EaseInOutQuad);
        sequence.Track (0).AddScaleTo (obj.MoveTarget, new Vector3 (0.8f, 0.8f, 0.8f), 0.25f, EaseType.EaseInOutQuad);
        // Over 0.5 s the object moves just above the pivot; track 2 adds a 2-unit arc up and back
        // down, and track 0 shrinks it to 0.8.
        sequence.Track (1).AddMoveTo (obj.MoveTarget, Cannon.Pivot.position + new Vector3 (.1f, 1f, 0), 0.5f, EaseType.EaseInOutQuad);
        sequence.Track (2).AddMoveToModifier (obj.MoveTarget, new Vector3(0, 2f, 0), 0.25f, EaseType.EaseOutCubic);
        sequence.Track (2).AddMoveToModifier (obj.MoveTarget, new Vector3(0, -2f, 0), 0.25f, EaseType.EaseInCubic);
        // The swallow animation starts at 0.44 s, just before the 0.5 s hop ends.
        sequence.Track (3).AddWait (0.44f, SwallowObj);
        sequence.SetEndAction (() => {
            obj.MoveTarget.SetActive (false);
            Cannon.TiltTo (cannonTilt);
            if (endAction != null) {
                endAction ();
            }
        });
        sequence.Play ();
    }

    private void SwallowObj () {
        Cannon.Cannon.PlayAnimation ("animation", false, () => {
            Cannon.Cannon.Reset ();
        });
    }
}
