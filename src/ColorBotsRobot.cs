/*
 * Drives one robot through a round at a door. Setup gives it its location, and SetColorPattern
 * gives it a colour and a pattern. The location and door move it in front of the door, where it
 * idles and the door timer runs. It leaves by one of two paths: OnAddBucket leads to a correct
 * exit that takes off, with an optional cutscene. OnTimerEnded leads to a timeout exit that
 * retreats behind the door. Both exits run in the OnPlayExit coroutine, which releases the door,
 * asks the location for the next robot and despawns this one. Door, _location, the move and bucket
 * tweens and the exit coroutine are the shared state that each step reads or replaces.
 */
using System.Collections;
using Red;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;

public class ColorBotsRobot : MonoBehaviour
{
    /// <summary>
    /// Maps colour data indices to animator colours. GetRobotColorFromColorIndex returns the first
    /// entry whose index matches.
    /// </summary>
    public ColorBotsRobotColorSetting[] ColorSettings;

    [HeaderAttribute("References:")]
    public Collider ColliderRef;
    public GameObject RobotGrp;
    public MeshRenderer RobotMesh;
    public Animator RobotAnimator;
    public SkeletonAnimator RobotSpineSkeleton;
    public GameObject LED;
    public SpriteMask LEDMask;
    public SpriteRenderer LEDPattern;
    public SpriteRenderer LEDFill;
    public SpriteRenderer LEDShading;
    public SpriteRenderer LEDFrameFill;
    public SpriteRenderer LEDFrameShading;
    public SortingGroup LEDSortingGrp;
    public GameObject Bucket;
    public Transform BucketOffset;
    public Transform BucketCutsceneOffset;
    public GameObject LeftRocketFX;
    public Transform LeftRocketFXOffset;
    public GameObject RightRocketFX;
    public Transform RightRocketFXOffset;
    public SimpleEffect RocketFXPrefab;

    [HeaderAttribute("Settings:")]
    public int BehindDoorSpriteOrder = -2;
    public int InFrontDoorSpriteOrder = 2;
    public int TakeOffSpriteOrder = 10;
    public string RobotSpineBellyBone = "belly";
    public string RobotSpineLeftFootBone = "toe L";
    public string RobotSpineRightFootBone = "toe R";
    public float RobotCorrectAnimTime = 1.867f;
    public float RobotIncorrectAnimTime = 1.167f;
    public float RobotMoveAnimateTime = 0.5f;
    public float BucketAnimateTime = 0.4f;
    public EaseType BucketAnimateEase = EaseType.EaseOutBack;
    /// <summary>
    /// Number of idle-break variants passed to the animator. See Update for how the random pick
    /// uses it.
    /// </summary>
    public int IdleBreakCount = 1;
    [RangeAttribute(0f, 100f)]
    public int IdleBreakChance = 40;
    [RangeAttribute(0f, 1f)]
    public float IdleBreakTimerMaxProgress = 0.3f;
    public float RocketsShowDelay = 1.3f;

    [EditorReadOnly]
    public bool Active;
    [EditorReadOnly]
    public ColorBotsColorPattern ColorPattern;
    [EditorReadOnly]
    public ColorBotsRobotColor RobotColor;
    [EditorReadOnly]
    public ColorBotsRobotAnim CurrentAnim;
    [EditorReadOnly]
    public ColorBotsDoor Door;
    [EditorReadOnly]
    public ColorBotsBucket HoldingBucket;

    /// <summary>
    /// Owner that supplies patterns, doors and cutscenes, and that spawns and despawns robots. Null
    /// until Setup runs, and the exit path and SetColorPattern dereference it.
    /// </summary>
    private ColorBotsLocation _location;
    private RedTween.Set _animateMove;
    private RedTween.Set _animateBucket;
    private IEnumerator _playExit;
    /// <summary>
    /// Set once per Reset by the chance roll. _idleBreaking then stops Update from triggering the
    /// break more than once.
    /// </summary>
    private bool _idleBreakAllowed;
    private bool _idleBreaking;
    private SimpleEffect _leftRocketFX;
    private SimpleEffect _rightRocketFX;



