/*
 * Runs a drag-and-drop colour-matching minigame: the player drags paint buckets off platforms onto
 * robots waiting at doors, and a bucket is kept only when its colour and pattern equal the
 * robot's. InitializeAsync registers for drag input and calls Load, which builds the colour tables
 * and pools and puts the camera on the first floor. Enter shows the dialog, and its load callback
 * starts a round. OnCompleteObjective counts matches, and PlayCutscene runs the payoff on the
 * second floor. The reward callback moves the camera back down, and arriving there advances to the
 * next round. `_robots` (by door index), `_buckets` (by platform index), IsPlaying and IsCutscene
 * are the state shared by every step.
 */
using UnityEngine;
using GameTools;
using InputInterfaces;
using Red;
using System;
using System.Collections;
using System.Collections.Generic;

public class ColorBotsLocation : LocationController, IDragListener
{
    /// <summary>
    /// Its only value's ToString() is the key passed to the onboarding manager's CheckStep and
    /// CompleteStep.
    /// </summary>
    private enum ColorBotsOnboardingStep
    {
        DragDrop
    }

    [Header("Editor:")]
    public bool EditorTestOnboarding = false;
    /// <summary>
    /// In the editor, makes OnCompleteObjective report the round finished on the first match.
    /// </summary>
    public bool EditorQuickCutscene = false;
    /// <summary>
    /// Sprites chosen by PatternIndex; after Load the last entry is null.
    /// </summary>
    public Sprite[] Patterns;
    /// <summary>
    /// Indexed by `_rounds`; SetupRound copies the chosen entry over the public game settings
    /// below, so editing those fields in the inspector is overridden each round.
    /// </summary>
    public ColorBotsRound[] RoundSettings;

    private ColorBots_Ctrl _dialog;
    private bool _completedObjs = false;
    /// <summary>
    /// Index into RoundSettings, clamped to the last entry so the final round repeats. A value of 0
    /// also enables onboarding and picks a random colour for the first cutscene's old crayons.
    /// </summary>
    private int _rounds = 0;
    /// <summary>
    /// Parallel to `_colorIndexes`: `_colors[i]` is the parsed colour and `_colorIndexes[i]` is its
    /// index in ColorsData.Colors.
    /// </summary>
    private Color[] _colors;
    private int[] _colorIndexes;
    /// <summary>
    /// The one bucket currently held by the player; while set, new drag starts are ignored.
    /// </summary>
    private ColorBotsBucket _targetBucket = null;
    private SpawnPool _bucketsSpawnPool;
    private SpawnPool _bucketDropFXSpawnPool;
    private SpawnPool _robotsSpawnPool;
    private ColorBotsRobot[] _robots;
    private ColorBotsBucket[] _buckets;
    /// <summary>
    /// Kept so a running cutscene can be stopped by PlayCutscene, EndCutscene or Unload.
    /// </summary>
    private IEnumerator _playCutscene = null;
    private ColorBotsRobot _cutsceneRobot;
    /// <summary>
    /// Carries the previous cutscene robot's colour into the next cutscene's old crayons.
    /// </summary>
    private Color _lastCrayonColor;
    private bool _givenReward = false;
    /// <summary>
    /// Bucket the drag prompt points at; delivering it completes the onboarding step.
    /// </summary>
    private ColorBotsBucket _onboardingDragTarget = null;

    [Header("Reward Settings:")]
    public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;

    [Header("Game Settings:")]
    [Range(3, 15)]
    public int ObjectiveCount = 6;
    /// <summary>
    /// x is the minimum and y the maximum for GetRandomRobotWaitTime.
    /// </summary>
    public Vector2 RobotWaitTime = new Vector2(10.0f, 12.0f);
    [Range(0, 100)]
    public int MatchRobotRequestChance = 50;
    [Range(0.0f, 1.0f)]
    public float MatchRobotRequestMaxProgress = 0.4f;
    [Range(0, 100)]
    public int MatchBucketsChance = 100;
    [Range(0, 100)]
    public int BucketsWithPatternChance = 50;
    /// <summary>
    /// Used by SpawnRobot whenever it is called with a delay of zero.
    /// </summary>
    public float NewRobotSpawnDelay = 1.0f;
    public float CameraSecondFloorYPos = 18.44f;
    public float CameraAnimateTime = 3.0f;
    public EaseType CameraAnimateEase = EaseType.EaseInOutQuad;

    [Header("Game References:")]
    public Camera EnvCamera;
    public GameObject FirstFloorGrp;
    public GameObject SecondFloorGrp;
    public ColorBotsBucket BucketPrefab;
    public SimpleEffect DropBucketFXPrefab;
    public ColorBotsRobot RobotPrefab;
    public ColorBotsPlatform[] Platforms;
    public ColorBotsDoor[] Doors;

