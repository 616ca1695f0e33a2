/*
 * Runs a color-matching minigame. A coroutine launches balls of random colors, and the player
 * taps, presses or swipes them. A ball whose color matches an active container on the dialog adds
 * fill to it, and each filled container records one objective color. The flow runs from
 * Initialize, which registers input and loads colors and pools, to Enter, which shows the dialog;
 * the dialog's load callback then starts the game, and completing the final objective plays a
 * cutscene. After the cutscene, the reward callback advances the round and restarts. The flags
 * IsPlaying, IsPaused and _allowInteract gate both input and spawning, and _rounds selects the
 * active RoundSettings entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives input in two ways: through InputManager callbacks (tap, down, swipe) and by polling in
/// Update.
/// </summary>
public class ColorPopLocation : LocationController, InputInterfaces.ITapListener, InputInterfaces.ISwipeListener, InputInterfaces.IDownListener
{
	[Header("Editor:")]
	public bool EditorTestOnboarding;
	public bool EditorQuickCutscene;

	[Header("Reward Settings:")]
	public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;

	[Header("Game Settings:")]
	public float StartDelay = 1.5f;
	/// <summary>
	/// Chooses between the two exclusive tap paths: when true only OnTap pops balls, when false
	/// OnDown and the Update polling do.
	/// </summary>
	public bool InputUseFullTap = false;
	/// <summary>
	/// Only read by Update: when true, every frame the pointer is held counts as a press, so
	/// dragging across balls pops them.
	/// </summary>
	public bool InputAllowPressDrag = false;
	public int ObjectiveCount = 6;
	public float ColorFillAmount = 0.25f;
	[Range(0, 100)]
	public int BallColorFromContainerChance = 25;
	[Range(0, 100)]
	public int BallSpawnMultipleChance = 25;
	public Vector2 BallSpawnMultipleAmount = new Vector2(2, 4);
	public Vector2 BallSpawnMultipleDelayTime = new Vector2(0, 0.3f);
	public float BallFarScale = 0.65f;
	public float BallSpawnY = -7;
	public Vector2 BallSpawnX = new Vector2(-3.5f, 3.5f);
	public Vector2 BallSpawnZ = new Vector2(-2f, 2f);
	public Vector2 BallMinMaxHeight = new Vector2(7, 11);
	public Vector2 BallMoveX = new Vector2(-2, 2);
	public Vector2 BallSpeed = new Vector2(3, 4);
	public AnimationCurve BallAnimateArc;
	public Vector2 BallSpawnInterval = new Vector2(0.8f, 1.2f);
	public float CollectorSuckTime = 1.25f;
	/// <summary>
	/// Indexed by _rounds, so it needs at least one entry; EndCutscene clamps _rounds to the last
	/// entry.
	/// </summary>
	public ColorPopRound[] RoundSettings;

	[Header("Game References:")]
	public Camera EnvCamera;
	public ColorPopBall BallPrefab;
	public ColorPopBallSplatFX SplatFXPrefab;
	public ColorPopBallSplatFX SplatSmallFXPrefab;
	public ColorPopSuckFX SuckFXPrefab;
	public SimpleEffect SlashFXPrefab;
	public Transform SlashTrailFX;
	public ColorPopFeedback FeedbackPrefab;
	public CanvasGroup GameGrp;
	public GameObject Collector;
	public Animator CollectorAnimator;
	public Transform CollectorSuckFXPos;
	public Transform CollectorLayerSortPos;
	public SpriteRenderer CollectorRenderFront;
	public SpriteRenderer CollectorRenderBack;
	public Animator[] PumpAnimators;

	[Header("Cutscene References:")]
	public CanvasGroup CutsceneGrp;
	public Character CharacterRef;
	public Animator CutsceneAnimator;
	public ColorPopMarker[] CutsceneEmptyMarkers;
	public ColorPopMarker[] CutsceneColoredMarkers;
	public ColorPopContainer[] CutsceneContainers;

	/// <summary>
	/// Set true only after PlayGame's start delay and false by StopGame; spawning and FX methods do
	/// nothing while it is false.
	/// </summary>
	[EditorReadOnly] public bool IsPlaying = false;
	[EditorReadOnly] public bool IsPaused = false;
	[EditorReadOnly] public bool IsCutscene = false;

	protected override void Initialize()
	{
		StartCoroutine(InitializeAsync());
	}

	public override void Terminate()
	{
		GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(OnTap);
		GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnDown);
		GameTools.ManagerDirector.Inst.GetManager<InputManager>().RemoveSwipeListener(this);
		Unload();

		base.Terminate();
	}

	protected override IEnumerator InitializeAsync()
	{
		// Waits one frame before registering listeners and loading.
		yield return null;
		GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(OnTap);
		GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(OnDown);
		GameTools.ManagerDirector.Inst.GetManager<InputManager>().AddSwipeListener(this);
		Load();

		if (Application.isEditor)
		{
			// In the editor the lab audio bundle is loaded here.
			StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));
		}

		InitComplete();
	}

	protected override void Enter()
	{
		// The game needs the dialog's containers, so it starts from OnDialogLoaded and not here.
		StartCoroutine(Managers.DialogManager.ShowAsync<ColorPop_Ctrl>("ColorPopDialog", "Standard", null, null, OnDialogLoaded));

		Entered();
	}

	protected override void Exit(bool back)
	{
		// Stops the spawning coroutine before the dialog holding the containers is removed.
		StopGame();

		Managers.DialogManager.Remove("ColorPopDialog");

		Exited();
	}

	public override string Parent
	{
		get
		{
			return "LabMap";
		}
	}

	public void OnTap(Vector3 position)
	{
		// Returns unless full-tap mode is on, so this and OnDown never both pop the same ball.
		if (!IsPlaying || !InputUseFullTap || !_allowInteract)
		{
			return;
		}

		ColorPopBall ball = CheckRay<ColorPopBall>(position);
		if (ball)
		{
			OnTapBall(ball);
		}
	}

	public void OnDown(Vector3 position)
	{
		if (!IsPlaying || InputUseFullTap || !_allowInteract)
		{
			return;
		}

		ColorPopBall ball = CheckRay<ColorPopBall>(position);
		if (ball)
		{
			OnTapBall(ball);
		}
	}

	/// <summary>
	/// Polls the pointer each frame in press mode to pop balls and to move or hide the slash trail.
	/// </summary>
	private void Update()
	{
		if (IsPlaying && !InputUseFullTap && _allowInteract)
		{
			bool tapped = false;
			if (InputAllowPressDrag)
			{
				if (Input.touchCount > 0 || Input.GetMouseButton(0))
				{
					tapped = true;
				}
			}
			else
			{
				// && binds tighter than ||, so this reads as (first touch just began) or (mouse
				// button pressed this frame).
				if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began || Input.GetMouseButtonDown(0))
				{
					tapped = true;
				}
			}

			if (tapped)
			{
				Vector3 pos = Vector3.zero;
				if (Input.touchCount > 0)
				{
					pos = Input.GetTouch(0).position;
				}
				else
				{
					pos = Input.mousePosition;
				}

				ColorPopBall ball = CheckRay<ColorPopBall>(pos);
				if (ball)
				{
					OnTapBall(ball);
				}

				Vector3 finalPos = EnvCamera.ScreenToWorldPoint(pos);
				// Sets the same depth that SpawnSlashFX uses for the slash effect.
				finalPos.z = -3;
				MoveSlashTrail(finalPos);
			}
			else
			{
				ToggleSlashTrail(false);
			}
		}
	}

	/// <summary>
	/// Swipes taking MaxSwipeTime seconds or longer are ignored entirely; MinSwipeDistance, in
	/// world units, only decides whether the slash effect and sound play.
	/// </summary>
	public float MaxSwipeTime = 0.5f;
	public float MinSwipeDistance = 2f;
	/// <summary>
	/// Holds at most five hits, so a swipe crossing more colliders only reports five of them.
	/// </summary>
	private RaycastHit[] _swipeHits = new RaycastHit[5];

	public void OnSwipe(Vector3 start, Vector3 end, float time)
	{
		if (!IsPlaying || !_allowInteract)
		{
			return;
		}

		if (time < MaxSwipeTime)
		{
			// Gives ScreenToWorldPoint a distance of 10 from the camera for both ends.
			start.z = end.z = 10;
			Vector3 wpstart = EnvCamera.ScreenToWorldPoint(start);
			Vector3 wpend = EnvCamera.ScreenToWorldPoint(end);
			// Casts from the swipe start toward its end, limited to the swipe length.
			int numHits = Physics.RaycastNonAlloc(wpstart, wpend - wpstart, _swipeHits, Vector3.Distance(wpstart, wpend));
			if (numHits > 0)
			{
				if (_swipeHits != null && _swipeHits.Length > 0)
				{
					// Walks the whole buffer and skips empty slots; the buffer is recreated
					// afterwards so hits from this swipe don't linger into the next one.
					for (int i = 0; i < _swipeHits.Length; i++)
					{
						if (_swipeHits[i].collider)
						{
							ColorPopBall ball = _swipeHits[i].collider.GetComponent<ColorPopBall>();
							if (ball)
							{
								OnTapBall(ball);
							}
						}
					}

					_swipeHits = new RaycastHit[5];
				}
			}

			// Balls hit above are popped whatever the length; only the visual and sound need a
			// long enough swipe.
			if (Vector3.Distance(wpstart, wpend) >= MinSwipeDistance)
			{
				Debug.DrawLine(wpstart, wpend, Color.green, 1);
				SpawnSlashFX(wpstart, wpend);
				Managers.SoundManager.PlaySound(SoundId.ColorPop_Slash);
			}
		}
	}

	/// <summary>
	/// Casts from the camera through the screen point up to 150 units and returns component T on
	/// the hit object, or default(T) when nothing is hit.
	/// </summary>
	private T CheckRay<T>(Vector3 pos)
	{
		Ray ray = EnvCamera.ScreenPointToRay(pos);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 150))
		{
			T item = hit.transform.gameObject.GetComponent<T>();
			Debug.DrawRay(ray.origin, hit.point, Color.green, 1f);
			return item;
		}
		else
		{
			Debug.DrawLine(ray.origin, ray.direction * 150, Color.red, 1f);
		}

		return default(T);
	}

	/// <summary>
	/// Builds the palette only once: each ColorPopColors entry is an index into data.Colors, whose
	/// hex value gets a '#' prefix before parsing. It then clears any pooled objects and creates
	/// fresh pools.
	/// </summary>
	private void Load()
	{
		if (_colorPopColors == null || _colorPopColors.Length <= 0)
		{
			ColorsData data = Managers.DataHub.GetData<ColorsData>();
			_colorPopColors = new Color[data.ColorPopColors.Count];
			Color color;
			int i;
			for (int j = 0; j < data.ColorPopColors.Count; j++)
			{
				i = int.Parse(data.ColorPopColors[j]);
				ColorUtility.TryParseHtmlString(string.Format("#{0}", data.Colors[i].Color), out color);
				_colorPopColors[j] = color;
			}
		}

		DestroyAllBalls();
		DestroyAllFeedback();
		DestroyAllFX();

		_ballsSpawnPool = new SpawnPool();
		_feedbackSpawnPool = new SpawnPool();
		_splatFXSpawnPool = new SpawnPool();
		_suckFXSpawnPool = new SpawnPool();
		_slashFXSpawnPool = new SpawnPool();
	}

	private void Unload()
	{
		DestroyAllBalls();
		DestroyAllFeedback();
		DestroyAllFX();
		StopSucking();
	}

	/// <summary>
	/// Keeps the first dialog received; later calls reuse it and just restart the game.
	/// </summary>
	private void OnDialogLoaded(ColorPop_Ctrl dialog)
	{
		if (_dialog == null)
		{
			_dialog = dialog;
		}

		StartGame();
	}

	private void StartGame()
	{
		_completedObjCount = 0;
		// Ball sort orders start one above the collector's front renderer.
		_ballSpawnLayer = CollectorRenderFront.sortingOrder + 1;
		_colorObjectives = new Color[ObjectiveCount];
		_dialog.ResetObjectives();
		SetupRound();

		// Starts PlayGame only if it isn't already running, so a second StartGame doesn't double
		// the spawn rate.
		if (_playGame == null)
		{
			_playGame = PlayGame();
			StartCoroutine(_playGame);
		}

		//Show onboarding step
		if (_rounds == 0)
		{
			// Onboarding is only considered on the first round; input stays blocked until
			// ShowOnboardingStep re-enables it.
			if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(ColorPopOnboardingStep.Swipe.ToString()))
			{
				_allowInteract = false;
				StartCoroutine(ShowOnboardingStep(ColorPopOnboardingStep.Swipe, 2.5f));
			}
		}
	}

	private int _ballSpawnLayer;

	private IEnumerator _playGame;
	private ColorPop_Ctrl _dialog;

	/// <summary>
	/// Copies the current round's spawn settings over the inspector values; the right container is
	/// shown only when the round uses both containers.
	/// </summary>
	private void SetupRound()
	{
		ColorPopRound settings = RoundSettings[_rounds];
		_dialog.LeftContainer.gameObject.SetActive(true);
		_dialog.RightContainer.gameObject.SetActive(settings.BothContainers);

		BallColorFromContainerChance = settings.BallColorFromContainerChance;
		BallSpawnMultipleChance = settings.BallSpawnMultipleChance;
		BallSpawnMultipleAmount = settings.BallSpawnMultipleAmount;
		BallSpawnMultipleDelayTime = settings.BallSpawnMultipleDelayTime;
		BallSpawnInterval = settings.BallSpawnInterval;
	}

	/// <summary>
	/// Picks a color differing from both containers' current colors, so the loop only ends when the
	/// palette has at least three distinct colors.
	/// </summary>
	private void StartContainer(ColorPopContainer container)
	{
		if (container.gameObject.activeSelf)
		{
			ColorPopContainer other = container == _dialog.LeftContainer ? _dialog.RightContainer : _dialog.LeftContainer;
			Color color = GetRandomColor();
			while (color == other.CurrentColor || color == container.CurrentColor)
			{
				color = GetRandomColor();
			}

			container.SetColor(color);
			container.SetEmpty(false, 0);
			container.Animate(true);

			// During PlayGame's opening StartContainer calls IsPlaying is still false, so no ball
			// is forced there; a ball is forced only when a container restarts mid-game.
			if (IsPlaying)
			{
				SpawnBall(color);
			}
		}
	}

	private SpawnPool _ballsSpawnPool;
	private SpawnPool _feedbackSpawnPool;
	private SpawnPool _splatFXSpawnPool;
	private SpawnPool _suckFXSpawnPool;
	private SpawnPool _slashFXSpawnPool;
	private IEnumerator _stopSucking;

	/// <summary>
	/// Alternation toggle for container-colored balls: 0 means left next, 1 means right next.
	/// </summary>
	private int _lastBallColorFromContainer = 0;
	private int _rounds = 0;
	private int _roundBallCount = 0;

	private void StopGame()
	{
		if (_playGame != null)
		{
			IsPlaying = false;
			StopCoroutine(_playGame);
			_playGame = null;
		}
	}

	private IEnumerator PlayGame()
	{
		StartContainer(_dialog.LeftContainer);
		StartContainer(_dialog.RightContainer);
		// Waits out the container intro animation plus StartDelay before play and spawning begin.
		yield return new WaitForSeconds(_dialog.LeftContainer.AnimateTime + StartDelay);

		IsPlaying = true;
		while (IsPlaying)
		{
			SpawnBall();
			int multipleChance = BallSpawnMultipleChance;
			// SpawnBall has just incremented the count, so a value of 1 marks the first launch of
			// the first round.
			if (_rounds == 0 && _roundBallCount == 1)
			{
				//Force the multiple chance to be 0 for very first ball on first round
				multipleChance = 0;
			}

			Managers.SoundManager.PlaySound(SoundId.ColorPop_Launch);
			if (MathUtils.RandomChance(multipleChance))
			{
				// Example: with amount (2, 4), Random.Range gives a float between 2 and 4, which
				// rounds to 2, 3 or 4 extra balls.
				int amount = Mathf.RoundToInt(Random.Range(BallSpawnMultipleAmount.x, BallSpawnMultipleAmount.y));
				for (int i = 0; i < amount; i++)
				{
					SpawnBall();
					yield return new WaitForSeconds(Random.Range(BallSpawnMultipleDelayTime.x, BallSpawnMultipleDelayTime.y));
				}
			}

			yield return new WaitForSeconds(Random.Range(BallSpawnInterval.x, BallSpawnInterval.y));
			// Yields every frame while paused, so launches stop during onboarding.
			while (IsPaused && IsPlaying)
			{
				yield return false;
			}
		}
	}

	private void PauseGame()
	{
		IsPaused = true;
	}

	private void UnpauseGame()
	{
		IsPaused = false;
	}

	/// <summary>
	/// Ignores indices past the objective array; with ObjectiveCount 6, completing index 5 triggers
	/// the cutscene.
	/// </summary>
	private void CompleteObjective(int index, Color color)
	{
		if (index >= _colorObjectives.Length)
		{
			return;
		}

		_dialog.CompleteObjective(index);
		_colorObjectives[index] = color;
		if (index >= ObjectiveCount - 1)
		{
			PlayCutscene();
		}
	}

	private Color GetRandomColor()
	{
		return _colorPopColors[Random.Range(0, _colorPopColors.Length)];
	}

	private int _completedObjCount = 0;
	private Color[] _colorPopColors;
	private Color[] _colorObjectives;

	private bool CheckContainer(Vector3 hitPosition, ColorPopContainer container, Color color)
	{
		if (container.gameObject.activeSelf && ColorUtils.CompareColors(color, container.CurrentColor, false))
		{
			// Restarts the stop timer, so the collector keeps sucking for CollectorSuckTime after
			// the latest correct hit.
			StopSucking();
			_stopSucking = DelayStopSucking();
			StartCoroutine(_stopSucking);
			CollectorAnimator.SetBool("Sucking", true);
			SpawnSuckFX(color, hitPosition);

			Managers.SoundManager.PlaySound(SoundId.ColorPop_Suction);

			container.SetFill(ColorFillAmount, true);
			StartCoroutine(AnimatePumps());
			// The IsAnimating check stops a container that is already finishing from being
			// finished twice. The counter is bumped right away, so containers finishing close
			// together get distinct objective indices.
			if (container.CurrentFill >= 1 && !container.IsAnimating)
			{
				StartCoroutine(FinishContainer(container, _completedObjCount, color));
				_completedObjCount++;
			}

			return true;
		}

		return false;
	}

	private IEnumerator AnimatePumps()
	{
		// Triggers each pump 0.2 s after the previous one; null entries are skipped with no wait.
		float delay = 0.2f;
		for (int i = 0; i < PumpAnimators.Length; i++)
		{
			if (PumpAnimators[i])
			{
				PumpAnimators[i].SetTrigger("Play");
				yield return new WaitForSeconds(delay);
			}
		}
	}

	private void StopSucking()
	{
		if (_stopSucking != null)
		{
			StopCoroutine(_stopSucking);
			_stopSucking = null;
		}
	}

	private IEnumerator DelayStopSucking()
	{
		yield return new WaitForSeconds(CollectorSuckTime);
		CollectorAnimator.SetBool("Sucking", false);
	}

	private IEnumerator FinishContainer(ColorPopContainer container, int objIndex, Color color)
	{
		ColorPopRound settings = RoundSettings[_rounds];
		bool isLastObj = false;
		// StartCoroutine runs this synchronously up to the first yield, so this sees the count
		// before CheckContainer increments it. Example: with ObjectiveCount 6 and both containers,
		// objectives 4 and 5 aren't refilled, because the cutscene follows.
		if (_completedObjCount >= ObjectiveCount - 2 && settings.BothContainers)
		{
			isLastObj = true;
		}

		container.Animate(false, container.AnimateDelayTime + container.AnimateFillTime);
		yield return new WaitForSeconds(container.AnimateDelayTime + container.AnimateFillTime);

		Managers.SoundManager.PlaySound(SoundId.ColorPop_Vial_Fill_Complete);

		CompleteObjective(objIndex, color);
		yield return new WaitForSeconds(container.AnimateTime);
		container.Reset();

		if (!isLastObj)
		{
			StartContainer(container);
		}

		// On the first round, after the first objective, waits another animation span before the
		// color-changed sound.
		if (_rounds == 0 && _completedObjCount == 1)
		{
			//This is when the dialog updates, so make sure it's visible before playing the sound
			yield return new WaitForSeconds(container.AnimateTime);
			Managers.SoundManager.PlaySound(SoundId.ColorPop_ColorChanged);
		}
	}

	private ColorPopBall SpawnBall()
	{
		if (IsPlaying)
		{
			GameObject spawn = _ballsSpawnPool.Spawn(BallPrefab.gameObject);
			if (spawn)
			{
				ColorPopBall ball = spawn.GetComponent<ColorPopBall>();
				if (ball)
				{
					// Random X and Z within their ranges at the fixed spawn height.
					ball.transform.position = new Vector3(Random.Range(BallSpawnX.x, BallSpawnX.y), BallSpawnY, Random.Range(BallSpawnZ.x, BallSpawnZ.y));
					Color color = GetRandomColor();
					int colorFromContainerChance = BallColorFromContainerChance;

					if (_rounds == 0 && _roundBallCount == 0)
					{
						//Force the first ball of the first round to always be a container color
						colorFromContainerChance = 100;
					}

					if (MathUtils.RandomChance(colorFromContainerChance))
					{
						// Alternates between containers. If the container whose turn it is is
						// hidden or animating, only the turn flips and the ball keeps its random
						// color.
						if (_lastBallColorFromContainer == 0 && _dialog.LeftContainer.gameObject.activeSelf && !_dialog.LeftContainer.IsAnimating)
						{
							color = _dialog.LeftContainer.CurrentColor;
							_lastBallColorFromContainer = 1;
						}
						else if (_lastBallColorFromContainer == 1 && _dialog.RightContainer.gameObject.activeSelf && !_dialog.RightContainer.IsAnimating)
						{
							color = _dialog.RightContainer.CurrentColor;
							_lastBallColorFromContainer = 0;
						}
						else
						{
							_lastBallColorFromContainer = _lastBallColorFromContainer == 1 ? 0 : 1;
						}
					}

					ball.SetColor(color);
					// Passes the ball a pair of sort orders: the current layer and that layer
					// minus 200.
					ball.Setup(this, new Vector2(_ballSpawnLayer, _ballSpawnLayer - 200));

					// Example: with the collector's front order at 10, balls get 11, 15, 19 and so
					// on, wrapping back to 11 once the value passes 200.
					_ballSpawnLayer += 4;
					if (_ballSpawnLayer > 200)
					{
						_ballSpawnLayer = CollectorRenderFront.sortingOrder + 1;
					}

					_roundBallCount++;
					return ball;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Used when a container restarts, so a ball of its new color appears at once.
	/// </summary>
	private ColorPopBall SpawnBall(Color forceColor)
	{
		if (IsPlaying)
		{
			ColorPopBall ball = SpawnBall();
			if (ball)
			{
				ball.SetColor(forceColor);
			}

			return ball;
		}

		return null;
	}

	private void OnTapBall(ColorPopBall ball)
	{
		Vector3 hitPosition = ball.transform.position;
		// Balls below the collector's sort point can't be popped.
		if (hitPosition.y < CollectorLayerSortPos.position.y)
		{
			return;
		}

		// Each active container is checked in turn; a matching container gains fill, and either
		// match counts as correct.
		bool leftCorrect = _dialog.LeftContainer.gameObject.activeSelf ? CheckContainer(hitPosition, _dialog.LeftContainer, ball.CurrentColor) : false;
		bool rightCorrect = _dialog.RightContainer.gameObject.activeSelf ? CheckContainer(hitPosition, _dialog.RightContainer, ball.CurrentColor) : false;
		bool correct = leftCorrect || rightCorrect;
		SpawnFeedback(hitPosition, correct);
		SpawnSplatFX(ball.CurrentColor, hitPosition, !correct);
		if (correct)
		{
			Managers.SoundManager.PlaySound(SoundId.ColorPop_Burst);
		}
		else
		{
			Managers.SoundManager.PlaySound(SoundId.ColorPop_Burst_Incorrect);
		}

		// The first pop during the onboarding pause completes the swipe step and resumes play.
		if (Managers.OnboardingManager.IsPlaying && IsPaused)
		{
			Managers.OnboardingManager.CompleteStep(ColorPopOnboardingStep.Swipe.ToString(), true);
			UnpauseGame();
			_onboardingSwipeTarget = null;
			_allowInteract = true;
		}

		DespawnBall(ball);

		// Editor shortcut: fills the objectives with random colors and goes straight to the
		// cutscene.
		if (IsPlaying && Application.isEditor && EditorQuickCutscene)
		{
			for (int i = 0; i < _colorObjectives.Length; i++)
			{
				_colorObjectives[i] = GetRandomColor();
			}
			PlayCutscene();
		}
	}

	/// <summary>
	/// Public so pooled balls and other callers can return a ball to the pool.
	/// </summary>
	public void DespawnBall(ColorPopBall ball)
	{
		if (_ballsSpawnPool != null)
		{
			_ballsSpawnPool.Despawn(ball.gameObject);
		}
	}

	private void DestroyAllBalls()
	{
		if (_ballsSpawnPool != null)
		{
			_ballsSpawnPool.DestroyAll();
		}

		// Resetting the count makes the first-ball rules in SpawnBall and PlayGame apply again
		// after Load or a cutscene.
		_roundBallCount = 0;
	}

	private void SpawnFeedback(Vector3 position, bool isCorrect)
	{
		if (IsPlaying)
		{
			GameObject spawn = _feedbackSpawnPool.Spawn(FeedbackPrefab.gameObject);
			if (spawn)
			{
				ColorPopFeedback feedback = spawn.GetComponent<ColorPopFeedback>();
				if (feedback)
				{
					feedback.transform.SetParent(_dialog.transform, false);
					// The viewport position (0 to 1) is used as both anchors, so the feedback sits
					// over the ball on the dialog canvas.
					Vector2 pos = (Vector2)EnvCamera.WorldToViewportPoint(position);
					feedback.RectRef.anchorMin = pos;
					feedback.RectRef.anchorMax = pos;
					feedback.Setup(this, isCorrect);
				}
			}
		}
	}

	public void DespawnFeedback(ColorPopFeedback feedback)
	{
		if (_feedbackSpawnPool != null)
		{
			_feedbackSpawnPool.Despawn(feedback.gameObject);
		}
	}

	private void DestroyAllFeedback()
	{
		if (_feedbackSpawnPool != null)
		{
			_feedbackSpawnPool.DestroyAll();
		}
	}

	private void DestroyAllFX()
	{
		if (_splatFXSpawnPool != null)
		{
			_splatFXSpawnPool.DestroyAll();
		}
		if (_suckFXSpawnPool != null)
		{
			_suckFXSpawnPool.DestroyAll();
		}
		if (_slashFXSpawnPool != null)
		{
			_slashFXSpawnPool.DestroyAll();
		}
	}
	
	private void SpawnSplatFX(Color color, Vector3 position, bool isSmallFX)
	{
		if (IsPlaying)
		{
			// A wrong pop gets the small splat, a correct one the full splat.
			GameObject spawn = _splatFXSpawnPool.Spawn(isSmallFX ? SplatSmallFXPrefab.gameObject : SplatFXPrefab.gameObject);
			if (spawn)
			{
				ColorPopBallSplatFX splat = spawn.GetComponent<ColorPopBallSplatFX>();
				if (splat)
				{
					splat.transform.position = position;
					splat.SetColor(color);
					splat.Setup(_splatFXSpawnPool);
				}
			}
		}
	}

	private void SpawnSuckFX(Color color, Vector3 hitPosition)
	{
		if (IsPlaying)
		{
			GameObject spawn = _suckFXSpawnPool.Spawn(SuckFXPrefab.gameObject);
			if (spawn)
			{
				ColorPopSuckFX suck = spawn.GetComponent<ColorPopSuckFX>();
				if (suck)
				{
					suck.transform.position = CollectorSuckFXPos.position;
					Vector3 diff = hitPosition - CollectorSuckFXPos.position;
					// Points the suction effect from the collector toward the popped ball.
					suck.transform.rotation = Quaternion.LookRotation(diff);
					suck.SetColor(color);
					suck.Setup(_suckFXSpawnPool);
				}
			}
		}
	}

	private void SpawnSlashFX(Vector3 startPos, Vector3 endPos)
	{
		if (IsPlaying)
		{
			GameObject spawn = _slashFXSpawnPool.Spawn(SlashFXPrefab.gameObject);
			if (spawn)
			{
				SimpleEffect slash = spawn.GetComponent<SimpleEffect>();
				if (slash)
				{
					// The rotation uses the full swipe vector before the start point's depth is
					// flattened.
					slash.transform.rotation = Quaternion.LookRotation(endPos - startPos);
					startPos.z = -3;
					slash.transform.position = startPos;
					slash.Setup(_slashFXSpawnPool);
				}
			}
		}
	}

	private void MoveSlashTrail(Vector3 position)
	{
		SlashTrailFX.position = position;
		ToggleSlashTrail(true);
	}

	private void ToggleSlashTrail(bool show)
	{
		SlashTrailFX.gameObject.SetActive(show);
	}

	private void PlayCutscene()
	{
		// Guards against starting the cutscene twice, for example from the editor shortcut after
		// the real completion.
		if (!IsCutscene)
		{
			StartCoroutine(OnPlayCutscene());
		}
	}

	private IEnumerator OnPlayCutscene()
	{
		StopGame();
		ToggleSlashTrail(false);

		IsCutscene = true;
		Managers.DialogManager.Hide("NavigationDialog");

		for (int i = 0; i < CutsceneEmptyMarkers.Length; i++)
		{
			if (CutsceneEmptyMarkers[i])
			{
				CutsceneEmptyMarkers[i].SetEmpty(true);
			}
		}

		// Colored markers and cutscene containers share index i, so CutsceneContainers and
		// _colorObjectives need at least as many entries as CutsceneColoredMarkers.
		for (int i = 0; i < CutsceneColoredMarkers.Length; i++)
		{
			if (CutsceneColoredMarkers[i])
			{
				CutsceneColoredMarkers[i].SetColor(_colorObjectives[i]);
			}
			if (CutsceneContainers[i])
			{
				CutsceneContainers[i].SetFill(1, false);
				CutsceneContainers[i].SetColor(_colorObjectives[i]);
			}
		}

		if (_dialog.LeftContainer.gameObject.activeSelf)
		{
			_dialog.LeftContainer.Animate(false);
		}
		if (_dialog.RightContainer.gameObject.activeSelf)
		{
			_dialog.RightContainer.Animate(false);
		}

		// Lets the dialog containers finish their exit animation before the game view is swapped
		// for the cutscene.
		yield return new WaitForSeconds(_dialog.LeftContainer.AnimateTime);

		DestroyAllBalls();
		UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, false, true, true);
		UIUtils.ToggleCanvasGrp(GameGrp, false, true, true);
		UIUtils.ToggleCanvasGrp(CutsceneGrp, true, true, true);

		Collector.SetActive(false);
		CharacterRef.gameObject.SetActive(true);
		CutsceneAnimator.SetBool("Play", true);

		Managers.MusicManager.StopMusic(0.5f);

		Managers.SoundManager.PlaySound(SoundId.ColorPop_Payoff);
		Managers.SoundManager.PlaySound(SoundId.ColorPop_End);
	}

	/// <summary>
	/// Empties the cutscene containers with staggered delays of 0, 0.2, 0.4 s and so on; null
	/// entries don't advance the delay.
	/// </summary>
	public void CutsceneEmptyContainers()
	{
		float delay = 0f;
		for (int i = 0; i < CutsceneColoredMarkers.Length; i++)
		{
			if (CutsceneContainers[i])
			{
				CutsceneContainers[i].SetEmpty(true, delay);
				delay += 0.2f;
			}
		}
	}

	/// <summary>
	/// Grants the reward; its completion callback then ends the cutscene.
	/// </summary>
	public void OnCutsceneAnimationDone()
	{
		GiveReward();
	}

	private void EndCutscene()
	{
		IsCutscene = false;
		_rounds++;
		// Advances the round but stays on the last entry; with three rounds the sequence is 0, 1,
		// 2, 2, ...
		_rounds = _rounds >= RoundSettings.Length ? RoundSettings.Length - 1 : _rounds;
		UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, true, true, true);
		UIUtils.ToggleCanvasGrp(GameGrp, true, true, true);
		UIUtils.ToggleCanvasGrp(CutsceneGrp, false, true, true);

		Collector.SetActive(true);
		CharacterRef.gameObject.SetActive(false);
		CutsceneAnimator.SetBool("Play", false);

		Managers.MusicManager.PlayMusic(MusicId, 0.5f);
		StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog", "Standard"));
		// Restarts the game directly, because the dialog is still loaded.
		StartGame();
	}

	private void GiveReward()
	{
		Managers.RewardManager.AddCreativityDust(RewardSize, OnGiveRewardComplete);
	}

	private void OnGiveRewardComplete(CreativityFillReturnType type)
	{
		EndCutscene();
	}

	private enum ColorPopOnboardingStep
	{
		Swipe
	}

	private ColorPopBall _onboardingSwipeTarget;
	private bool _allowInteract = true;

	/// <summary>
	/// Points a drag prompt across the first active ball and pauses launches until OnTapBall sees a
	/// pop. If no ball is active, it just re-enables input.
	/// </summary>
	private IEnumerator ShowOnboardingStep(ColorPopOnboardingStep step, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		if (step == ColorPopOnboardingStep.Swipe)
		{
			if (_ballsSpawnPool != null)
			{
				GameObject[] actives = _ballsSpawnPool.GetAllActive(BallPrefab.gameObject);
				if (actives != null && actives.Length >= 1)
				{
					_onboardingSwipeTarget = actives[0].GetComponent<ColorPopBall>();
				}
			}

			if (_onboardingSwipeTarget != null)
			{
				// The prompt runs from 2.5 units left and 1 below the ball to 2.5 right and 1
				// above it.
				Vector2 offset = new Vector2(2.5f, 1f);

				Vector3 start = _onboardingSwipeTarget.transform.position;
				start.x -= offset.x;
				start.y -= offset.y;

				Vector3 end = _onboardingSwipeTarget.transform.position;
				end.x += offset.x;
				end.y += offset.y;

				PauseGame();

				Managers.SoundManager.PlaySound(SoundId.ColorPop_TapOrSwipe);
				Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { start, end }, 0.5f, 0.5f, null));

				// A short wait before input is allowed again.
				yield return new WaitForSeconds(0.2f);
			}

			_allowInteract = true;
		}
	}
}
