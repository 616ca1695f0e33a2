/*
 * Wraps a Spine SkeletonAnimation. Awake caches its game object, name and starting animation, and
 * the other methods play, restart, speed up, reset, parent and sort it. PlayAnimation can attach a
 * one-shot end action through the state's Complete event, which AnimationEndEvent unhooks when it
 * fires. Named Spine events are mapped to actions with ActionOnEvent and run by
 * AnimationActionEvent.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Spine;
using Spine.Unity;

public class SpineUtil : MonoBehaviour
{
    public SkeletonAnimation Animation;

    private GameObject mGameObject;
    private string mName;
    private string mDefaultAnimation;
    private Action mEndAction;

    private Dictionary<string, Action> mEventActions = new Dictionary<string, Action>();

    public bool Live
    {
        get; set;
    }

    public string Name { get { return mName; } }
    public GameObject GameObj { get { return mGameObject; } }

    void Awake()
    {
        // Without an assigned SkeletonAnimation the cached fields stay null, and later calls that
        // use them will throw.
        if (Animation == null)
        {
            Debug.LogError("Error - problem creating new Spine Anim");
            return;
        }

        mGameObject = Animation.gameObject;
        mName = mGameObject.name;

        // The animation set at start is remembered so Reset can return to it.
        mDefaultAnimation = Animation.AnimationName;
    }
    
    public void ParentToObject(Transform parent)
    {
        mGameObject.transform.SetParent(parent, false);
        mGameObject.transform.localPosition = Vector3.zero;
    }

    public void PlayAnimation(string name, bool loop = false, System.Action endAction = null, float timeScale = 1f)
    {
        TrackEntry entry = null;
        if (Animation.AnimationState != null)
        {
            entry = Animation.AnimationState.GetCurrent(0);
        }

        mEndAction = endAction;
        // Subscribes once for each call that passes an end action; AnimationEndEvent removes that
        // subscription when it runs.
        if (mEndAction != null)
        {
            Animation.state.Complete += AnimationEndEvent;
        }

        // If the same animation is already on track 0, it is rewound to time 0 instead of being
        // set by name again, and the new loop and speed are applied.
        if (entry != null && entry.Animation.Name == name)
        {
            Debug.Log("Playing Animation: " + name + " again.");
            Animation.loop = loop;
            Animation.timeScale = timeScale;
            entry.TrackTime = 0;
            entry.Loop = loop;
        }
        else
        {
            Debug.Log("Playing Animation: " + name + " on " + Animation.name);
            Animation.loop = loop;
            Animation.timeScale = timeScale;
            Animation.AnimationName = name;
        }
    }

	public void SetSpeed(float f)
    {
        Animation.timeScale = f;
    }

    public void ActionOnEvent(string eventName, System.Action action)
    {
        // One action per event name; registering the same name again replaces the old action.
        if (mEventActions.ContainsKey(eventName))
        {
            mEventActions[eventName] = action;
        }
        else
        {
            mEventActions.Add(eventName, action);
        }
    }

    public void AnimationActionEvent(TrackEntry trackEntery, Spine.Event e)
    {
        // Looks up the event by its data name; events with no registered action are ignored.
        if (mEventActions.ContainsKey(e.Data.Name))
        {
            mEventActions[e.Data.Name]();
        }
    }

    public void AnimationEndEvent(TrackEntry trackEntery)
    {
        Debug.Log("Animation Ended " + Animation.AnimationName);
        Animation.state.Complete -= AnimationEndEvent;

        if (mEndAction != null)
        {
            mEndAction();
        }
    }

    public void Loop(bool b)
    {
        Animation.loop = b;
    }

    public void Reset()
    {
        mEndAction = null;
        // Clears the tracks first, then restores the animation captured in Awake.
        Animation.ClearState();
        Animation.AnimationName = mDefaultAnimation;
    }

    public void SetDepth(int depth)
    {
        // Uses the first Renderer found on the object or its children.
        Renderer renderer = mGameObject.GetComponentInChildren<Renderer>();
        renderer.sortingOrder = depth;
    }

    public int GetDepth()
    {
        Renderer renderer = mGameObject.GetComponentInChildren<Renderer>();
        return renderer.sortingOrder;
    }

    public void SetLayer(int layer)
    {
        SetLayerRecursively(GameObj, layer);
    }

    public void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;

        // Recurses depth-first through every child transform.
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
