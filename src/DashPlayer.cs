/*
 * Moves the runner with its own kinematics. Each UpdatePhysics call ramps horizontal speed, then
 * casts down to land on the highest flat ground or fall under gravity. It then casts ahead to
 * notify interactables and overlaps its box to collect crayons and trigger springboards. The
 * collection count and crayon colors feed the game's objectives; StartGame and EndGame reset the
 * count. Animator flags and sounds follow jumps, landings and springs.
 */
using UnityEngine;
using System.Collections.Generic;

public class DashPlayer : MonoBehaviour
{
	[SerializeField]
    private float _playerWidth = 3;
    [SerializeField]
    private float _playerHeight = 3;
    [SerializeField]
    private float _gravity = 50;
    [SerializeField]
    private float _jumpVelocity = 25;
    [SerializeField]
    private LayerMask _groundMask = 0;
    [SerializeField]
    private LayerMask _starMask = 0;
    [SerializeField]
    private float _speed = 14;
    [SerializeField]
    private float _startupTime = .75f;

    /// <summary>
    /// Shared scratch buffers for the NonAlloc queries, so hits beyond 20 are dropped; the forward
    /// cast reuses _hitBuffer once the ground scan is done.
    /// </summary>
    private RaycastHit[] _hitBuffer = new RaycastHit[20];
    private Collider[] _colliderBuffer = new Collider[20];
    private float _currentSpeed = 0;
    private Animator _animator;
    private bool _isOnGround = false;
    private float _velocity = 0;
    private Vector3 _halfExtents;
    /// <summary>
    /// Gap kept above the ground after snapping, and also the extra reach of the downward cast.
    /// </summary>
    private const float _epsilon = 0.001f;
    private List<Color> _objectiveColors = new List<Color>();
    private const float _jumpTransition = 30.0f;

    public bool IsDead { get; private set; }
    public int CollectionCount { get; private set; }
    public bool IsOnGround { get { return _isOnGround; } }
    public float CurrentSpeed { get { return _currentSpeed; } }
    public List<Color> CollectionColors { get { return _objectiveColors; } }
    public Animator AnimatorRef { get { return _animator; } }

    private void Awake()
    {
        SetAnimator(GetComponentInChildren<Animator>());

        // Half the player size in x and y, and nearly flat in z.
        _halfExtents = new Vector3(_playerWidth * .5f, _playerHeight * .5f, .01f);
    }

    /// <summary>
    /// Helper function since animator is set on awake
    /// </summary>
    /// <param name="animator"></param>
    public void SetAnimator(Animator animator)
    {
        _animator = animator;
    }

    public Vector3 CalculateCenter()
    {
        return transform.position + new Vector3(0, _playerHeight * .5f, 0);
    }

    public void Jump()
    {
        _animator.SetBool("IsJumping", true);

        _velocity = _jumpVelocity;
        Managers.SoundManager.PlaySound(SoundId.PetDash_Jump);
    }

    public void StartGame()
    {
        CollectionCount = 0;

        _animator.SetBool("GameInProgress", true);
        // A new list each game, so the objective color list starts empty.
        _objectiveColors = new List<Color>();
    }

    public void Celebrate()
    {
        _animator.SetTrigger("Celebrate");
    }

    public void EndGame()
    {
        CollectionCount = 0;
        _animator.SetBool("GameInProgress", false);
    }

    /// <summary>
    /// Snaps straight down onto the highest flat ground below, with no distance limit; if nothing
    /// is hit, y stays unchanged.
    /// </summary>
    public void SendToFloor()
    {
        int hits = Physics.BoxCastNonAlloc(CalculateCenter(), _halfExtents, Vector3.down, _hitBuffer, Quaternion.identity, float.MaxValue, _groundMask);

        float? maxPoint = null;
        RaycastHit hit = new RaycastHit();
        for (int i = 0; i < hits; ++i)
        {
            RaycastHit result = _hitBuffer[i];
            float point = result.point.y;
            bool higher = !maxPoint.HasValue || point > maxPoint.Value;
            // Only near-flat faces count as ground (normal y above 0.9, about 26° of tilt). Hits
            // at the origin are skipped, which is the point Unity reports for colliders already
            // overlapping at the cast's start.
            if (result.normal.y > .9f && result.point != Vector3.zero)
            {
                if (higher)
                {
                    hit = result;
                    maxPoint = point;
                }
            }
        }

        Vector3 position = transform.position;
        if (maxPoint.HasValue)
        {
            position.y = maxPoint.Value + _epsilon;
        }
        transform.position = position;
    }

