/*
 * Runs an endless side-scrolling dash game in rounds. Each round opens with a truck scene: the
 * camera scrolls an empty street, then brakes to a stop with the player placed on screen. During
 * play, Update reads press input, steps DashPlayer physics and makes the camera follow; moving the
 * camera streams sections in ahead and destroys those far behind. Reaching the crayon target slows
 * the player to a stop, then the game celebrates, waits for the reward callback and starts the
 * next round. A pending tap onboarding pauses play before the first crayon to show a tap prompt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DashGame : MonoBehaviour
{
    /// <summary>
    /// Onboarding steps; each value's name string is the key passed to the onboarding manager.
    /// </summary>
    private enum PetDashOnboardingStep
    {
        Tap
    }

    [Header("Editor")]
    public bool EditorTestOnboarding = false;

    [Header("Settings:")]
    public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;

    [SerializeField]
    private Camera _camera = null;
    [SerializeField]
    private Transform _sectionContainer = null;
    [SerializeField]
    private DashPlayer _player = null;
    [SerializeField]
    private GameObject _runEffect = null;
    [SerializeField]
    private GameObject _jumpEffect = null;
    [SerializeField]
    private GameObject _landEffect = null;
    [SerializeField]
    private Animator _truck = null;
    [SerializeField]
    private GameObject _crayonBurst = null;
    [SerializeField]
    private GameObject _goPrompt = null;
    [SerializeField]
    private GameObject _celebrationEffect = null;
    [SerializeField]
    private int _targetCrayons = 10;
    [SerializeField]
    private float _referenceHeight = 16;
    [SerializeField]
    private Sprite[] _houseWalls = new Sprite[0];
    [SerializeField]
    private Sprite[] _houseDoors = new Sprite[0];

    public LayerMask CrayonsLayer;

    [SerializeField]
    private float _truckWidth = 15;
    [SerializeField]
    private float _truckSpeed = 24;
    [SerializeField]
    private float _truckStopTime = 1;

    /// <summary>
    /// Camera scroll speed used only while no round is running; ScenaryScroll ramps it up and the
    /// truck scene zeroes it when it takes over the camera.
    /// </summary>
    private float _currentSpeed = 0;
    private bool _gameIsRunning = false;
    /// <summary>
    /// Visible world width, e.g. 16 × 16/9 ≈ 28.44; sections are kept spawned one width behind and
    /// one width ahead of the camera.
    /// </summary>
    private float _referenceWidth;

    private SceneryScroll[] _sceneries;
    /// <summary>
    /// Sections in the world, ordered left to right: index 0 is the next to be destroyed, and new
    /// sections attach after the last one.
    /// </summary>
    private List<DashSection> _activeSections;    
    private RandomizedSet<DashSection> _randomSections;
    /// <summary>
    /// Templates flagged easy, spawned in order before random ones while crayons are populated;
    /// _easyIndex points at the next one.
    /// </summary>
    private List<DashSection> _easySections;
    private int _easyIndex = 0;
    private RandomizedSet<Sprite> _randomWalls;
    private RandomizedSet<Sprite> _randomDoors;

    private PetDash_Ctrl _dialog = null;
    private bool _paused = false;
    /// <summary>
    /// Must be true before a press can jump, so holding the button through a landing does not jump
    /// again.
    /// </summary>
    private bool _hasReleased = true;
    public Vector2 OnboardingFirstJumpOffset = new Vector2(7, 6);
    private bool _wasOnGround = true;

    /// <summary>
    /// Set when a round starts with the tap step pending; cleared once a crayon is seen ahead.
    /// </summary>
    private bool _checkForCrayons = false;
    private int _completedObjectives = 0;
    private int _round = 0;
    private float _playerScreenRatio = .15f;
    private bool _rewardRecieved = false;
    private Vector3 _groundPos = Vector3.zero;

    private float GetPlayerCenterOffset()
    {
        return -_referenceWidth * 0.5f + (_playerScreenRatio * _referenceWidth);
    }

    private void Awake()
    {
        _easySections = new List<DashSection>();
        _randomWalls = new RandomizedSet<Sprite>(_houseWalls);
        _randomDoors = new RandomizedSet<Sprite>(_houseDoors);

        _sceneries = GetComponentsInChildren<SceneryScroll>();
        _activeSections = new List<DashSection>();
        List<DashSection> tmp = new List<DashSection>();
        foreach(DashSection child in GetComponentsInChildren<DashSection>(true))
        {           
            if (!child.ShouldSpawn)
            {
                child.gameObject.SetActive(true);
                _activeSections.Add(child);
                RandomizeHouses(child);
            }
            else
            {
                // Templates stay inactive, so their clones are created inactive and are enabled
                // only after positioning.
                child.gameObject.SetActive(false);

                if (child.IsEasy)
                    _easySections.Add(child);
                else
                    tmp.Add(child);
            }
        }

        _randomSections = new RandomizedSet<DashSection>(tmp);

        _runEffect.SetActive(false);
        _jumpEffect.SetActive(false);
        _landEffect.SetActive(false);

        // Must be set before the positioning below, since the player start, section streaming and
        // truck path all use it.
        _referenceWidth = _referenceHeight * _camera.aspect;

        float playerLeftStart = -_referenceWidth * 0.25f;
        _player.transform.localPosition = new Vector3(playerLeftStart, _player.transform.localPosition.y, 0);

        MoveCameraToLocation(0, false);
        _player.gameObject.SetActive(false);
        _goPrompt.SetActive(false);
        StartCoroutine(TruckScene());
        StartCoroutine(ScenaryScroll());

        _groundPos = _player.transform.position;
    }

    public void OnLocationReady(PetDash_Ctrl dialog)
    {
        _dialog = dialog;
        if (_dialog != null)
        {
            // The dialog gets one objective per target crayon, and its group stays hidden until
            // the truck scene shows it at GO.
            _dialog.LoadObjectives(_targetCrayons);

            _dialog.DialogGrp.alpha = 0;
        }
    }

    private void CheckForOnboarding()
    {
        // Turns on the crayon look-ahead when the tap step is pending or forced in the editor;
        // otherwise it only schedules a tip sound for 20 seconds later.
        if ((UnityEngine.Application.isEditor && EditorTestOnboarding) ||
            Managers.OnboardingManager.CheckStep(PetDashOnboardingStep.Tap.ToString()))
        {
            _checkForCrayons = true;
        }
        else
        {
            _checkForCrayons = false;
            StartTipSound(20);
        }
    }

    private static void SetXPosition(Transform transform, float x, bool local = false)
    {
        if (local)
        {
            Vector3 position = transform.localPosition;
            position.x = x;
            transform.localPosition = position;
        }
        else
        {
            Vector3 position = transform.position;
            position.x = x;
            transform.position = position;
        }
    }

    /// <summary>
    /// After 1.5 s, ramps the idle scroll speed from 0 to _truckSpeed over 1.5 s. The ratio reduces
    /// to time / 1.5, so the ramp is linear, e.g. 12 at 0.75 s with speed 24.
    /// </summary>
    private IEnumerator ScenaryScroll()
    {
        yield return new WaitForSeconds(1.5f);

        float sceneryEase = 1.5f;
        float time = 0;
        while (time < sceneryEase)
        {
            yield return null;
            time += Time.deltaTime;
            float expRatio = Mathf.Pow(Mathf.Clamp01(time / sceneryEase), 1f);
            float ratio = 1f - (1f - expRatio);
            _currentSpeed = _truckSpeed * ratio;
        }
    }

    /// <summary>
    /// Truck slides in from off-screen left to a middle stop, bumps out crayon bursts and drives
    /// off right. The camera then brakes with the player already placed at its 15% mark, and play
    /// begins.
    /// </summary>
    private IEnumerator TruckScene()
    {
        if (_dialog && _dialog.DialogGrp)
        {
            _dialog.DialogGrp.alpha = 0;
        }
        _celebrationEffect.SetActive(false);
        UpdateObjectives();
        _crayonBurst.SetActive(false);

        // Truck x range in its parent's space. With width 28.44 and truck width 15: min = -29.22
        // (fully off-screen left), max = 14.22, middle = -7.5 + 7.11 = -0.39.
        float truckMin = -(_referenceWidth / 2f + _truckWidth);
        float truckMax = _referenceWidth / 2f;
        float truckMiddle = (truckMin + truckMax) / 2f + (_referenceWidth / 2f) * .5f;
        SetXPosition(_truck.transform, truckMin, true);
        _truck.gameObject.SetActive(true);

        yield return new WaitForSeconds(1.25f);

        Managers.SoundManager.PlaySound(SoundId.PetDash_Truck_Enter);
        Managers.SoundManager.PlaySound(SoundId.PetDash_Truck_Loop);

        yield return new WaitForSeconds(.25f);
        float truckEase = 2f;
        float time = 0;
        while (time < truckEase)
        {
            yield return null;
            time += Time.deltaTime;
            // Ease-out: ratio = 1 - (1 - t/2)², so the truck moves fast at first and settles at
            // the middle stop.
            float ratio = 1f - Mathf.Pow(1f - Mathf.Clamp01(time / truckEase), 2);

            float newXPosition = Mathf.Lerp(truckMin, truckMiddle, ratio);
            SetXPosition(_truck.transform, newXPosition, true);
        }

        // The first bump is awaited (0.75 s in all); the second runs alongside and fires during
        // the truck's exit.
        yield return Bump(.5f);
        StartCoroutine(Bump(2f));

        yield return new WaitForSeconds(1.2f);
        if (_round >= 1)
            Managers.SoundManager.PlaySound(SoundId.PetDash_Door_Open);
        Managers.SoundManager.StopSounds(SoundId.PetDash_Truck_Loop);
        Managers.SoundManager.PlaySound(SoundId.PetDash_Truck_Exit);
        time = 0;
        while (time < truckEase)
        {
            yield return null;
            time += Time.deltaTime;
            float ratio = Mathf.Pow(Mathf.Clamp01(time / truckEase), 2);

            float newXPosition = Mathf.Lerp(truckMiddle, truckMax, ratio);
            SetXPosition(_truck.transform, newXPosition, true);
        }

        // Brakes the camera from _truckSpeed to 0 over _truckStopTime at constant deceleration,
        // covering ½·a·t² (speed 24 and 1 s give a = 24 and 12 units). The player is placed where
        // the camera will end and snapped onto the ground.
        float cameraStart = _camera.transform.position.x;
        float stopAcceleration = _truckSpeed / _truckStopTime;
        float truckStopDistance = 0.5f * stopAcceleration * _truckStopTime * _truckStopTime;
        SetXPosition(_player.transform, cameraStart + truckStopDistance + GetPlayerCenterOffset(), false);
        _player.SendToFloor();
        _player.gameObject.SetActive(true);

        _currentSpeed = 0;
        time = 0;
        while (time < _truckStopTime)
        {
            yield return null;
            time += Time.deltaTime;

            // x(t) = v·t - ½·a·t²; at t = 1 with the defaults, 24 - 12 = 12, matching the player
            // placement.
            float position = (_truckSpeed * time) + (0.5f * -stopAcceleration * time * time);
            MoveCameraToLocation(cameraStart + position, false);
        }

        // GO appears at camera center, and the objectives are reset and shown; running starts half
        // a second later.
        _goPrompt.transform.position = new Vector3(_camera.transform.position.x, 0, 0);
        _goPrompt.SetActive(true);
        Managers.SoundManager.PlaySound(SoundId.PetDash_Go);
        if (_dialog && _dialog.DialogGrp)
        {
            _dialog.ResetObjectives();
            _dialog.DialogGrp.alpha = 1;
        }
        yield return new WaitForSeconds(.25f);
        _runEffect.SetActive(true);

        yield return new WaitForSeconds(.25f);

        _player.StartGame();
        _gameIsRunning = true;

        CheckForOnboarding();
    }

    /// <summary>
    /// Celebrates at camera center and hides the objectives. It then requests the reward and polls
    /// each frame until FinishRewardRecieved flags it, before starting the next truck scene and
    /// scenery ramp.
    /// </summary>
    private IEnumerator RestartGame()
    {
        _player.Celebrate();
        SetXPosition(_celebrationEffect.transform, _camera.transform.position.x);

        yield return new WaitForSeconds(.3f);

        _celebrationEffect.SetActive(true);
        Managers.SoundManager.PlaySound(SoundId.PetDash_Win);
        Managers.SoundManager.PlaySound(SoundId.PetDash_Encourage);
        if (_dialog && _dialog.DialogGrp)
        {
            _dialog.DialogGrp.alpha = 0;
        }
        yield return new WaitForSeconds(1.5f);

        // Cleared before the request, so a callback made during or after AddCreativityDust ends
        // the wait.
        _rewardRecieved = false;
        Managers.RewardManager.AddCreativityDust(RewardSize, FinishRewardRecieved);
        while (!_rewardRecieved)
        {
            yield return null;
        }

        _round++;

        _completedObjectives = 0;
        StartCoroutine(TruckScene());
        StartCoroutine(ScenaryScroll());
    }

    public void FinishRewardRecieved(CreativityFillReturnType type)
    {
        _rewardRecieved = true;
    }

    /// <summary>
    /// Restarts the burst effect by toggling it off and on, 0.25 s after the truck's bump trigger.
    /// </summary>
    private IEnumerator Bump(float waitBefore)
    {
        yield return new WaitForSeconds(waitBefore);
        _truck.SetTrigger("Bump");

        yield return new WaitForSeconds(.25f);
        Managers.SoundManager.PlaySound(SoundId.PetDash_Truck_Bump);
        _crayonBurst.SetActive(false);
        _crayonBurst.SetActive(true);
    }

    private void RandomizeHouses(DashSection section)
    {
        // Each house takes the next wall and door from the randomized sets, in left-to-right
        // order.
        foreach (House house in section.GetComponentsInChildren<House>().OrderBy(x => x.transform.position.x))
        {
            var wall = _randomWalls.Next();
            var door = _randomDoors.Next();
            house.SetSprites(wall, door);
        }
    }

    private float GetSectionEdge(DashSection section)
    {
        return section.transform.localPosition.x + _sectionContainer.localPosition.x + section.SectionWidth / 2;
    }

    private void MoveCameraToLocation(float xPosition, bool populateCrayons = true)
    {
        while (_activeSections.Count > 0)
        {
            DashSection first = _activeSections[0];
            if (GetSectionEdge(first) < xPosition - _referenceWidth)
            {
                Destroy(first.gameObject);
                _activeSections.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
        while (_activeSections.Count == 0 || GetSectionEdge(_activeSections[_activeSections.Count - 1]) < xPosition + _referenceWidth)
        {
            DashSection last = _activeSections[_activeSections.Count - 1];
            // A new section abuts the last one: its center is the last right edge plus half the
            // new width.
            float endLocation = last.transform.localPosition.x + (last.SectionWidth / 2);
            DashSection nextSection;
            // Easy templates are used only while crayons are populated, each once, since
            // _easyIndex only increments; intro streets draw from the random set alone.
            if (populateCrayons && _easyIndex < _easySections.Count)
            {
                nextSection = Instantiate(_easySections[_easyIndex++]);
            }
            else
            {
                nextSection = Instantiate(_randomSections.Next());
                
            }
            RandomizeHouses(nextSection);
            
            nextSection.transform.SetParent(_sectionContainer, false);
            nextSection.transform.localPosition = new Vector3(endLocation + (nextSection.SectionWidth / 2), 0, 0);
            nextSection.gameObject.SetActive(true);

            // During intro scrolling, collectibles and springboards are stripped, so the street is
            // empty.
            if (!populateCrayons)
            {
                foreach (DashInteractable star in nextSection.GetComponentsInChildren<DashInteractable>())
                {
                    Destroy(star.gameObject);
                }

                foreach (Springboard springboard in nextSection.GetComponentsInChildren<Springboard>())
                {
                    Destroy(springboard.gameObject);
                }
            }

            _activeSections.Add(nextSection);
        }

        SetXPosition(_camera.transform, xPosition, false);
        foreach (SceneryScroll scenery in _sceneries)
        {
            scenery.SetTotalDistance(xPosition);
        }
    }

    /// <summary>
    /// When the player's count differs from what has been shown, colors and completes the objective
    /// at the shown index with that crayon's color, then jumps the shown index to the count.
    /// </summary>
    private void UpdateObjectives()
    {
        if (_dialog != null && _completedObjectives != _player.CollectionCount)
        {
            _dialog.ColorObjective(_completedObjectives, _player.CollectionColors[_completedObjectives]);
            _dialog.CompleteObjective(_completedObjectives);
            _completedObjectives = _player.CollectionCount;
        }
    }

    /// <summary>
    /// Update returns early while paused, so physics and camera stop; the player's animation is
    /// frozen too.
    /// </summary>
    private void PauseGame()
    {
        _paused = true;

        if (_player != null && _player.AnimatorRef != null)
            _player.AnimatorRef.speed = 0;

        if (_runEffect != null)
            _runEffect.gameObject.SetActive(false);
    }

    private void UnpauseGame()
    {
        _paused = false;

        if (_player != null && _player.AnimatorRef != null)
            _player.AnimatorRef.speed = 1;

        if (_runEffect != null)
            _runEffect.gameObject.SetActive(true);
    }

    private void Update()
    {
        // While paused, only a fresh tap or click during onboarding playback does anything: it
        // completes the tap step, stops onboarding and resumes.
        if (_paused)
        {
            if (Managers.OnboardingManager.IsPlaying && (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)))
            {
                Managers.OnboardingManager.CompleteStep(PetDashOnboardingStep.Tap.ToString(), true);
                Managers.OnboardingManager.Stop();
                UnpauseGame();
            }

            return;
        }

        if (!_gameIsRunning)
        {
            if (_currentSpeed > 0)
                MoveCameraToLocation(_camera.transform.position.x + Time.deltaTime * _currentSpeed, false);

            return;
        }

        // Target reached: once grounded, the player decelerates with the camera following, and the
        // round ends when its speed reaches 0.
        if (_player.CollectionCount >= _targetCrayons && _player.IsOnGround)
        {
            _runEffect.SetActive(false);
            if (_player.CurrentSpeed > 0)
            {
                UpdateObjectives();
                _player.UpdatePhysics(true);
                MoveCameraToLocation(_player.transform.position.x - GetPlayerCenterOffset());
            }
            else
            {
                _gameIsRunning = false;
                _player.EndGame();
                StartCoroutine(RestartGame());
            }
            return;
        }

        UpdateObjectives();
        
        // A jump needs a living, grounded player and a release since the previous jump.
        bool pressHeld = (Input.GetMouseButton(0) || Input.GetKey(KeyCode.Space));
        if (!_player.IsDead && pressHeld && _player.IsOnGround && _hasReleased)
        {
            _hasReleased = false;
            _player.Jump();            
        }

        if (!pressHeld)
            _hasReleased = true;

        _player.UpdatePhysics(false);
        MoveCameraToLocation(_player.transform.position.x - GetPlayerCenterOffset());

        // On landing, the run particles resume and the landing effect restarts; on take-off, the
        // run particles stop and the jump effect restarts.
        if (_wasOnGround != _player.IsOnGround)
        {
            if (_player.IsOnGround)
            {
                foreach (ParticleSystem particle in _runEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    particle.Play();
                }

                _landEffect.SetActive(false);
                _landEffect.SetActive(true);
            }
            else
            {
                foreach (ParticleSystem particle in _runEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    particle.Stop();
                }

                _jumpEffect.SetActive(false);
                _jumpEffect.SetActive(true);
            }

            _wasOnGround = _player.IsOnGround;
        }

        if (_checkForCrayons)
        {
            // Casts a ray from the player's x, 6 units above the start height by default, 7 units
            // right against CrayonsLayer. The first DashInteractable found pauses play and shows
            // the tap prompt 0.5 s later.
            _groundPos.x = _player.transform.position.x;
            var ray = new Ray(_groundPos + (Vector3.up * OnboardingFirstJumpOffset.y), Vector3.right);
            Debug.DrawLine(ray.origin, ray.origin + (ray.direction * OnboardingFirstJumpOffset.x), Color.red);
            var results = Physics.RaycastAll(ray, OnboardingFirstJumpOffset.x, CrayonsLayer);
            if (results != null && results.Length > 0)
            {
                for (int i = 0; i < results.Length; ++i)
                {
                    var collect = results[i].collider.GetComponentInParent<DashInteractable>();
                    if (collect != null)
                    {
                        _checkForCrayons = false;
                        
                        if ((UnityEngine.Application.isEditor && EditorTestOnboarding) ||
                            Managers.OnboardingManager.CheckStep(PetDashOnboardingStep.Tap.ToString()))
                        {
                            PauseGame();
                            StartCoroutine(ShowOnboardingStep(PetDashOnboardingStep.Tap, 0.5f));
                        }
                        break;
                    }
                }
            }
        }
    }

    private IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    private void StartTipSound(float delay)
    {
        StartCoroutine(DelayPlaySound(delay, SoundId.PetDash_Tip));
    }

    /// <summary>
    /// Plays the tap voice, schedules a tip 10 s later, and shows a tap gesture 2 units right of
    /// and above the player's feet.
    /// </summary>
    private IEnumerator ShowOnboardingStep(PetDashOnboardingStep step, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        switch (step)
        {
            case PetDashOnboardingStep.Tap:
                {
                    Managers.SoundManager.PlaySound(SoundId.PetDash_TapToJump);
                    StartTipSound(10);

                    Vector3 pos = _player.transform.position;
                    pos.x += 2;
                    pos.y += 2;
                    Managers.OnboardingManager.Play(_camera, new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { pos }));
                }
                break;
        }
    }
}
