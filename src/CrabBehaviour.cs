/*
 * A draggable crab that walks with a NavMeshAgent to a randomly chosen target after it is
 * initialized or dropped, and idles when it arrives. While pathing, Update re-sorts the sprite and
 * refreshes the shadow each frame. Dragging disables the agent and stops pathing, and dropping
 * re-enables the agent and picks a new target.
 */
using UnityEngine;
using UnityEngine.AI;

using System.Collections.Generic;

public class CrabBehaviour : EnvObject
{
    public Renderer CrabRenderer;
    public NavMeshAgent CrabAgent;
    public List<Transform> Targets;
    public Transform TargetContiner;

    public SpineUtil Spine;

    Vector3 _dest;
    bool _isPathing;

    bool _pathStarted;

    void Start() 
    {

    }

    void Update() 
    {
        if (_isPathing)
        {
            SetSprite();
            ShadowManager.UpdateShadow(false);

            if (IsPathComplete())
            {
                EndPathing();
            }
        }
    }

    public void SetSprite()
    {
        float yAdjust = 25f; // choose a maxY value above the maximum y value that can possibly be reached.

        // A lower z gives a higher order, so the crab draws in front. At z = 5: (25 - 5) * 8 =
        // 160, times 5 = 800. Rounding happens before the times 5, so orders step by 5.
        int sortOrderBasedOnYPosition = Mathf.RoundToInt((yAdjust - this.gameObject.transform.position.z)*8)*5;
        CrabRenderer.sortingOrder = sortOrderBasedOnYPosition;
    }

    void GoToTarget()
    {
        Debug.LogWarning("Start Path");
        _isPathing = true;
        int target = Random.Range(0, Targets.Count);

        _dest = Targets[target].position;
        CrabAgent.SetDestination(Targets[target].position);

        // The walk direction is fixed once, from the target's x compared with the crab's x when
        // the path starts.
        if(_dest.x > gameObject.transform.position.x)
        {
            Spine.PlayAnimation("walk right", true, null, 0.85f);
        }
        else
        {
            Spine.PlayAnimation("walk left", true, null, 0.85f);
        }
    }

    void EndPathing()
    {
        Debug.LogWarning("End Path");
        _isPathing = false;

        _pathStarted = false;

        Spine.PlayAnimation("idle", true, null, 0.7f);
    }

    public override void EndDrop()
    {
        base.EndDrop();
        CrabAgent.enabled = true;
        GoToTarget();
    }

    public override void StartDrag(Vector3 position)
    {
        CrabAgent.enabled = false;
        _isPathing = false;
        _pathStarted = false;
    }

    public override void Initialize(EnvironmentMap map)
    {
        base.Initialize(map);
        TargetContiner.position = Vector3.zero;

        GoToTarget();
    }

    bool IsPathComplete()
    {
        // Arrival counts only after the agent has reported a path at least once, so a frame before
        // the path exists is not taken as arrival.
        if (!_pathStarted && CrabAgent.hasPath)
        {
            _pathStarted = true;
        }

        // The 0.01 margin also accepts a stop just outside stoppingDistance.
        if (CrabAgent.remainingDistance <= CrabAgent.stoppingDistance+.01f && _pathStarted)
        {
            return true;
        }

        return false;
    }
}