    private void Start()
    {
        // The LED rides the belly bone with rotation so the face display tracks the spine
        // animation. The rockets are built once here and stay hidden until a correct exit.
        FollowSpineBone(LED, RobotSpineBellyBone, true);
        SpawnRockets();
    }

    private void OnDestroy()
    {
        // Kills every coroutine and tween that would otherwise keep touching this object after
        // destruction.
        StopPlayExit();
        StopAnimatingMove();
        if (_animateBucket != null)
        {
            _animateBucket.Kill();
            _animateBucket = null;
        }
    }

    public void Setup(ColorBotsLocation location)
    {
        _location = location;
        Active = true;
    }

    /// <summary>
    /// Returns the robot to its pre-entry state: it cannot be clicked, sits behind the door, idles,
    /// holds no bucket and shows no rockets. Despawn and OnBehindDoor both call it.
    /// </summary>
    public void Reset()
    {
        _idleBreakAllowed = MathUtils.RandomChance(IdleBreakChance);
        _idleBreaking = false;
        ColliderRef.enabled = false;
        SetSpriteOrder(BehindDoorSpriteOrder);
        RobotGrp.SetActive(true);
        AnimateTo(ColorBotsRobotAnim.Idle, true);
        if (HoldingBucket != null)
        {
            StopFollowSpineBone(Bucket);
            HoldingBucket.Despawn();
            HoldingBucket = null;
        }
        ToggleRockets(false);
    }

    /// <summary>
    /// Stacks every renderer relative to one base order so the whole robot moves between layers
    /// together. Example with base 2: mesh 2, frame fill 3, frame shading 4, LED fill 5, LED
    /// shading 6, pattern 7, mask front 7 and back 6, LED group 7, held bucket 12, rockets 0
    /// (behind the mesh).
    /// </summary>
    public void SetSpriteOrder(int layerIndex)
    {
        RobotMesh.sortingOrder = layerIndex;
        LEDFrameFill.sortingOrder = layerIndex + 1;
        LEDFrameShading.sortingOrder = layerIndex + 2;
        LEDFill.sortingOrder = layerIndex + 3;
        LEDShading.sortingOrder = layerIndex + 4;
        LEDPattern.sortingOrder = layerIndex + 5;
        // The mask covers only orders 6 to 7, so the pattern sprite is clipped to the LED area and
        // the other layers are not.
        LEDMask.frontSortingOrder = LEDPattern.sortingOrder;
        LEDMask.backSortingOrder = LEDMask.frontSortingOrder - 1;
        LEDSortingGrp.sortingOrder = LEDMask.frontSortingOrder;
        if (HoldingBucket)
        {
            HoldingBucket.SetSpriteOrder(layerIndex + 10);
        }
        if (_leftRocketFX)
        {
            _leftRocketFX.SetSpriteOrder(layerIndex - 2);
        }
        if (_rightRocketFX)
        {
            _rightRocketFX.SetSpriteOrder(layerIndex - 2);
        }
    }

    public void SetColorPattern(ColorBotsColorPattern colorPattern)
    {
        ColorPattern = colorPattern;
        RobotColor = GetRobotColorFromColorIndex(colorPattern.ColorIndex);
        // Written to the animator here and again in AnimateTo, so every state change keeps the
        // colour variant.
        RobotAnimator.SetInteger("Color", (int)RobotColor);
        LEDFill.color = colorPattern.Color;
        LEDPattern.sprite = _location.Patterns[colorPattern.PatternIndex];
    }

    /// <summary>
    /// Linear search over ColorSettings. If no entry matches, it falls back to Blue rather than
    /// failing.
    /// </summary>
    private ColorBotsRobotColor GetRobotColorFromColorIndex(int colorIndex)
    {
        for (int a = 0; a < ColorSettings.Length; a++)
        {
            if (ColorSettings[a].ColorDataIndex == colorIndex)
            {
                return ColorSettings[a].RobotColor;
            }
        }
        return ColorBotsRobotColor.Blue;
    }

    public void OnBehindDoor()
    {
        Reset();
    }

