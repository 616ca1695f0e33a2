/*
 * Runs one round of a color-collecting snake game. It spawns the player snake, builds walls and a
 * field of colored power-ups, turns pointer input into a steering angle, and starts a reward
 * sequence once the field is empty. StartGame rebuilds everything, both from Start and after each
 * reward. PopulateStage samples spawn points, and AddPowerUp fills random free slots in the
 * parallel _spawnPoints and _powerUps arrays. The callback each power-up registers runs
 * RespawnPoint, which frees its slot, recounts targets of the player's color and, when none
 * remain, switches the player to the most common remaining color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnakeEnvironment : MonoBehaviour
{
	[Header("Editor")]
	public bool EditorTestOnboarding = false;

	[Header("Settings:")]
	public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;
	[SerializeField] private float _width = 30.0f;
	[SerializeField] private float _height = 20.0f;
	[SerializeField] private float _minPowerUpDistance = 1.0f;
	[SerializeField] private float _powerUpEdgeMargin = 0.75f;
	[SerializeField] private int _totalPowerUps = 20;

	[SerializeField] private bool _useLastTarget = true;
	[SerializeField] private float _turnSpeed = 180.0f;

	[SerializeField] private Color[] _colors = new Color[1];

	[SerializeField] private SnakePlayer _snakePrefab;
	[SerializeField] private GameObject _tapPrefab;
	[SerializeField] private SeekingCamera _camera;
	[SerializeField] private GameObject _wallPrefab;
	[SerializeField] private SnakePowerUp _powerUpPrefab;
	[SerializeField] private GameObject _pregame;
	[SerializeField] private GameObject _gameUI;

	private bool _firstTime = true;

	private Transform _powerUpsParent;

	private Vector2[] _spawnPoints;
	private SnakePowerUp[] _powerUps;
	private int _powerUpCount;

	private int _colorId;
	private Color _color;
	private int _remaining;
	private SnakePlayer _player;

	private bool _started;

	private float _currentAngle;
	private float _targetAngle;
	private Vector2? _lastTarget;
	private Rect _powerUpBounds;
	private bool _pressing;
	private float _timeDown;

	private bool _onboardingWaitForTap;

	private void Awake()
	{
		_pregame.SetActive(true);
		_gameUI.SetActive(false);

		// Wide screens (aspect above 1.8) narrow the playfield by 3 units, for example from 30 to
		// 27, and give the camera a horizontal margin; this happens in Awake so PopulateStage
		// already sees the reduced width.
		if (_camera.Camera.aspect > 1.8f) {
			_width -= 3.0f;
			_camera.Margin.x = 1.5f;
		}

		// GetColorSound indexes this array in parallel with _colors, so its order must match the
		// serialized colors and it needs at least as many entries.
		_colorSounds = new SoundId[] {
			SoundId.Color_Blue,
			SoundId.Color_Green,
			SoundId.Color_Orange,
			SoundId.Color_Purple,
			SoundId.Color_Red,
			SoundId.Color_Yellow
		};
	}

	private void Start()
	{
		StartGame();
	}

	/// <summary>
	/// Stops input handling, freezes the snake and shows the pregame UI; the snake and power-ups
	/// stay in the scene until StartGame destroys them.
	/// </summary>
	public void GameOver()
	{
		_started = false;
		_player.Done = true;
		_pregame.SetActive(true);
		_gameUI.SetActive(false);
	}

	public void StartWithPointControls()
	{
		StartGame();
	}

	public void StartGame()
	{
		// A previous round's snake, its collected sections (via Cleanup) and every remaining
		// power-up are destroyed first; the loop relies on _powerUps having been built by an
		// earlier PopulateStage.
		if (_player != null) {
			_player.Cleanup();
			Destroy(_player.gameObject);

			for (int i = 0; i < _powerUps.Length; i += 1) {
				if (_powerUps[i] != null) {
					Destroy(_powerUps[i].gameObject);
					_powerUps[i] = null;
				}
			}
		}

		_player = Instantiate(_snakePrefab);
		_player.transform.SetParent(transform, false);
		_camera.Target = _player.transform;

		// Slow follow while the snake waits; Update drops this to 0.02 once the player presses.
		_camera.SmoothTime = 0.5f;

		_colorId = Random.Range(0, _colors.Length);
		Color color = _colors[_colorId];
		_player.SetColor(_colorId, color);

		// The first round keeps the prefab position. Later rounds draw random points inside the
		// walls until one lies beyond the camera's view plus a 0.66 buffer on both axes and has no
		// collider within 0.66. With a width of 30 the usable width is 30 - 0.66 - 4 = 25.34, so x
		// ranges over ±12.67.
		if (!_firstTime) {
			float buffer = 0.66f;
			float halfHeight = _camera.Camera.orthographicSize + buffer;
			float halfWidth = _camera.Camera.orthographicSize * _camera.Camera.aspect + buffer;
			Vector3 cameraPosition = _camera.transform.position;

			float width = _width - buffer - 4.0f;
			float height = _height - buffer - 4.0f;
			float halfW = width * 0.5f;
			float halfH = height * 0.5f;

			Vector3 point;
			bool foundSpot = false;
			do {
				point = new Vector3(width * Random.value - halfW, height * Random.value - halfH, 0.0f);

				Vector3 delta = cameraPosition - point;
				if (Mathf.Abs(delta.x) > halfWidth && Mathf.Abs(delta.y) > halfHeight) {
					if (IsSpotAvailable(point, buffer)) {
						foundSpot = true;
					}
				}
			} while (!foundSpot);

			_player.transform.position = point;
		}

		// Must run before UpdateRemaining, which reads the new _powerUps array.
		PopulateStage();


		UpdateRemaining();
		_started = true;
		_pregame.SetActive(false);
		_gameUI.SetActive(true);

		_firstTime = false;
	}

	public void CheckForOnboarding()
	{
		// In the editor the flag forces the step; otherwise the onboarding manager decides. The
		// prompt appears after 10 seconds.
		if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(ColorBugsOnboardingStep.Tap.ToString())) {
			StartCoroutine(ShowOnboardingStep(ColorBugsOnboardingStep.Tap, 10.0f));
		}
	}

	private void Update()
	{
		if (!_started) {
			return;
		}

		// While held, the snake is released to move and the hold time accumulates. In
		// _useLastTarget mode the pointer's world position becomes the steering target; otherwise
		// the heading turns toward the angle from screen center to pointer at _turnSpeed degrees
		// per second.
		if (Input.GetMouseButton(0)) {
			_player.Started = true;

			_camera.SmoothTime = 0.02f;

			_timeDown += Time.deltaTime;

			_pressing = true;

			if (_useLastTarget) {
				_lastTarget = (Vector2)_camera.Camera.ScreenToWorldPoint(Input.mousePosition);
			} else {

				float deltaX = Input.mousePosition.x - Screen.width / 2.0f;
				float deltaY = Input.mousePosition.y - Screen.height / 2.0f;


				_targetAngle = Mathf.Atan2(deltaY, deltaX) * Mathf.Rad2Deg;

				_currentAngle = Mathf.MoveTowardsAngle(_currentAngle, _targetAngle, Time.deltaTime * _turnSpeed);

				_player.Angle = _currentAngle;
			}
		} else if (_pressing) {
			_pressing = false;

			if (_timeDown < 0.5f) {
				Instantiate(_tapPrefab, transform.parent, "Tap", (Vector2)_camera.Camera.ScreenToWorldPoint(Input.mousePosition), new Vector3(1.0f, 1.0f, 1.0f));
				Managers.SoundManager.PlaySound(SoundId.ColorBug_Tap);
			}

			_timeDown = 0.0f;
		}

		// Keeps steering toward the stored target after release, recomputing the direction from
		// the moving snake, and clears it once the heading is within 0.001 degrees. At 180 degrees
		// per second a 90 degree turn takes about half a second.
		if (_useLastTarget && _lastTarget != null) {
			Vector2 delta = (Vector2)_lastTarget - (Vector2)_player.transform.position;
			_targetAngle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;

			_currentAngle = Mathf.MoveTowardsAngle(_currentAngle, _targetAngle, Time.deltaTime * _turnSpeed);

			_player.Angle = _currentAngle;

			if (Mathf.Abs(Mathf.DeltaAngle(_targetAngle, _currentAngle)) < 0.001f) {
				_lastTarget = null;
			}
		}

		// ShowOnboardingStep arms this flag; the first press after that completes the Tap step.
		if (_onboardingWaitForTap) {
			if (_pressing) {
				_onboardingWaitForTap = false;
				if (Managers.OnboardingManager.IsPlaying) {
					Managers.OnboardingManager.CompleteStep(ColorBugsOnboardingStep.Tap.ToString(), true);
				}
			}
		}
	}

	/// <summary>
	/// Clones a prefab under parent and sets local position, scale and z rotation; it accepts both
	/// GameObject and Component prefabs.
	/// </summary>
	private static TObject Instantiate<TObject>(TObject prefab, Transform parent, string name, Vector3 location, Vector3 scale, float zRotation = 0.0f) where TObject : Object
	{
		TObject instance = Object.Instantiate(prefab, parent, false);
		instance.name = name;

		// A GameObject is not a Component, so its transform is read directly; any other type is
		// cast to Component.
		Transform tf = instance is GameObject ? (instance as GameObject).transform : (instance as Component).transform;
		tf.localPosition = location;
		tf.localScale = scale;
		tf.localEulerAngles = new Vector3(0.0f, 0.0f, zRotation);

		return instance;
	}

	/// <summary>
	/// True when no 2D collider overlaps a circle of the given radius around point.
	/// </summary>
	private bool IsSpotAvailable(Vector2 point, float radius)
	{
		Collider2D hitCollider = Physics2D.OverlapCircle(point, radius);
		return hitCollider == null;
	}

	private void PopulateStage()
	{
		_powerUpCount = 0;

		float halfWidth = _width / 2.0f;
		float halfHeight = _height / 2.0f;

		// Walls are one unit thick and sit just outside the half extents; the side walls are
		// _height + 2 tall so the corners are covered.
		if (_wallPrefab != null) {
			GameObject borderObject = new GameObject("Border");
			borderObject.transform.SetParent(transform, false);
			Transform borderTf = borderObject.transform;

			Instantiate(_wallPrefab, borderTf, "Left", new Vector3(-halfWidth - 0.5f, 0.0f), new Vector3(1.0f, _height + 2.0f, 1.0f));
			Instantiate(_wallPrefab, borderTf, "Right", new Vector3(halfWidth + 0.5f, 0.0f), new Vector3(1.0f, _height + 2.0f, 1.0f));
			Instantiate(_wallPrefab, borderTf, "Top", new Vector3(0.0f, -halfHeight - 0.5f), new Vector3(_width, 1.0f, 1.0f));
			Instantiate(_wallPrefab, borderTf, "Bottom", new Vector3(0.0f, halfHeight + 0.5f), new Vector3(_width, 1.0f, 1.0f));
		}

		GameObject powerUpsObject = new GameObject("Power Ups");
		powerUpsObject.transform.SetParent(transform, false);
		_powerUpsParent = powerUpsObject.transform;

		float margin = _powerUpEdgeMargin;
		// Inset by the edge margin, a 30 x 20 field with margin 0.75 gives a rect from (-14.25,
		// -9.25) of size 28.5 x 18.5; sampled points are spaced at least _minPowerUpDistance
		// apart.
		_powerUpBounds = new Rect(-halfWidth + margin, -halfHeight + margin, _width - margin * 2.0f, _height - margin * 2.0f);
		List<Vector2> allSpawnPoints = PoissonDiskSampler.SamplePoints(_powerUpBounds, _minPowerUpDistance, 30);

		List<Vector2> validSpawnPoints = new List<Vector2>();
		for (int i = 0; i < allSpawnPoints.Count; i++) {
			// Drops points within 0.5 of the origin and points with a collider within 0.35, such
			// as the snake.
			if (allSpawnPoints[i].magnitude < 0.5f) {
				continue;
			}

			if (!IsSpotAvailable(allSpawnPoints[i], 0.35f)) {
				continue;
			}

			validSpawnPoints.Add(allSpawnPoints[i]);
		}

		_spawnPoints = validSpawnPoints.ToArray();
		// One slot per spawn point; a null entry marks a free slot.
		_powerUps = new SnakePowerUp[_spawnPoints.Length];

		// Integer division, so 20 power-ups over 6 colors gives 3 each and only 18 spawn.
		int amountPerColor = _totalPowerUps / _colors.Length;
		for (int i = 0; i < _colors.Length; i += 1) {
			for (int j = 0; j < amountPerColor; j += 1) {
				AddPowerUp(i);
			}
		}
	}



	/// <summary>
	/// Picks a uniformly random free slot by drawing a count in [0, free slots) and walking the
	/// array, skipping that many null entries; a given oldIndex is neither chosen nor counted. With
	/// 5 slots, slots 1 and 3 filled, and a draw of 2, the free slots are 0, 2 and 4, so slot 4 is
	/// used.
	/// </summary>
	private void AddPowerUp(int colorId, int oldIndex = -1)
	{
		int ignoreRemoves = oldIndex >= 0 ? 1 : 0;
		int indexMod = _powerUps.Length - _powerUpCount - ignoreRemoves;
		int index = -1;
		int iterations = Random.Range(0, indexMod);

		for (int i = 0; i < _powerUps.Length; i += 1) {
			if (_powerUps[i] == null) {
				if (i == oldIndex) {
					continue;
				}

				if (iterations == 0) {
					index = i;
					break;
				}
				iterations -= 1;
			}
		}

		Vector2 point = _spawnPoints[index];
		// Each index gets its own depth, -0.1 - index * 0.0001, so overlapping power-ups sort
		// consistently.
		SnakePowerUp powerUp = Instantiate(_powerUpPrefab, _powerUpsParent, "Power Up", new Vector3(point.x, point.y, -0.1f - index * 0.0001f), new Vector3(1.0f, 1.0f, 1.0f));
		powerUp.SetColor(colorId, colorId == -1 ? Color.white : _colors[colorId]);
		// The captured index and colorId let RespawnPoint clear exactly this slot.
		powerUp.SetDestroyCallback(() => {
			RespawnPoint(index, colorId);
		});

		powerUp.Camera = _camera.Camera;
		powerUp.Initialized = _firstTime;

		// The path holds the spawn point plus up to two hops of 1.5 × _minPowerUpDistance in
		// random directions, each inside the bounds and clear of colliders; after 200 failed tries
		// it stops short.
		List<Vector2> path = new List<Vector2>();
		path.Add(point);
		for (int i = 0; i < 2; i += 1) {
			bool success = false;
			for (int j = 0; j < 200; j += 1) {
				float angle = Random.value * Mathf.PI * 2.0f;
				Vector2 next = point + (new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * _minPowerUpDistance) * 1.5f;

				if (!_powerUpBounds.Contains(next)) {
					continue;
				}

				if (!IsSpotAvailable(next, 0.35f)) {
					continue;
				}

				path.Add(next);
				point = next;
				success = true;
				break;
			}

			if (!success) {
				break;
			}
		}

		powerUp.SetPath(path.ToArray());

		_powerUps[index] = powerUp;
		_powerUpCount += 1;
	}

	/// <summary>
	/// Avoids notColorId by stepping to the next index with wraparound: with 6 colors and 5
	/// excluded, a draw of 5 returns 0. With one color it returns that color.
	/// </summary>
	private int PickColorId(int notColorId)
	{
		int colorId = Random.Range(0, _colors.Length);
		if (colorId == notColorId) {
			colorId = (colorId + 1) % _colors.Length;
		}

		return colorId;
	}

	/// <summary>
	/// Counts power-ups of the player's color into _remaining and shows indicators only on those.
	/// </summary>
	private void UpdateRemaining()
	{
		_remaining = 0;
		for (int i = 0; i < _powerUps.Length; i++) {
			if (_powerUps[i] != null) {
				if (_powerUps[i].ColorId == _colorId) {
					_powerUps[i].ShowIndicator = true;
					++_remaining;
				} else {
					_powerUps[i].ShowIndicator = false;
				}
			}
		}
	}

	enum ColorBugsOnboardingStep
	{
		Tap,
	}

	/// <summary>
	/// Stops the snake, plays the payoff sound, freezes it and frees the camera, flies it away, and
	/// 4 seconds later requests the reward, whose completion restarts the round.
	/// </summary>
	private IEnumerator PayoffSequence()
	{
		yield return new WaitForSeconds(0.25f);
		_player.ComeToStop();

		yield return new WaitForSeconds(1.0f);
		Managers.SoundManager.PlaySound(SoundId.ColorBug_Payoff);

		_player.Done = true;
		_camera.Target = null;

		yield return new WaitForSeconds(1.0f);
		_player.FlyAway();

		yield return new WaitForSeconds(4.0f);
		Managers.RewardManager.AddCreativityDust(RewardSize, HandleCreativityFillComplete);
	}

	/// <summary>
	/// The return type is ignored; the round simply ends and restarts.
	/// </summary>
	private void HandleCreativityFillComplete(CreativityFillReturnType type)
	{
		GameOver();
		StartGame();
	}

	/// <summary>
	/// Frees the slot without spawning a replacement. If the player's color is gone but others
	/// remain, the color with the most power-ups wins, entries with color -1 are skipped, and a
	/// voice sequence announces it, with an extra line the first time while the snake has exactly
	/// one section.
	/// </summary>
	private void RespawnPoint(int index, int colorId)
	{
		_powerUpCount -= 1;

		_powerUps[index] = null;
		UpdateRemaining();

		if (_remaining == 0 && _powerUpCount > 0) {
			int[] colorCount = new int[_colors.Length];
			for (int i = 0; i < _powerUps.Length; i += 1) {
				if (_powerUps[i] != null && _powerUps[i].ColorId != -1) {
					colorCount[_powerUps[i].ColorId] += 1;
				}
			}

			// Only a strictly greater count replaces the pick, so ties go to the lowest index:
			// counts {2, 3, 3} choose index 1.
			_colorId = 0;
			for (int i = 0; i < _colors.Length; i++) {
				if (colorCount[i] > colorCount[_colorId]) {
					_colorId = i;
				}
			}

			_color = _colors[_colorId];
			_player.SetColor(_colorId, _color);

			Managers.SoundManager.PlaySound(SoundId.ColorBug_ColorChange);
			List<SoundId> sounds = new List<SoundId>();
			if (_player.SectionCount == 1 && !_changedColor) {
				_changedColor = true;
				sounds.Add(SoundId.ColorBugs_BugChangedColor);
			}

			sounds.Add(SoundId.ColorBugs_FindThe);
			sounds.Add(GetColorSound(_color));
			sounds.Add(SoundId.ColorBugs_Bugs);

			Managers.SoundManager.PlaySoundSequence(sounds);


			// Recount so indicators move to the new color.
			UpdateRemaining();
		}

		// The payoff starts only when every slot is empty.
		bool hasPowerUps = false;
		for (int i = 0; i < _powerUps.Length; i += 1) {
			if (_powerUps[i] != null) {
				hasPowerUps = true;
			}
		}

		if (!hasPowerUps) {
			StartCoroutine(PayoffSequence());
		}
	}

	private SoundId[] _colorSounds;
	private bool _changedColor;

	/// <summary>
	/// Finds the first entry in _colors matching color and returns the sound at the same index, or
	/// SoundId.Unkknown if none matches.
	/// </summary>
	private SoundId GetColorSound(Color color)
	{
		SoundId soundId = SoundId.Unkknown;

		for (int i = 0; i < _colors.Length; i += 1) {
			if (ColorUtils.CompareColors(_colors[i], color, false)) {
				soundId = _colorSounds[i];
				break;
			}
		}

		return soundId;
	}

	/// <summary>
	/// After the delay, and only if the snake has no sections, plays the prompt and shows two taps
	/// 2 and 4 units ahead. They point toward the first power-up showing an indicator, or along the
	/// snake's facing if there is none. It then arms _onboardingWaitForTap for Update.
	/// </summary>
	private IEnumerator ShowOnboardingStep(ColorBugsOnboardingStep step, float delay = 0.0f)
	{
		yield return new WaitForSeconds(delay);

		switch (step) {
			case ColorBugsOnboardingStep.Tap:
				if (_player.SectionCount == 0) {
					Managers.SoundManager.PlaySound(SoundId.ColorBugs_TapArrows);
					Vector3 direction = _player.transform.right;
					if (_powerUps != null && _powerUps.Length > 0) {
						for (int i = 0; i < _powerUps.Length; i += 1) {
							if (_powerUps[i] && _powerUps[i].ShowIndicator) {
								direction = (_powerUps[i].transform.position - _player.transform.position).normalized;
								break;
							}
						}
					}

					float dist = 2.0f;
					Vector3 location = _player.transform.position + direction * dist;
					Vector3 location2 = location + direction * dist;

					Managers.OnboardingManager.Play(_camera.Camera,
						new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { location }, 0.5f, 0.5f),
						new OnboardingGesturePrompt(OnboardingGesture.TAP, new Vector3[] { location2 }, 0.5f, 0.0f));

					_onboardingWaitForTap = true;
				}
				break;
		}
	}
}
