/*
 * Intercepts a dragged object for a spout: a running spout is switched off on catch, told when the
 * object is dragged off, and given it after the base animation, before the caller's end action.
 */
using UnityEngine;

public class InterceptSpout : DragIntercept
{
    public HabitatSpout Spout;

    public override void InterceptObject (EnvObject obj) {
        base.InterceptObject (obj);

        if (Spout.IsOn) {
            Spout.TurnOff (false, null);
        }
    }

    public override void ReleaseObject () {
        base.ReleaseObject ();
        Spout.DragOff (_isPet);
    }

    protected override void InterceptAnimation (System.Action endAction) {
        base.InterceptAnimation (() => {
            Spout.DropOn (_obj, _isPet);
            if (endAction != null) {
                endAction ();
            }
        });
    }
}
