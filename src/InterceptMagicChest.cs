/*
 * Intercepts a dragged object for a magic chest, handing it to the chest after the base intercept
 * animation and before the caller's end action.
 */
using UnityEngine;

public class InterceptMagicChest : DragIntercept
{
    public HabitatMagicChest Chest;

    public override void InterceptObject (EnvObject obj) {
        base.InterceptObject (obj);
    }

    public override void ReleaseObject () {
        if (_obj != null) {
            // Fades the held object's shadow back in before the base release runs.
            _obj.ShadowManager.FadeShadow (true, 0.2f);
        }
        base.ReleaseObject ();
    }

    protected override void InterceptAnimation (System.Action endAction) {
        base.InterceptAnimation (() => {
            EndIntercept ();
            if (endAction != null) {
                endAction ();
            }
        });
    }

    private void EndIntercept () {
        Chest.EatObject (_obj);
    }
}
