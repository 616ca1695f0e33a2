/*
 * Ordered list of the EnvObjects of one named spawner, oldest first. Adding renames each object's
 * container with the set name, the prefab name and a running counter. Removing can first play a
 * scale tween whose end terminates and destroys the object and then calls the given end action.
 */
using System.Collections.Generic;
using UnityEngine;
using Red;

public class SpawnSet
{
    public string Name;
    /// <summary>
    /// Counts every add and never decreases, so names stay unique after removals, e.g. "Trees -
    /// Pine_0", then "Trees - Pine_1".
    /// </summary>
    private int spawnCount; 

    private List<EnvObject> _objects = new List<EnvObject>();

    public SpawnSet(string name)
    {
        Name = name;
        _objects = new List<EnvObject>();
    }

    public List<EnvObject> Objects
    {
        get { return _objects; }
    }

    public int Count
    {
        get { return _objects.Count; } 
    }

    // Use this for initialization
    void Start ()
    {
	
	}

    // Update is called once per frame
    void Update ()
    {
	
	}

    public void AddObject(EnvObject obj, string name)
    {
        // An object already in the set is ignored and the counter does not advance.
        if(_objects.Contains(obj))
            return;

        obj.Container.gameObject.name = Name + " - " + name + "_" + spawnCount;
        _objects.Add(obj);

        spawnCount += 1;
    }

    public void RemoveObject(EnvObject obj, bool destroy, System.Action endAction = null)
    {
        if(!_objects.Contains(obj))
            return;

        // The object leaves the list at once even when destroy is true, while destruction waits
        // for the tween; without destroy it stays in the scene, untracked.
        if(destroy)
            DestroyObject(obj, endAction);

        _objects.Remove(obj);
    }

    public void RemoveOldestObject(bool destroy, System.Action endAction = null)
    {
        if(_objects.Count <= 0)
            return;

        // Index 0 is the earliest remaining add, since AddObject appends.
        EnvObject obj = _objects[0];

        if(destroy)
            DestroyObject(obj, endAction);
        
        _objects.RemoveAt(0);
    }

    private void DestroyObject(EnvObject toDestroy, System.Action endAction)
    {
        HabitatLocation loc = Managers.LocationManager.GetCurrentLocation<HabitatLocation>();

        if (loc != null)
        {
            // In a habitat location, the environment's disturb stack is checked for this object
            // before the tween starts.
            loc.Env.CheckDisturbStack(toDestroy, false);
        }

        RedTween.Set set = RedTween.CreateSet(string.Empty);
        // Scales MoveTarget to 1.25, then to 0.2.
        set.Track().AddScaleTo(toDestroy.MoveTarget, Vector3.one * 1.25f, 0.2f, EaseType.EaseOutQuad);
        set.Track().AddScaleTo(toDestroy.MoveTarget, Vector3.one * 0.2f, 0.25f, EaseType.EaseInQuad);

        set.SetEndAction(() => 
        {
            // Terminate runs before the container GameObject is destroyed; endAction comes last
            // and is skipped when null.
            toDestroy.Terminate();
            GameObject.Destroy(toDestroy.Container.gameObject);

            if (endAction != null)
                endAction();
        });

        set.Play();
    }
}
