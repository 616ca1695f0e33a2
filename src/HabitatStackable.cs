/*
 * Links stackable objects into a doubly linked column: Hat points to the one above and Boot to the
 * one below. StackOn sets both sides of a link, DisruptStack clears links from an element upward,
 * and RemoveFromStack detaches an element from the one beneath. The top and bottom are found by
 * following the links, and GetTopOfStackTarget finds a landing point above the top.
 */
using UnityEngine;

public class HabitatStackable : MonoBehaviour {
    public string StackTag;
    public BoxCollider StackCollider;

    public EnvObject Obj;

    private HabitatStackable _stackHat;
    private HabitatStackable _stackBoot;

    private HabitatStackable _stackTarget;

    public bool IsTop {
        get { return _stackHat == null; }
    }

    /// <summary>
    /// The centre of the top face of the collider's world bounds.
    /// </summary>
    public Vector3 StackPosition {
        get {
            return new Vector3(StackCollider.bounds.center.x, StackCollider.bounds.max.y, StackCollider.bounds.center.z);
        }
    }

    /// <summary>
    /// Follows Hat links up to the element with no Hat; BotOfStack does the same through Boot
    /// links.
    /// </summary>
    public HabitatStackable TopOfStack {
        get {
            if (_stackHat == null) {
                return this;
            }

            HabitatStackable stackObject = this;

            while (stackObject.Hat != null) {
                stackObject = stackObject.Hat;
            }

            return stackObject;
        }
    }

    public HabitatStackable BotOfStack {
        get {
            if (_stackBoot == null) {
                return this;
            }

            HabitatStackable stackObject = this;

            while (stackObject.Boot != null) {
                stackObject = stackObject.Boot;
            }

            return stackObject;
        }
    }

    public HabitatStackable Hat {
        get { return _stackHat; }
    }

    public HabitatStackable Boot {
        get { return _stackBoot; }
    }

    public HabitatStackable Target {
        get { return _stackTarget; }
    }

    void Start() {
    }

    void Update() {
    }

    /// <summary>
    /// Sets the link on both sides so Hat and Boot stay consistent; stacking an element on itself
    /// only logs a warning.
    /// </summary>
    public void StackOn(HabitatStackable hat) {
        if (hat == this) {
            Debug.LogWarning("Stacking " + hat.Obj.gameObject.name + " on top of " + Obj.gameObject.name);
            return;
        }

        _stackHat = hat;
        hat._stackBoot = this;
    }

    public void DisruptStack(bool returnToIdle = false) {
        HabitatStackable curObj = this;

        while (curObj != null) {
            // The Hat is read before the links are cleared, so the walk can still move up to it.
            var hat = curObj._stackHat;
            curObj._stackHat = null;
            curObj._stackBoot = null;

            curObj = hat;
        }
    }

    public void RemoveFromStack() {
        Obj.ShadowManager.FadeShadow(true, 0.25f);

        // Only the link below is cut; elements above keep their links to this one.
        if (_stackBoot != null) {
            _stackBoot._stackHat = null;
            _stackBoot = null;
        }
    }

    public void SetTarget(HabitatStackable target) {
        _stackTarget = target;
    }


    /// <summary>
    /// Casts down from 3 units above the top object for up to 40 units, against layer 15 only (mask
    /// 1 &lt;&lt; 15), and uses the first hit point.
    /// </summary>
    public Vector3 GetTopOfStackTarget() {
        Vector3 rayPosition = TopOfStack.Obj.MoveTarget.transform.position + new Vector3(0, 3, 0);
        Ray ray = new Ray(rayPosition, Vector3.down);
        int layerMask = 1 << 15;



        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 40f, layerMask)) {
            return hit.point;
        }

        // With no hit, the point is raised from the top object's position by its collider height.
        return TopOfStack.Obj.MoveTarget.transform.position +
               new Vector3(0, TopOfStack.StackCollider.bounds.size.y, 0);
    }
}