    public void UpdatePhysics(bool doneWithGame)
    {
        // Speed ramps at _speed / _startupTime per second: 14 / 0.75 ≈ 18.7, reaching full speed
        // in 0.75 s. When done, the player brakes at the same rate to 0.
        if (!doneWithGame && _currentSpeed < _speed)
        {
            _currentSpeed += Time.deltaTime * (_speed / _startupTime);
            _currentSpeed = Mathf.Min(_currentSpeed, _speed);

        }
        if (doneWithGame && _currentSpeed > 0)
        {
            _currentSpeed -= Time.deltaTime * (_speed / _startupTime);
            _currentSpeed = Mathf.Max(_currentSpeed, 0);
        }
        float dt = Time.deltaTime;
        // Vertical displacement this frame is v·dt - ½·g·dt². At rest with dt = 1/60 and g = 50 it
        // is about -0.0069, so the cast reaches 0.0079 down, just past the epsilon gap.
        float offset = (dt * _velocity) + (0.5f * -_gravity * dt * dt);
        int hits = Physics.BoxCastNonAlloc(CalculateCenter(), _halfExtents, Vector3.down, _hitBuffer, Quaternion.identity, -offset + _epsilon, _groundMask);

        float? maxPoint = null;
        RaycastHit hit = new RaycastHit();
        for (int i = 0; i < hits; ++i)
        {
            RaycastHit result = _hitBuffer[i];
            float point = result.point.y;
            bool higher = !maxPoint.HasValue || point > maxPoint.Value;
            if (result.normal.y > .9f && result.point != Vector3.zero)
            {
                if (higher)
                {
                    hit = result;
                    maxPoint = point;
                }
            }
        }

        Vector3 position = transform.position;
        if (maxPoint.HasValue)
        {
            // Landing snaps to the highest flat hit and clears the jump and spring flags once per
            // landing; a dead player switches to the dead animation here.
            position.y = maxPoint.Value + _epsilon;
            if (!_isOnGround)
            {
                _isOnGround = true;
                _animator.SetBool("IsSpringing", false);
                _animator.SetBool("IsJumping", false);
                Managers.SoundManager.PlaySound(SoundId.PetDash_JumpLand);
                if (IsDead)
                {
                    _animator.SetBool("IsDead", true);
                }
            }
            _velocity = 0;
        }
        else
        {
            _isOnGround = false;
            position.y += offset;
        }
        transform.position = position;

        // Gravity applies after the move, so while grounded the velocity restarts each frame at
        // -g·dt, keeping the next downward cast short.
        _velocity -= _gravity * dt;

        float playerOffset = _currentSpeed * Time.deltaTime;
        // Looks ahead by this frame's horizontal step on the star mask, reporting each hit's
        // normal before the player moves.
        int xHits = Physics.BoxCastNonAlloc(CalculateCenter(), _halfExtents, Vector3.right, _hitBuffer, Quaternion.identity, playerOffset, _starMask);
        for (int i = 0; i < xHits; ++i)
        {
            RaycastHit xResult = _hitBuffer[i];
            if (xResult.point != Vector3.zero)
            {
                DashInteractable xInteractable = xResult.collider.GetComponentInParent<DashInteractable>();
                if (xInteractable != null)
                    xInteractable.Collide(xResult.normal);
            }
        }

        position.x += playerOffset * 1;
        transform.position = position;

        // The overlap has no layer mask. Any interactable whose Collect returns true adds to the
        // count, with a color recorded only if it has a DashStar. Springboards set an upward
        // velocity that takes effect next frame.
        int eHits = Physics.OverlapBoxNonAlloc(CalculateCenter(), _halfExtents, _colliderBuffer);
        for (int i = 0; i < eHits; ++i)
        {
            DashInteractable eInteractable = _colliderBuffer[i].GetComponentInParent<DashInteractable>();
            if (eInteractable != null)
            {
                if (eInteractable.Collect())
                {
                    Managers.SoundManager.PlaySound(SoundId.PetDash_Crayon);
                    CollectionCount += 1;

                    DashStar star = eInteractable.GetComponent<DashStar>();
                    if (star != null)
                        _objectiveColors.Add(SetColorAlpha(star.CrayonColor, 1));
                }
            }

            Springboard eSpringboard = _colliderBuffer[i].GetComponentInParent<Springboard>();
            if (eSpringboard != null)
            {
                eSpringboard.Activate();
                _animator.SetBool("IsJumping", true);
                _animator.SetBool("IsSpringing", true);
                _velocity = eSpringboard.Velocity;
                Managers.SoundManager.PlaySound(SoundId.PetDash_Spring);
            }
        }

        if(!_isOnGround)
        {
            // Negated, so the value is positive while falling.
            _animator.SetFloat("JumpVelocity", (-_velocity));
        }
    }

    private Color SetColorAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }
}