    public void OnInFrontOfDoor()
    {
        // The collider stays off while walking forward. OnAnimateMoveDone enables it only once the
        // robot arrives.
        ColliderRef.enabled = false;
        SetSpriteOrder(InFrontDoorSpriteOrder);
        AnimateTo(ColorBotsRobotAnim.Movement, true);
    }

    /// <summary>
    /// Always accepts the bucket and goes straight into the correct exit. The bucket follows the
    /// belly bone without rotation until the exit tween takes it over.
    /// </summary>
    public bool OnAddBucket(ColorBotsBucket bucket)
    {
        HoldingBucket = bucket;
        HoldingBucket.OnRobotHold();
        FollowSpineBone(Bucket, RobotSpineBellyBone);
        PlayExit(true);
        return true;
    }

    public void OnIncorrect()
    {
        AnimateTo(ColorBotsRobotAnim.Incorrect, true);
    }

    public void OnTimerEnded()
    {
        PlayExit(false);
        Managers.SoundManager.PlaySound(SoundId.ColorBots_TimeOut);
    }

    /// <summary>
    /// Only one exit coroutine may run. A running one is stopped before the new one replaces it.
    /// </summary>
    private void PlayExit(bool correct)
    {
        StopPlayExit();
        _playExit = OnPlayExit(correct);
        StartCoroutine(_playExit);
    }

    private void StopPlayExit()
    {
        if (_playExit != null)
        {
            StopCoroutine(_playExit);
            _playExit = null;
        }
    }

    private IEnumerator OnPlayExit(bool correct)
    {
        // Clearing Active and the collider first stops further clicks, blocks OnAnimateMoveDone
        // from restarting the timer, and stops idle breaks.
        Active = false;
        ColliderRef.enabled = false;
        if (Door)
        {
            Door.StopTimer();
        }
        bool playCutscene = true;
        if (correct)
        {
            // The location's answer decides whether this robot ends in a cutscene (true) or simply
            // despawns after the correct animation.
            playCutscene = _location.OnCompleteObjective();
            if (HoldingBucket)
            {
                if (_animateBucket != null)
                {
                    _animateBucket.Kill();
                    _animateBucket = null;
                }
                // Detaching to world space keeps the bucket's current pose. The two parallel
                // tracks then slide it into BucketOffset and scale it to one.
                HoldingBucket.transform.SetParent(null, true);
                HoldingBucket.transform.rotation = BucketOffset.rotation;
                _animateBucket = RedTween.CreateSet("AnimateBucket");
                _animateBucket.Track(0, true).AddStepFunction(delegate (float val)
                {
                    // Each step lerps from the bucket's current position, not a fixed start. It
                    // closes a growing fraction of the remaining gap and lands exactly on the
                    // target when the eased value reaches 1.
                    HoldingBucket.transform.position = Vector3.Lerp(HoldingBucket.transform.position, BucketOffset.position,
                        val);
                }, BucketAnimateTime, BucketAnimateEase);
                _animateBucket.Track(1, true).AddScaleTo(HoldingBucket.gameObject, Vector3.one, BucketAnimateTime,
                    BucketAnimateEase, delegate
                    {
                        // The completion callback parents the bucket to the offset and zeroes its
                        // local pose so it stays locked there afterwards.
                        HoldingBucket.transform.SetParent(BucketOffset, true);
                        HoldingBucket.transform.localRotation = Quaternion.identity;
                        HoldingBucket.transform.localPosition = Vector3.zero;
                    });
                _animateBucket.Play();
            }
            ToggleRockets(true, RocketsShowDelay);
            SetSpriteOrder(TakeOffSpriteOrder);
            AnimateTo(ColorBotsRobotAnim.Correct, true);
            // Waits slightly less than the full correct animation so the cutscene handoff happens
            // just before the clip ends.
            yield return new WaitForSeconds(RobotCorrectAnimTime - 0.1f);
            if (playCutscene)
            {
                // Detaching from the door hierarchy lets the cutscene move the robot freely. The
                // door is freed for the next robot.
                transform.SetParent(null, true);
                if (Door)
                {
                    Door.ResetTimer();
                    Door.Robot = null;
                    Door = null;
                }
            }
            if (playCutscene)
            {
                if (HoldingBucket)
                {
                    // The Bucket object's follower is switched to follow bone rotation, and the
                    // held bucket is re-seated at the cutscene offset under it.
                    BoneFollower boneFollower = Bucket.GetComponent<BoneFollower>();
                    if (boneFollower)
                    {
                        boneFollower.followBoneRotation = true;
                        HoldingBucket.transform.SetParent(BucketCutsceneOffset, false);
                        HoldingBucket.transform.localPosition = Vector3.zero;
                        HoldingBucket.transform.localRotation = Quaternion.identity;
                        HoldingBucket.transform.localScale = Vector3.one;
                    }
                }
                _location.PlayCutscene(this);
                // The cutscene path ends here without spawning a replacement or despawning this
                // robot. _location.PlayCutscene is handed the robot instead.
                yield break;
            }
        }
        else
        {
            // Timeout path: play the exit clip with the door opened, walk backward, drop behind
            // the door layer, close the door, then wait for the door animation to finish.
            AnimateTo(ColorBotsRobotAnim.Exit, true);
            if (Door)
            {
                Door.Open(0);
            }
            yield return new WaitForSeconds(RobotIncorrectAnimTime);
            AnimateTo(ColorBotsRobotAnim.Movement, false);
            yield return new WaitForSeconds(RobotMoveAnimateTime);
            SetSpriteOrder(BehindDoorSpriteOrder);
            if (Door)
            {
                Door.Close();
            }
            // The wait uses the first door's AnimateTime, not the assigned Door's, and it also
            // runs when Door is null.
            yield return new WaitForSeconds(_location.Doors[0].AnimateTime);
        }
        if (Door)
        {
            Door.ResetTimer();
            Door.Robot = null;
            Door = null;
        }
        // Reached by timeouts and by correct exits without a cutscene. The next robot is requested
        // before this one resets and returns to the location.
        _location.SpawnRobot(0f);
        Despawn();
    }

