/*
 * Walks a ladybug with a NavMeshAgent to a randomly chosen target, re-sorting its renderer by
 * depth each frame while it walks. Initialize and EndDrop start a walk, StartDrag disables the
 * agent and stops it, and Update ends the walk with the idle animation once the agent arrives.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;
using Red;

public class LadyBugBehaviour : EnvObject 
{
    public Renderer CrabRenderer;

    public NavMeshAgent CrabAgent;

    public List<Transform> Targets;

    public Transform TargetContiner;

    public SpineUtil Spine;

    private Vector3 _dest;

    private bool _isPathing = false;

    private bool _pathStarted = false;

    #region Unity Methods

    void Start () 
    {
		
	}
	
	void Update () 
    {
        if (_isPathing)
        {
            SetSprite();
            ShadowManager.UpdateShadow();
            if (IsPathComplete())
            {
                EndPathing();
            }
        }
	}

    public void SetSprite()
    {
        float zpos = Spine.gameObject.transform.position.z;
        if (zpos > _map.SpriteSortBackWall)
        {
            return;
        }
        // Nearer objects draw on top: with SpriteSortBackWall 10 and z 8, sortPos is round(2 × 5)
        // = 10 and sortOrder 50. Behind the back wall the renderer keeps its last order.
        int sortPos = Mathf.RoundToInt((_map.SpriteSortBackWall - zpos) * 5f);
        int sortOrder = sortPos * 5;

        CrabRenderer.sortingOrder = sortOrder;
    }

    #endregion

    #region Private Methods

    void GoToTarget()
    {
        Debug.LogWarning("Start Path");
        _isPathing = true;
        // Range with int bounds excludes the upper bound, so any index of Targets can be picked.
        int ind = UnityEngine.Random.Range(0, Targets.Count);
        _dest = Targets[ind].position;
        CrabAgent.SetDestination(Targets[ind].position);
   
        // Faces the bug toward the destination by flipping the Spine x scale and shifting its
        // local offset to match.
        if (_dest.x > gameObject.transform.position.x)
        {
            Spine.gameObject.transform.localScale = new Vector3(.5f,.5f,.5f);
            Spine.gameObject.transform.localPosition = new Vector3(-.544f, -0.171f, 0f);
            Spine.PlayAnimation("bug walk", true, null, .85f);
        }
        else
        {
            Spine.gameObject.transform.localScale = new Vector3(-.5f,.5f,.5f);
            Spine.gameObject.transform.localPosition = new Vector3(.53f, -0.171f, 0f);
            Spine.PlayAnimation("bug walk", true, null, .85f);
        }
    }

    void EndPathing()
    {
        Debug.LogWarning("End Path");
        _isPathing = false;
        _pathStarted = false;
        Spine.PlayAnimation("bug idle", true, null, .7f);
    }

    #endregion

    #region Public Methods

    public override void EndDrop()
    {
        base.EndDrop();
        CrabAgent.enabled = true;
        GoToTarget();
    }

    public override void StartDrag(Vector3 position)
    {
        // Disabling the agent stops it steering while the bug is carried; EndDrop enables it
        // again.
        CrabAgent.enabled = false;
        _isPathing = false;
        _pathStarted = false;
        Spine.PlayAnimation("bug pick up", true, null, .85f);
    }

    public override void Initialize(EnvironmentMap map)
    {
        base.Initialize(map);
        // Moves the target container to the world origin before any target position is read.
        TargetContiner.position = Vector3.zero;
        GoToTarget();
    }

    private bool IsPathComplete()
    {
        // The latch needs the agent to report a path at least once before the distance test
        // counts, so a walk does not end before its path exists.
        if (!_pathStarted && CrabAgent.hasPath)
        {
            _pathStarted = true;
        }
        // Arrival allows 0.01 beyond the agent's stopping distance.
        if (CrabAgent.remainingDistance <= CrabAgent.stoppingDistance + .01f && _pathStarted)
        {
            return true;
        }
        return false;
    }

    #endregion

}
