/*
 * A ball that hops across a RoboLogicLocation grid, one tweened move at a time. Setup picks a
 * random colour and aims the first bounce at the location's first tile position. When a move ends,
 * a spring tile makes the next hop double length in the same direction, and any other tile sets a
 * new direction from its input type. If a move ends with no tile, the ball splats and despawns; if
 * it hits the target, it splats twice, notifies the location and despawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Red;
using Spine.Unity;

public class RoboLogicBall : MonoBehaviour
{
    [Header("References:")]
    public Animator SpineAnimator;
    public SkeletonAnimator SpineSkeleton;
    public MeshRenderer SpineMesh;
    public GameObject BallTrailFX;
    public ParticleSystem[] BallTrailFXs;

    public EaseType AnimateMoveEase;

    [EditorReadOnly]
    public RoboLogicBallColor BallColor;
    [EditorReadOnly]
    public int BallColorIndex;
    [EditorReadOnly]
    public RoboLogicInputDirection Direction;

    RoboLogicLocation _location;
    RedTween.Set _animateMove;

    /// <summary>
    /// A high jump doubles the hop distance and uses JumpHighTime in place of JumpTime.
    /// </summary>
    bool _jumpHigh;
    RoboLogicInputTile _nextHitTile;
    bool _hitTarget;

    [Header("Settings:")]
    public float JumpTime = 0.533f;
    public float JumpHighTime = 0.733f;
    public string BallBoneName = "ball";
    Vector3 _spineStartPos = Vector3.zero;

    void OnEnable()
    {
        // The trail follows the Spine ball bone through a BoneFollower that is added here.
        FollowSpineBone(BallTrailFX, BallBoneName);
        ToggleTrailFX(false);
    }
    void OnDisable()
    {
        // This clears the per-run state, so a ball that is enabled again starts without a pending
        // tile or target.
        SpineMesh.enabled = false;
        _hitTarget = false;
        _nextHitTile = null;
    }
    void OnDestroy()
    {
        StopAnimateMove();
    }

    public void Setup(RoboLogicLocation location)
    {
        _location = location;
        _spineStartPos = SpineAnimator.transform.localPosition;

        // The index and the colour come from the same enum position, and the index is what the
        // animator's Color parameter receives.
        RoboLogicBallColor[] arr = System.Enum.GetValues(typeof(RoboLogicBallColor)) as RoboLogicBallColor[];
        BallColorIndex = Random.Range(0, arr.Length);
        BallColor = arr[BallColorIndex];

        _jumpHigh = false;
        Direction = RoboLogicInputDirection.Right;
        AnimateMove(true);

        StartCoroutine(DelayShow());
    }

    IEnumerator DelayShow()
    {
        // The Spine object is moved 100 units left while the animator parameters are set across
        // two frame ends, and then put back at its start position.
        SpineAnimator.transform.localPosition = new Vector3(-100, 0, 0);
        SpineMesh.enabled = true;
        yield return new WaitForEndOfFrame();
        SpineAnimator.SetFloat("JumpHeight", 0);
        SpineAnimator.SetInteger("Color", BallColorIndex);
        SpineAnimator.SetTrigger("Play");
        yield return new WaitForEndOfFrame();
        SpineAnimator.transform.localPosition = _spineStartPos;
    }

    /// <summary>
    /// Adds one grid spacing along Direction to the current world position. For example, with
    /// spacing (2, 1.5), moving Up on a high jump gives +3 in y.
    /// </summary>
    Vector3 GetNextPosition()
    {
        Vector3 nextPos = transform.position;
        Vector3 dir = Vector3.zero;
        float dist = 0;

        switch(Direction)
        {
            case RoboLogicInputDirection.Up:
            case RoboLogicInputDirection.Down:
                dir = Direction == RoboLogicInputDirection.Up ? Vector3.up : Vector3.down;
                dist = _location.GridSpacing.y;
                break;
            case RoboLogicInputDirection.Left:
            case RoboLogicInputDirection.Right:
                dir = Direction == RoboLogicInputDirection.Left ? Vector3.left: Vector3.right;
                dist = _location.GridSpacing.x;
                break;
        }

        if(_jumpHigh)
        {
            dist *= 2;
        }

        nextPos += dir * dist;

        return nextPos;
    }

    void AnimateMove(bool firstBounce = false)
    {
        StopAnimateMove();

        // CheckPosition also fills _nextHitTile. When the target is hit, the move ends at
        // TargetHitPos rather than at the grid position.
        Vector3 nextPos = firstBounce ? _location.GetFirstTilePosition() : GetNextPosition();
        _nextHitTile = null;

        // Check if the ball hits the target
        _hitTarget = _location.CheckPosition(nextPos, out _nextHitTile);
        if(_hitTarget)
        {
            nextPos = _location.TargetHitPos.position;
        }

        float moveTime = _jumpHigh ? JumpHighTime : JumpTime;

        if(_nextHitTile == null)
        {
            // When no tile is found, the move takes 0.05 seconds longer.
            moveTime += 0.05f;
        }
        
        _animateMove = RedTween.LocalMoveTo(gameObject, nextPos, moveTime, AnimateMoveEase, OnAnimateMoveDone);
    }
    void StopAnimateMove()
    {
        if(_animateMove != null)
        {
            _animateMove.Kill();
            _animateMove = null;
        }
    }

    void OnAnimateMoveDone()
    {
        if(!_hitTarget)
        {
            if(_nextHitTile != null)
            {
                _nextHitTile.OnHit();

                // A spring keeps the current Direction and only switches the ball to a high jump.
                if(_nextHitTile.InputType != RoboLogicInputType.Spring)
                {
                    _jumpHigh = false;
                    SpineAnimator.SetFloat("JumpHeight", 0);
                    Direction = _location.InputTypeToInputDirection(_nextHitTile.InputType);
                    ToggleTrailFX(false);
                    Managers.SoundManager.PlaySound(SoundId.RoboLogic_Bounce, null, Vector3.zero);
                }
                else
                {
                    _jumpHigh = true;
                    SpineAnimator.SetFloat("JumpHeight", 1);
                    ToggleTrailFX(true);
                    Managers.SoundManager.PlaySound(SoundId.RoboLogic_Spring, null, Vector3.zero);
                }

                AnimateMove();
            }
            else
            {
                _location.SpawnBallSplatFX(transform.position, BallColor);
                _location.OnBallSplat();
                Managers.SoundManager.PlaySound(SoundId.RoboLogic_Splat, null, Vector3.zero);
    
                Despawn();                

            }
        }
        else
        {
            _location.SpawnBallSplatFX(transform.position, BallColor);
            _location.SpawnBallSplatFX(transform.position, BallColor, true);
            _location.OnBallHitTarget();
            Managers.SoundManager.PlaySound(SoundId.RoboLogic_HitTarget, null, Vector3.zero);

            Despawn();
        }
    }

    void FollowSpineBone(GameObject obj, string boneName, bool followRotation = false)
    {
        // Any existing follower is removed first, so an object never carries two BoneFollowers.
        if(obj.GetComponent<BoneFollower>() != null)
        {
            StopFollowSpineBone(obj);
        }

        BoneFollower follower = obj.AddComponent<BoneFollower>();
        follower.boneName = boneName;
        follower.followBoneRotation = followRotation;
        follower.followZPosition = true;
        follower.skeletonRenderer = SpineSkeleton;
        follower.Initialize();
    }
    void StopFollowSpineBone(GameObject obj)
    {
        BoneFollower follower = obj.GetComponent<BoneFollower>();
        if(follower)
        {
            Destroy(follower);
        }
    }

    void ToggleTrailFX(bool show)
    {
        for (int i = 0; i < BallTrailFXs.Length; i++)
        {
            if(BallTrailFXs[i])
            {
                if(show)
                {
                    BallTrailFXs[i].Play();
                }
                else
                {
                    BallTrailFXs[i].Stop();
                }
            }
        }
    }

    /// <summary>
    /// Before Setup has set a location, the ball destroys itself; otherwise the location handles
    /// the despawn.
    /// </summary>
    public void Despawn()
    {
        if(_location != null)
        {
            _location.DespawnBall(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