    /// <summary>
    /// Each rocket is built only once, reset to its offset's origin and hidden by disabling the
    /// offset. The offset object, not the effect, follows the matching toe bone with rotation.
    /// </summary>
    private void SpawnRockets()
    {
        if (_leftRocketFX == null)
        {
            _leftRocketFX = Instantiate(RocketFXPrefab);
            _leftRocketFX.transform.SetParent(LeftRocketFXOffset, false);
            _leftRocketFX.transform.localPosition = Vector3.zero;
            _leftRocketFX.transform.localRotation = Quaternion.identity;
            _leftRocketFX.transform.localScale = Vector3.one;
            LeftRocketFXOffset.gameObject.SetActive(false);
            FollowSpineBone(LeftRocketFX, RobotSpineLeftFootBone, true);
        }
        if (_rightRocketFX == null)
        {
            _rightRocketFX = Instantiate(RocketFXPrefab);
            _rightRocketFX.transform.SetParent(RightRocketFXOffset, false);
            _rightRocketFX.transform.localPosition = Vector3.zero;
            _rightRocketFX.transform.localRotation = Quaternion.identity;
            _rightRocketFX.transform.localScale = Vector3.one;
            RightRocketFXOffset.gameObject.SetActive(false);
            FollowSpineBone(RightRocketFX, RobotSpineRightFootBone, true);
        }
    }