    [Header("Cutscene Settings:")]
    public float CutsceneDelayTime = 1.867f;
    public int CutsceneRobotSpriteOrder = 55;
    public float CutsceneRobotScale = 0.6f;
    public float CutsceneRobotFlyTime = 0.5f;
    public int CutsceneCrayonsSpriteOrder = 103;

    [Header("Cutscene References:")]
    public Animator CutsceneAnimator;
    public Transform CutsceneRobotPos;
    public SpriteRenderer CutsceneMachineWindowTint;
    public CrayonSortCrayon[] CutsceneLastCrayons;
    public CrayonSortCrayon[] CutsceneNewCrayons;

    [EditorReadOnly]
    public bool IsPlaying = false;
    [EditorReadOnly]
    public bool IsCutscene = false;

    /// <summary>
    /// Zero-based index of the last completed objective, so -1 means none yet. After n matches it
    /// holds n - 1.
    /// </summary>
    private int _objectiveCount = -1;
    /// <summary>
    /// Cap on active robots, set to 1, 2 or 3 by SetupRound.
    /// </summary>
    private int _maxRobotsAtATime = 3;

    /// <summary>
    /// Camera tweens, killed in Unload so their completion callbacks cannot fire afterwards.
    /// </summary>
    private List<RedTween.Set> _animations = new List<RedTween.Set>();

    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    public override void Terminate()
    {
        // Unregisters before Unload so no drag callback runs against destroyed robots and buckets.
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);
        Unload();
        base.Terminate();
    }

    protected override IEnumerator InitializeAsync()
    {
        // Waits one frame before registering input and loading the scene objects.
        yield return null;
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);

        Load();

        if(Application.isEditor) // For quick testing sound features
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));

        InitComplete();
    }

    protected override void Enter()
    {
        // The round starts only in OnDialogLoaded, because StartGame and SetupRound call into
        // `_dialog`.
        StartCoroutine(Managers.DialogManager.ShowAsync<ColorBots_Ctrl>("ColorBotsDialog", "Standard", null, null, OnDialogLoaded));

        StartCoroutine(DelayPlaySound(1.0f, SoundId.ColorBots_Intro));

        Entered();
    }

    protected override void Exit(bool back)
    {
        // Only clears IsPlaying; robots, buckets and pools stay until Unload.
        StopGame();
        Managers.DialogManager.Remove("ColorBotsDialog");

        Exited();
    }

    public override string Parent { get { return "LabMap"; } }

    public void OnDragStart(Vector3 position)
    {
        // Input is ignored outside play and during the cutscene, and only an Idle bucket can be
        // picked up.
        if(!IsPlaying || IsCutscene)
            return;

        if(_targetBucket != null)
            return;

        ColorBotsBucket bucket = CheckRay<ColorBotsBucket>(position);
        if(bucket && bucket.State == ColorBotsBucketState.Idle)
        {
            bucket.OnDragged();
            _targetBucket = bucket;

            Managers.SoundManager.PlaySound(SoundId.General_ObjectPickUp);

            // Grabbing the prompted bucket hides the prompt; the step itself completes only when
            // that bucket is delivered in OnDragEnd.
            if(Managers.OnboardingManager.IsPlaying)
            {
                if(_onboardingDragTarget != null && bucket == _onboardingDragTarget)
                {
                    Managers.OnboardingManager.Stop();
                }
            }
        }
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
        if(!IsPlaying || IsCutscene)
            return;

        if(_targetBucket == null)
            return;

        if(_targetBucket.State == ColorBotsBucketState.Dragging)
        {
            // The screen point's z is given a depth before conversion, then the bucket's own z is
            // restored so it stays on its plane.
            position.z = _targetBucket.transform.position.z;
            Vector3 bucketPos = EnvCamera.ScreenToWorldPoint(position);
            bucketPos.z = _targetBucket.transform.position.z;
            _targetBucket.transform.position = bucketPos;

            Vector3 euler = _targetBucket.transform.rotation.eulerAngles;
            // Tilt is set, not added, from this frame's horizontal motion. For example, delta.x =
            // 20 gives z = -10 degrees, and holding still returns it to 0.
            euler.z = delta.x * -0.5f;
            _targetBucket.transform.rotation = Quaternion.Euler(euler);
        }
    }

    public void OnDragEnd(Vector3 position)
    {
        if(!IsPlaying || IsCutscene)
            return;

        if(_targetBucket == null)
            return;

        // A bucket is kept only when a robot is hit, the patterns are equal and the robot's
        // OnAddBucket accepts it. A wrong robot, a refused bucket or a miss all fall through to
        // the drop below.
        bool dropBucket = true;

        if(_targetBucket.State == ColorBotsBucketState.Dragging)
        {
            ColorBotsRobot robot = CheckRay<ColorBotsRobot>(position);
            if(robot != null)
            {
                if(robot.ColorPattern.Equals(_targetBucket.ColorPattern))
                {
                    if(robot.OnAddBucket(_targetBucket))
                    {
                        dropBucket = false;
                        Managers.SoundManager.PlaySound(SoundId.ColorBots_Correct);
                    }
                }
                else
                {
                    robot.OnIncorrect();
                    Managers.SoundManager.PlaySound(SoundId.ColorBots_Incorrect);
                }
            }
        }

        if(!dropBucket)
        {
            // Delivering the prompted bucket completes the step and restarts the door timers that
            // ShowOnboardingStep paused.
            if(_onboardingDragTarget != null && _onboardingDragTarget == _targetBucket)
            {
                Managers.OnboardingManager.CompleteStep(ColorBotsOnboardingStep.DragDrop.ToString());
                Managers.OnboardingManager.Stop();
                UnpauseGame();
                _onboardingDragTarget = null;
            }
        }

        if(dropBucket)
        {
            // The effect is placed at the bucket's position, which is why it is spawned before
            // OnDropped.
            SpawnDropBucketFX(_targetBucket);
            _targetBucket.OnDropped();
            Managers.SoundManager.PlaySound(SoundId.ColorBots_Drop);
        }

        // Cleared on every path so the next drag can pick up a bucket.
        _targetBucket = null;
    }

    /// <summary>
    /// Casts a 3D physics ray up to 150 units from the camera through the screen point. It returns
    /// the hit object's T component, or default (null) when nothing is hit or the hit object has no
    /// T. The debug lines show only in the Scene view.
    /// </summary>
    private T CheckRay<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit hit;
        if(Physics.Raycast(ray, out hit, 150.0f))
        {
            T target = hit.transform.gameObject.GetComponent<T>();
            Debug.DrawRay(ray.origin, hit.point, Color.green, 1.0f);
            return target;
        }

        Debug.DrawLine(ray.origin, ray.direction * 150.0f, Color.red, 1.0f);
        return default(T);
    }

    /// <summary>
    /// Same lookup through Physics2D, reading T from the hit collider.
    /// </summary>
    private T CheckRay2D<T>(Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay(pos);
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, 150.0f);
        if(hit.collider != null)
        {
            T target = hit.collider.GetComponent<T>();
            Debug.DrawRay(ray.origin, hit.point, Color.green, 1.0f);
            return target;
        }

        Debug.DrawLine(ray.origin, ray.direction * 150.0f, Color.red, 1.0f);
        return default(T);
    }

    void OnApplicationFocus(bool focus)
    {
        // Losing focus or pausing ends any drag at the pointer's last position, so a bucket is not
        // left stuck in Dragging. OnDragEnd returns at once when nothing is held.
        if(!focus)
            Drop();
	}

    void OnApplicationPause(bool pause)
    {
        if(pause)
            Drop();
    }

    /// <summary>
    /// Uses the first touch if there is one, otherwise the mouse position.
    /// </summary>
    private void Drop()
    {
        Vector3 position = Vector3.zero;
        if(Input.touchCount > 0)
            position = Input.touches[0].position;
        else
            position = Input.mousePosition;

        OnDragEnd(position);
    }

    private void Load()
    {
        // The colour tables are built only once, so a second Load reuses them. Each
        // ColorBotsColors entry must parse as an int index into ColorsData.Colors, whose Color
        // string is read as hex after a '#' is prepended.
        if(_colors == null || _colors.Length <= 0)
        {
            ColorsData colorsData = Managers.DataHub.GetData<ColorsData>();
            _colors = new Color[colorsData.ColorBotsColors.Count];
            _colorIndexes = new int[colorsData.ColorBotsColors.Count];
            for(int i = 0; i < colorsData.ColorBotsColors.Count; i++)
            {
                Color color;
                int index = int.Parse(colorsData.ColorBotsColors[i]);
                ColorUtility.TryParseHtmlString(string.Format("#{0}", colorsData.Colors[index].Color), out color);
                _colors[i] = color;
                _colorIndexes[i] = index;
            }
        }

        List<Sprite> patterns = new List<Sprite>(Patterns);
        // The trailing null entry stands for "no pattern"; GetRandomColorPattern relies on it
        // being the last index. Load appends it only when it is not already there, so a reload
        // keeps the array the same length.
        if(patterns.Count == 0 || patterns[patterns.Count - 1] != null)
            patterns.Add(null);
        Patterns = patterns.ToArray();

        // Fresh pools on each Load; Unload destroys their contents.
        _bucketsSpawnPool = new SpawnPool();
        _robotsSpawnPool = new SpawnPool();
        _bucketDropFXSpawnPool = new SpawnPool();

        // Each platform and door is told its array index. Null slots are skipped, but `_buckets`
        // and `_robots` are sized to the full arrays so indexes stay aligned.
        for(int i = 0; i < Platforms.Length; i++)
        {
            if(Platforms[i])
            {
                Platforms[i].Index = i;
                Platforms[i].Setup(this);
            }
        }

        _buckets = new ColorBotsBucket[Platforms.Length];

        for(int i = 0; i < Doors.Length; i++)
        {
            if(Doors[i])
            {
                Doors[i].Index = i;
                Doors[i].Setup(this);
            }
        }

        _robots = new ColorBotsRobot[Doors.Length];

        // Snaps the camera to the first floor without a tween.
        MoveToFloor(true, false);
    }

    private void Unload()
    {
        IsPlaying = false;
        IsCutscene = false;

        DestroyAllRobots();
        DestroyAllBuckets();

        if(_bucketDropFXSpawnPool != null)
            _bucketDropFXSpawnPool.DestroyAll();

        // Killing the tweens stops a pending OnAnimateCameraDone from restarting the game after
        // unload.
        if(_animations != null && _animations.Count > 0)
        {
            for(int i = 0; i < _animations.Count; i++)
            {
                if(_animations[i] != null)
                    _animations[i].Kill();
            }
            _animations.Clear();
        }

        if(_playCutscene != null)
        {
            StopCoroutine(_playCutscene);
            _playCutscene = null;
        }
    }

    private void OnDialogLoaded(ColorBots_Ctrl dialog)
    {
        // Keeps the first dialog instance across later loads.
        if(_dialog == null)
            _dialog = dialog;

        StartGame();
    }

    private void StartGame()
    {
        IsPlaying = true;

        // SetupRound runs after the reset and reloads the dialog with the new round's objective
        // count.
        _dialog.ResetObjectives();
        _objectiveCount = -1;
        _completedObjs = false;

        SetupRound();

        float buckWait = 1.0f;
        // Platforms open one after another, 0.2 s apart: 1.0 s, 1.2 s, 1.4 s and so on.
        for(int i = 0; i < Platforms.Length; i++)
        {
            if(Platforms[i])
            {
                Platforms[i].Reset();
                Platforms[i].Open(buckWait);
                buckWait += 0.2f;
            }
        }

        float doorWait = 1.0f;
        // One SpawnRobot call per door with the same stagger; each call can still be refused by
        // SpawnRobot's checks, such as the active-robot cap.
        for(int i = 0; i < Doors.Length; i++)
        {
            SpawnRobot(doorWait);
            doorWait += 0.2f;
        }

        if(_rounds == 0)
        {
            // Onboarding is considered only in round 0. It runs in the editor with
            // EditorTestOnboarding, or when CheckStep returns true for the DragDrop step. The
            // prompt appears after 10 seconds.
            if(Application.isEditor && EditorTestOnboarding || Managers.OnboardingManager.CheckStep(ColorBotsOnboardingStep.DragDrop.ToString()))
            {
                StartCoroutine(ShowOnboardingStep(ColorBotsOnboardingStep.DragDrop, 10.0f));
            }
        }
    }

    private void StopGame()
    {
        IsPlaying = false;
    }

    /// <summary>
    /// Only the door timers are paused, and only while playing; doors or timers that are null are
    /// skipped.
    /// </summary>
    private void PauseGame()
    {
        if(IsPlaying)
        {
            for(int i = 0; i < Doors.Length; i++)
            {
                if(Doors[i] && Doors[i].Timer)
                {
                    Doors[i].Timer.PauseTimer();
                }
            }
        }
    }

    private void UnpauseGame()
    {
        if(IsPlaying)
        {
            for(int i = 0; i < Doors.Length; i++)
            {
                if(Doors[i] && Doors[i].Timer)
                {
                    Doors[i].Timer.UnpauseTimer();
                }
            }
        }
    }

    private void SetupRound()
    {
        // Throws when RoundSettings is empty. The flags are checked in order, so
        // ThreeRobotsAtATime wins when both are set, and neither flag leaves the cap at 1.
        ColorBotsRound round = RoundSettings[_rounds];
        _maxRobotsAtATime = 1;
        if(round.TwoRobotsAtATime)
            _maxRobotsAtATime = 2;
        if(round.ThreeRobotsAtATime)
            _maxRobotsAtATime = 3;
        ObjectiveCount = round.ObjectiveCount;
        _dialog.LoadObjectives(ObjectiveCount);
        RobotWaitTime = round.RobotWaitTime;
        MatchRobotRequestChance = round.MatchRobotRequestChance;
        MatchRobotRequestMaxProgress = round.MatchRobotRequestMaxProgress;
        MatchBucketsChance = round.MatchBucketsChance;
        BucketsWithPatternChance = round.BucketsWithPatternChance;
    }

    /// <summary>
    /// Returns true exactly once per round, when the last objective is reached, and then latches
    /// until StartGame. With ObjectiveCount = 6 the counter goes 0 through 5, and the sixth match
    /// reaches 5 &gt;= 5 and returns true.
    /// </summary>
    public bool OnCompleteObjective()
    {
        if(!IsPlaying || IsCutscene || _completedObjs)
            return false;

        _objectiveCount++;
        _dialog.CompleteObjective(_objectiveCount);
        if(_objectiveCount >= ObjectiveCount - 1)
        {
            _completedObjs = true;
            return true;
        }
        else if(IsPlaying && Application.isEditor && EditorQuickCutscene)
        {
            _completedObjs = true;
            return true;
        }
        return false;
    }

    private void ToggleNav(bool show)
    {
        if(show)
            StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog", "Standard"));
        else
            Managers.DialogManager.Hide("NavigationDialog");
    }

    /// <summary>
    /// With matchBuckets true (robots), a MatchBucketsChance roll picks an idle bucket pattern no
    /// active robot already wants. If none exists or the roll fails, a random pattern is kept. With
    /// matchBuckets false (buckets), the pattern may copy the first early-timer robot's request,
    /// then is re-rolled until no idle bucket shares it. The loop ends early only when IsPlaying
    /// goes false.
    /// </summary>
    public ColorBotsColorPattern GetRandomColorPattern(bool matchBuckets)
    {
        ColorBotsColorPattern pattern = GetRandomColorPattern();

        if(matchBuckets && MathUtils.RandomChance(MatchBucketsChance))
        {
            List<ColorBotsColorPattern> availablePatterns = new List<ColorBotsColorPattern>();
            for(int i = 0; i < _buckets.Length; i++)
            {
                if(_buckets[i] && _buckets[i].State == ColorBotsBucketState.Idle && !IsRobotColorPattern(_buckets[i].ColorPattern))
                {
                    availablePatterns.Add(_buckets[i].ColorPattern);
                }
            }

            if(availablePatterns.Count > 0)
                pattern = availablePatterns[UnityEngine.Random.Range(0, availablePatterns.Count)];
        }
        else if(!matchBuckets)
        {
            if(MathUtils.RandomChance(MatchRobotRequestChance))
            {
                for(int i = 0; i < Doors.Length; i++)
                {
                    if(Doors[i] && Doors[i].Timer && Doors[i].Robot && Doors[i].Timer.Progress < MatchRobotRequestMaxProgress)
                    {
                        pattern = Doors[i].Robot.ColorPattern;
                        break;
                    }
                }
            }

            while(IsBucketColorPattern(pattern) && IsPlaying)
            {
                pattern = GetRandomColorPattern();
            }
        }

        return pattern;
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound. With three sprites plus the trailing null
    /// (length 4), a passed roll gives 0–2 and a failed one gives 3, "no pattern". With no sprites
    /// (length 1), both cases give 0.
    /// </summary>
    public ColorBotsColorPattern GetRandomColorPattern()
    {
        ColorBotsColorPattern pattern = new ColorBotsColorPattern();

        int color = UnityEngine.Random.Range(0, _colors.Length);
        pattern.ColorIndex = _colorIndexes[color];
        pattern.Color = _colors[color];

        int patternIndex = (MathUtils.RandomChance(BucketsWithPatternChance)) ? UnityEngine.Random.Range(0, Patterns.Length - 1) : Patterns.Length - 1;
        pattern.PatternIndex = patternIndex;

        return pattern;
    }

    /// <summary>
    /// Only active robots count; inactive ones in their door slots are ignored.
    /// </summary>
    public bool IsRobotColorPattern(ColorBotsColorPattern colorPattern)
    {
        for(int i = 0; i < _robots.Length; i++)
        {
            if(_robots[i] && _robots[i].Active && _robots[i].ColorPattern.Equals(colorPattern))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only Idle buckets count, so dragged or attached buckets do not block a pattern.
    /// </summary>
    public bool IsBucketColorPattern(ColorBotsColorPattern colorPattern)
    {
        for(int i = 0; i < _buckets.Length; i++)
        {
            if(_buckets[i] && _buckets[i].State == ColorBotsBucketState.Idle && _buckets[i].ColorPattern.Equals(colorPattern))
            {
                return true;
            }
        }
        return false;
    }

    public float GetRandomRobotWaitTime()
    {
        // Float Random.Range includes both ends of the range.
        return UnityEngine.Random.Range(RobotWaitTime.x, RobotWaitTime.y);
    }

    private IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);

        Managers.SoundManager.PlaySound(sfx);
    }

    /// <summary>
    /// A negative platformIndex spawns a bucket without recording it in `_buckets`. Setup runs
    /// before the pattern is chosen, and a forced pattern skips the random choice.
    /// </summary>
    public ColorBotsBucket SpawnBucket(int platformIndex, ColorBotsColorPattern forceColorPattern = null)
    {
        GameObject go = _bucketsSpawnPool.Spawn(BucketPrefab.gameObject);
        if(go)
        {
            ColorBotsBucket bucket = go.GetComponent<ColorBotsBucket>();
            if(bucket)
            {
                bucket.Setup(this);
                bucket.SetColorPattern((forceColorPattern != null) ? forceColorPattern : GetRandomColorPattern(false));
                if(platformIndex >= 0)
                    _buckets[platformIndex] = bucket;

                return bucket;
            }
        }
        return null;
    }

    public void DespawnBucket(ColorBotsBucket bucket)
    {
        // Returns the object to the pool but leaves its `_buckets` slot unchanged.
        _bucketsSpawnPool.Despawn(bucket.gameObject);
    }

    private void DestroyAllBuckets()
    {
        if(_bucketsSpawnPool != null)
            _bucketsSpawnPool.DestroyAll();
    }

    private void SpawnDropBucketFX(ColorBotsBucket bucket)
    {
        // Skipped outside play, so drops forced during shutdown make no effect. The effect
        // receives the pool it was spawned from.
        if(IsPlaying)
        {
            GameObject go = _bucketDropFXSpawnPool.Spawn(DropBucketFXPrefab.gameObject);
            if(go)
            {
                SimpleEffect simpleEffect = go.GetComponent<SimpleEffect>();
                if(simpleEffect)
                {
                    simpleEffect.transform.position = bucket.transform.position;
                    simpleEffect.Setup(_bucketDropFXSpawnPool);
                }
            }
        }
    }

    
    public ColorBotsRobot SpawnRobot(float delay = 0.0f)
    {
        if(!IsPlaying || IsCutscene)
            return null;

        // Refuses once the active robots reach the round's cap.
        if(GetActiveRobotCount() >= _maxRobotsAtATime)
            return null;

        // Near the end of the round, only spawn a new robot once no robots are active
        if(_objectiveCount >= ObjectiveCount - Doors.Length && GetActiveRobotCount() > 0)
            return null;

        // Find available doors
        List<int> availableDoors = new List<int>();
        for(int i = 0; i < Doors.Length; i++)
        {
            if(Doors[i] && Doors[i].Robot == null)
                availableDoors.Add(i);
        }

        if(availableDoors.Count == 0)
            return null;

        int chosenDoor = availableDoors[UnityEngine.Random.Range(0, availableDoors.Count)];

        // A zero delay means "use NewRobotSpawnDelay"; StartGame passes 1.0 s or more, so its
        // staggered delays are kept.
        delay = (Mathf.Approximately(delay, 0.0f)) ? NewRobotSpawnDelay : delay;

        GameObject go = _robotsSpawnPool.Spawn(RobotPrefab.gameObject);
        if(go)
        {
            ColorBotsRobot robot = go.GetComponent<ColorBotsRobot>();
            if(robot)
            {
                robot.Setup(this);
                robot.SetColorPattern(GetRandomColorPattern(true));
                // The robot is recorded by door index before being attached to that door and the
                // door opens.
                _robots[chosenDoor] = robot;
                AddRobotToDoor(chosenDoor, robot);
                OpenDoor(chosenDoor, delay);
                return robot;
            }
        }
        return null;
    }

    public void DespawnRobot(ColorBotsRobot robot)
    {
        // Returns the robot to its pool; its `_robots` slot is not cleared here.
        _robotsSpawnPool.Despawn(robot.gameObject);
    }

    private void DestroyAllRobots()
    {
        if(_robotsSpawnPool != null)
            _robotsSpawnPool.DestroyAll();
    }

    private int GetActiveRobotCount()
    {
        int activeRobotCount = 0;
        // Counts only non-null robots that report Active.
        for(int i = 0; i < _robots.Length; i++)
        {
            if(_robots[i] && _robots[i].Active)
                activeRobotCount++;
        }
        return activeRobotCount;
    }

    public void OpenDoor(int doorIndex, float delay = 0.0f)
    {
        // Out-of-range indexes are ignored.
        if(doorIndex < 0 || doorIndex >= Doors.Length)
            return;

        Doors[doorIndex].Open(delay);
    }

    public void AddRobotToDoor(int doorIndex, ColorBotsRobot robot)
    {
        if(doorIndex < 0 || doorIndex >= Doors.Length)
            return;

        Doors[doorIndex].AddRobot(robot);
    }

    public void PlayCutscene(ColorBotsRobot lastRobot)
    {
        // Ignored while the location is still entering or inactive. Otherwise play stops and any
        // earlier cutscene coroutine is replaced.
        if(_state.CurrentState == LocationState.Entering || _state.CurrentState == LocationState.Inactive)
            return;

        StopGame();
        IsCutscene = true;
        _givenReward = false;

        _cutsceneRobot = lastRobot;

        if(_playCutscene != null)
        {
            StopCoroutine(_playCutscene);
            _playCutscene = null;
        }

        _playCutscene = PlayingCutscene();
        StartCoroutine(_playCutscene);
    }

    /// <summary>
    /// Hides the UI, then after CutsceneDelayTime reparents the last robot to the cutscene anchor
    /// at the set scale and sorting order. It colours the crayons and tweens the camera up. After 1
    /// s plus (CameraAnimateTime - 1) s, which is 3 s total with the defaults, it clears the board.
    /// The coroutine ends there; the cutscene finishes only through GiveReward's callback.
    /// </summary>
    private IEnumerator PlayingCutscene()
    {
        UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, false, true, false);
        ToggleNav(false);

        Managers.SoundManager.PlaySound(SoundId.ColorBots_End);

        yield return new WaitForSeconds(CutsceneDelayTime);

        // We have the robot fly out of the machine - this is done via abuse of parenting
        _cutsceneRobot.transform.SetParent(CutsceneRobotPos, false);
        _cutsceneRobot.transform.localPosition = Vector3.zero;
        _cutsceneRobot.transform.localScale = Vector3.one * CutsceneRobotScale;
        _cutsceneRobot.SetSpriteOrder(CutsceneRobotSpriteOrder);

        CutsceneMachineWindowTint.color = _cutsceneRobot.ColorPattern.Color;

        // In round 0 the old crayons get a random colour differing from the robot's; the loop also
        // stops if the cutscene ends. Later rounds reuse the previous robot's colour saved below.
        if(_rounds == 0)
        {
            _lastCrayonColor = _colors[UnityEngine.Random.Range(0, _colors.Length)];
            while(ColorUtils.CompareColors(_lastCrayonColor, _cutsceneRobot.ColorPattern.Color, false) && IsCutscene)
            {
                _lastCrayonColor = _colors[UnityEngine.Random.Range(0, _colors.Length)];
            }
        }

        for(int i = 0; i < CutsceneLastCrayons.Length; i++)
        {
            if(CutsceneLastCrayons[i])
            {
                CutsceneLastCrayons[i].SetColor(_lastCrayonColor);
                CutsceneLastCrayons[i].SetSpriteOrder(CutsceneCrayonsSpriteOrder);
            }
        }

        for(int i = 0; i < CutsceneNewCrayons.Length; i++)
        {
            if(CutsceneNewCrayons[i])
            {
                CutsceneNewCrayons[i].SetColor(_cutsceneRobot.ColorPattern.Color);
                CutsceneNewCrayons[i].SetSpriteOrder(CutsceneCrayonsSpriteOrder);
            }
        }

        _lastCrayonColor = _cutsceneRobot.ColorPattern.Color;

        MoveToFloor(false);

        _cutsceneRobot.AnimateTo(ColorBotsRobotAnim.Floating, true);

        CutsceneAnimator.SetTrigger("Play");

        yield return new WaitForSeconds(1.0f);

        Managers.SoundManager.PlaySound(SoundId.ColorPop_Payoff);

        yield return new WaitForSeconds(CameraAnimateTime - 1.0f);

        // Cleanup skips the cutscene robot and the bucket it holds, because both are still in the
        // animation.
        for(int i = 0; i < Doors.Length; i++)
        {
            if(Doors[i])
            {
                Doors[i].StopTimer();
                Doors[i].ResetTimer();
                Doors[i].Robot = null;
            }
        }

        for(int i = 0; i < _robots.Length; i++)
        {
            if(_robots[i] != null && _robots[i] != _cutsceneRobot)
            {
                _robots[i].Despawn();
                _robots[i] = null;
            }
        }

        for(int i = 0; i < _buckets.Length; i++)
        {
            if(_buckets[i] != null && _buckets[i] != _cutsceneRobot.HoldingBucket)
            {
                _buckets[i].Despawn();
                _buckets[i] = null;
            }
        }

        for(int i = 0; i < Platforms.Length; i++)
        {
            if(Platforms[i] != null)
            {
                Platforms[i].OnRemoveBucket();
            }
        }
    }

    public void CutSceneRobotStartPouring()
    {
        // Does nothing outside a cutscene or without a cutscene robot.
        if(IsCutscene && _cutsceneRobot)
        {
            _cutsceneRobot.Pour();
        }
    }

    private void MoveToFloor(bool isFirstFloor, bool animate = true)
    {
        // The destination floor is shown before the camera moves. The other floor is hidden in
        // OnAnimateCameraDone, so nothing pops out of view during the tween.
        if(isFirstFloor)
            FirstFloorGrp.SetActive(true);
        else
            SecondFloorGrp.SetActive(true);

        Vector3 pos = EnvCamera.transform.localPosition;
        // Only y changes: 0 for the first floor, CameraSecondFloorYPos for the second. x and z
        // keep their current values.
        pos.y = (isFirstFloor) ? 0.0f : CameraSecondFloorYPos;

        if(animate)
        {
            RedTween.Set set = RedTween.LocalMoveTo(EnvCamera.gameObject, pos, CameraAnimateTime, CameraAnimateEase, () =>
            {
                OnAnimateCameraDone(isFirstFloor);
            });
            _animations.Add(set);
        }
        else
        {
            EnvCamera.transform.localPosition = pos;

            OnAnimateCameraDone(isFirstFloor);
        }
    }

    /// <summary>
    /// Arriving on the first floor during a cutscene is the only path to OnEndCutScene.
    /// </summary>
    private void OnAnimateCameraDone(bool isFirstFloor)
    {
        if(!isFirstFloor)
            FirstFloorGrp.SetActive(false);

        if(isFirstFloor)
        {
            SecondFloorGrp.SetActive(false);

            if(IsCutscene)
            {
                OnEndCutScene();
            }
        }
    }

    /// <summary>
    /// Stops the cutscene coroutine in case it is still waiting, then tweens the camera down. The
    /// round restarts when that tween completes.
    /// </summary>
    private void EndCutscene()
    {
        if(_playCutscene != null)
        {
            StopCoroutine(_playCutscene);
            _playCutscene = null;
        }

        MoveToFloor(true);
    }

    private void OnEndCutScene()
    {
        IsCutscene = false;

        // Advances and clamps the round. With three RoundSettings, `_rounds` goes 0, 1, 2, 2, …
        _rounds++;
        _rounds = (_rounds >= RoundSettings.Length) ? RoundSettings.Length - 1 : _rounds;

        UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, true, true, false);
        ToggleNav(true);

        // The cutscene robot is destroyed rather than despawned, since it was reparented out of
        // its door.
        if(_cutsceneRobot)
        {
            Destroy(_cutsceneRobot.gameObject);
            _cutsceneRobot = null;
        }

        StartGame();
    }

    public void GiveReward()
    {
        _givenReward = false;
        // The cutscene ends only from this callback, and only while IsCutscene is still set.
        Managers.RewardManager.AddCreativityDust(RewardSize, new CreativityFillComplete(OnGiveRewardComplete));
    }

    private void OnGiveRewardComplete(CreativityFillReturnType type)
    {
        if(IsCutscene)
        {
            _givenReward = true;
            EndCutscene();
        }
    }
    

    /// <summary>
    /// Checks the onboarding condition again after the delay. It takes the first active robot in
    /// door order and the first non-null bucket with an equal pattern, in any state. If both exist,
    /// it pauses the door timers and shows a drag gesture from the bucket to the robot. Otherwise
    /// no prompt is shown and nothing retries.
    /// </summary>
    private IEnumerator ShowOnboardingStep(ColorBotsOnboardingStep step, float delay = 0.0f)
    {
        yield return new WaitForSeconds(delay);

        switch(step)
        {
            case ColorBotsOnboardingStep.DragDrop:
            {
                if(Application.isEditor && EditorTestOnboarding || Managers.OnboardingManager.CheckStep(ColorBotsOnboardingStep.DragDrop.ToString()))
                {
                    // Search for the first active robot
                    ColorBotsRobot chosenRobot = null;
                    for(int i = 0; i < _robots.Length; i++)
                    {
                        if(_robots[i] && _robots[i].Active)
                        {
                            chosenRobot = _robots[i];
                            break;
                        }
                    }

                    if(chosenRobot != null)
                    {
                        // Search for the target bucket
                        _onboardingDragTarget = null;
                        for(int i = 0; i < _buckets.Length; i++)
                        {
                            if(_buckets[i] != null && _buckets[i].ColorPattern.Equals(chosenRobot.ColorPattern))
                            {
                                _onboardingDragTarget = _buckets[i];
                                break;
                            }
                        }

                        if(_onboardingDragTarget != null)
                        {
                            PauseGame();

                            Managers.SoundManager.PlaySound(SoundId.ColorBots_DragColor);
                            Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { _onboardingDragTarget.transform.position, chosenRobot.transform.position }, 1.2f, 0.5f));
                        }
                    }
                }
                break;
            }
        }
    }
}