    private void ToggleRockets(bool show, float delay = 0f)
    {
        // Coroutines cannot start on an inactive object, so in that case the toggle applies
        // immediately and the delay is ignored.
        if (delay > 0f && gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayToggleRockets(show, delay));
        }
        else
        {
            LeftRocketFXOffset.gameObject.SetActive(show);
            RightRocketFXOffset.gameObject.SetActive(show);
        }
    }

    private IEnumerator DelayToggleRockets(bool show, float delay)
    {
        yield return new WaitForSeconds(delay);
        LeftRocketFXOffset.gameObject.SetActive(show);
        RightRocketFXOffset.gameObject.SetActive(show);
    }

    /// <summary>
    /// Sets the animator state, direction and colour together. Movement is the only state that also
    /// tweens the transform, toward the door's front or behind marker.
    /// </summary>
    public void AnimateTo(ColorBotsRobotAnim state, bool moveForward = true)
    {
        CurrentAnim = state;
        RobotAnimator.SetInteger("State", (int)state);
        RobotAnimator.SetBool("MoveForward", moveForward);
        RobotAnimator.SetInteger("Color", (int)RobotColor);
        if (state == ColorBotsRobotAnim.Movement)
        {
            AnimateMove(moveForward);
        }
    }

    private void Update()
    {
        // All conditions must hold: the object is active and in play, the chance roll allowed a
        // break, no break has run yet, the robot is idling, and the door timer is at or past the
        // progress threshold.
        if (gameObject.activeInHierarchy && Active && _idleBreakAllowed && !_idleBreaking && 
            CurrentAnim == ColorBotsRobotAnim.Idle && Door != null && Door.Timer != null && Door.Timer.Progress <= IdleBreakTimerMaxProgress)
        {
            _idleBreaking = true;
            // The int overload of Random.Range excludes its upper bound. With the default
            // IdleBreakCount of 1, the call is Range(0, 0), which returns 0.
            RobotAnimator.SetInteger("IdleBreak", Random.Range(0, IdleBreakCount - 1));
        }
    }

    /// <summary>
    /// Any existing follower is removed first, so each call replaces rather than stacks followers.
    /// Z position is always followed so the object keeps the bone's depth.
    /// </summary>
    private void FollowSpineBone(GameObject obj, string boneName, bool followRotation = false)
    {
        if (obj.GetComponent<BoneFollower>() != null)
        {
            StopFollowSpineBone(obj);
        }
        BoneFollower boneFollower = obj.AddComponent<BoneFollower>();
        boneFollower.boneName = boneName;
        boneFollower.followBoneRotation = followRotation;
        boneFollower.followZPosition = true;
        boneFollower.skeletonRenderer = RobotSpineSkeleton;
        boneFollower.Initialize();
    }

    private void StopFollowSpineBone(GameObject obj)
    {
        BoneFollower boneFollower = obj.GetComponent<BoneFollower>();
        if (boneFollower)
        {
            Destroy(boneFollower);
        }
    }

    /// <summary>
    /// Reads target position and scale from the current Door, so Door must be set before Movement
    /// is requested. Move and scale run on parallel linear tracks of equal length, and only the
    /// move track reports completion.
    /// </summary>
    private void AnimateMove(bool moveForward)
    {
        StopAnimatingMove();
        Vector3 endPos = moveForward ? Door.RobotInFrontPos.localPosition : Door.RobotBehindPos.localPosition;
        Vector3 endScale = moveForward ? Door.RobotInFrontPos.localScale : Door.RobotBehindPos.localScale;
        _animateMove = RedTween.CreateSet("AnimateMove");
        _animateMove.Track(0, true).AddLocalMoveTo(gameObject, endPos, RobotMoveAnimateTime, EaseType.Linear, 
            delegate { OnAnimateMoveDone(moveForward); });
        _animateMove.Track(1, true).AddScaleTo(gameObject, endScale, RobotMoveAnimateTime, EaseType.Linear);
        _animateMove.Play();
    }

    /// <summary>
    /// Only a forward arrival by a robot still in play makes it clickable, sets it idling and
    /// starts the door timer. Backward arrivals need nothing here because the exit coroutine drives
    /// them.
    /// </summary>
    private void OnAnimateMoveDone(bool inFront)
    {
        if (inFront && Active)
        {
            ColliderRef.enabled = true;
            AnimateTo(ColorBotsRobotAnim.Idle, true);
            Door.StartTimer();
        }
    }

    private void StopAnimatingMove()
    {
        if (_animateMove != null)
        {
            _animateMove.Kill();
            _animateMove = null;
        }
    }

    public void Pour()
    {
        AnimateTo(ColorBotsRobotAnim.Pouring, true);
        if (HoldingBucket)
        {
            HoldingBucket.Drain();
        }
    }

    /// <summary>
    /// Door is cleared before Reset so the door link is dropped first. Without a location, the
    /// robot is destroyed instead of returned.
    /// </summary>
    public void Despawn()
    {
        Door = null;
        Reset();
        if (_location != null)
        {
            _location.DespawnRobot(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
