/*
 * Runs a stacking minigame: the player drags a cone sideways to catch falling ice-cream scoops,
 * which are jointed into a wobbling stack until one breaks off. InitializeAsync registers the
 * input listeners and awaits Load, which builds the object pools. It then shows the dialog, whose
 * callback starts the first round through StartGame, and the PlayGame coroutine spawns scoops and
 * toppings on random timers. Landings arrive through OnScoopHit, which joints the scoop, culls old
 * ones, moves the camera and raises difficulty from the shared _scoopStack and _stackCount.
 * OnScoopBreakOff leads to FallStack, then PlayCutscene, then the reward callback, then
 * EndCutscene, which calls StartGame again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Red;
using GameTools;
using UnityEngine.UI;

/// <summary>
/// Implements the down, up and update input listener interfaces; the three handlers are added to
/// the InputManager in InitializeAsync and removed again in Terminate.
/// </summary>
public class IceCreamLocation : LocationController, InputInterfaces.IDownListener, InputInterfaces.IUpListener, InputInterfaces.IUpdateListener
{
	/// <summary>
	/// Each Editor option below is only read together with an Application.isEditor check, so none
	/// of them affect a player build.
	/// </summary>
	[Header("Editor")]
	public bool EditorTestOnboarding;
	public bool EditorPauseSpawning;
	public bool EditorStartBG;
	public int  EditorStartBGIndex;
	public bool EditorUseTestTopping;
	public int  EditorTestTopping;
	public bool EditorJumpToCutscene;
	public bool EditorUseTestHighScore;
	public int  EditorTestHighScore;
	public bool EditorUseTestStartStackCount;
	public int  EditorTestStartStackCount;

	/// <summary>
	/// Reward for a round that does not beat the high score; a new high score uses
	/// HighScoreRewardSize instead.
	/// </summary>
	public CreativityRewardSize RewardSize;
	[Header("Reward Settings:")] 
	public CreativityRewardSize HighScoreRewardSize = CreativityRewardSize.Medium;

	/// <summary>
	/// Holds each difficulty value at zero stacked scoops and at maximum difficulty;
	/// IncreaseDifficulty overwrites the difficulty fields below from it, so their inspector values
	/// are replaced when a round starts.
	/// </summary>
	public IceCreamSettings BaseSettings;
    [Header("Difficulty:")]
	public int DifficultyMaxStackCount = 300;

	/// <summary>
	/// Random range in seconds, x to y, waited between scoop spawns.
	/// </summary>
	public Vector2 ScoopSpawnRate			= new Vector2(0.5f, 1.5f);
	public float ScoopGravityFallScale		= 0.3f;
	public Vector2 ToppingsSpawnRate		= new Vector2(8.0f, 15.0f);
	public float ToppingsFallSpeed			= 16.0f;
	public float LeanBreakAngle				= 70.0f;
	public float DragIncAmount				= 100f;
	public float AngularDragIncAmount		= 1000f;
	/// <summary>
	/// Multiplied by 100 and by the per-frame drag distance to give the sideways force on the
	/// stack.
	/// </summary>
	public float StackMoveTipForce 			= 25.0f;

	[Header("Settings:")]
	public float StartSpawnDelay			= 1.0f;
	public float CameraYPadding				= 3.0f;
	public float StackSpacing				= 0.5f;
	public float StackSpringDistance		= 0.2f;
	/// <summary>
	/// Height above the camera where scoops and toppings spawn; FallStack also reuses it as the
	/// distance the camera and cone drop.
	/// </summary>
	public float SpawnScoopYPos				= 14f;
	/// <summary>
	/// Inset from each screen edge for spawn x positions; Load raises it to 4.5 on screens wider
	/// than 2:1.
	/// </summary>
	public float SpawnScoopXPadding			= 1.0f;

	public int VisibleScoops				= 15;
	/// <summary>
	/// The best line is only shown when the stack is fewer than this many scoops below the high
	/// score.
	/// </summary>
	public int HighScoreShowDistance		= 25;
	public float BGSegmentHeight			= 16.5f;
	public float BGStartYPos                = -8f;

    public int CutsceneScorePerMess         = 15;
    public float CutsceneAnimateTimePerUnit = 0.075f;
    public float CutsceneAnimateEndTime     = 3.0f;
    public EaseType CutsceneAnimateEase    = EaseType.EaseOutQuad;

	/// <summary>
	/// Flavors and FlavorColors share an index, so FlavorColors needs at least as many entries as
	/// Flavors.
	/// </summary>
	public Sprite[] Flavors;
	public Color[] FlavorColors;
	public IceCreamTopping[] Toppings;
	public IceCreamBG[] Backgrounds;
    
	[Header("References:")]
    public Camera EnvCamera;
	public GameObject GameGrp;
	public GameObject GameBG;
	public IceCreamCone Cone;
	public Transform ScreenLeftEdge;
	public Transform ScreenRightEdge;
	public IceCreamScoop ScoopPrefab;
	public GameObject BestLine;
	public Text BestNumText;
	public GameObject HighScoreGrp;
	public IceCreamScoreStack ScoreStack1;
	public IceCreamScoreStack ScoreStack2;
	public GameObject HighScoreBG;
	public IceCreamLandOnScoopFX LandOnScoopFX;

    /// <summary>
    /// Tween sets that must be killed on Unload; FallStack adds the cone fall here.
    /// </summary>
    private List<RedTween.Set> _animations = new List<RedTween.Set>();
	private IceCream_Ctrl _dialog = null;
	/// <summary>
	/// False while a reward is being added, set true when the reward callback arrives.
	/// </summary>
	private bool _givenReward = false;
	[EditorReadOnly] public bool IsPlaying = false;
	[EditorReadOnly] public bool IsCutscene = false;

	private int _rounds = 0;
	
	private SpawnPool _effectsSpawnPool = null;
	/// <summary>
	/// Keeps the running PlayGame enumerator so StopGame can stop that exact coroutine.
	/// </summary>
	private IEnumerator _playGame = null;

	private bool _dragging = false;
	
	private SpawnPool _scoopsSpawnPool = null;
	/// <summary>
	/// Landed scoops in landing order, bottom first. Scoops culled below the frozen anchor are set
	/// to null rather than removed, so the indices of the others do not shift.
	/// </summary>
	private List<IceCreamScoop> _scoopStack = new List<IceCreamScoop>();
	private int _lastFlavor = -1;
	private float _lastScoopTime = 0.0f;
	private float _nextScoopTime = 0.0f;
	private Vector3 _lastDragPos = Vector3.zero;
	/// <summary>
	/// _stackCount counts landings this round; _spawnCount counts spawns and drives sort order and
	/// the near-cone spread.
	/// </summary>
	private int _stackCount = 0;
	private int _spawnCount = 0;
	/// <summary>
	/// Local x of the newest stacked scoop relative to the cone; OnUpdate subtracts it from the
	/// drag target.
	/// </summary>
	private float _lastStackXOffset = 0.0f;

	private RedTween.Set _animateCam = null;
	/// <summary>
	/// Where the camera is headed, used for background spawning and culling before the camera tween
	/// has finished.
	/// </summary>
	private Vector3 _camTargetPos = Vector3.zero;

	private SpawnPool _toppingsSpawnPool = null;
	private float _lastToppingTime = 0.0f;
	private float _nextToppingTime = 0.0f;
	private int _lastTopping = -1;

	private List<GameObject> _backgrounds = new List<GameObject>();
	private int _bgIndex = 0;
	/// <summary>
	/// World y at which the next background segment is placed.
	/// </summary>
	private float _bgSpawnYPos = 0.0f;

	private int _highScore = 0;

	private RedTween.Set _animateBestLine = null;

	/// <summary>
	/// Cone position captured in Load and restored at the start of each round.
	/// </summary>
	private Vector3 _coneStartPos = Vector3.zero;
	/// <summary>
	/// Once set, the first-round tip sound is not played again.
	/// </summary>
	private bool _promptTip = false;

	public override string Parent {
		get {
			return "ArcadeMap"; // we want the nav dialog
		}
	}

	/// <summary>
	/// Hands the setup work to the InitializeAsync coroutine.
	/// </summary>
	protected override void Initialize() {
		StartCoroutine( InitializeAsync() );
	}

	/// <summary>
	/// Removes the same three listeners InitializeAsync added, then unloads, before the base
	/// termination runs.
	/// </summary>
	public override void Terminate() {
		ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(OnDown);
		ManagerDirector.Inst.GetManager<InputManager>().RemoveUpdateListener(OnUpdate);
		ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(OnUp);

		Unload();

		base.Terminate();
	}

	/// <summary>
	/// Load is awaited before the dialog is requested, so the pools and start positions exist by
	/// the time OnDialogLoaded calls StartGame; InitComplete comes last.
	/// </summary>
	protected override IEnumerator InitializeAsync() {
		ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
		ManagerDirector.Inst.GetManager<InputManager>().AddUpdateListener(OnUpdate);
		ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);
		
		if (Application.isEditor) {
			// The audio bundle load is started but not awaited.
			StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/arcade"));
		}
		
		// start loading
		yield return StartCoroutine( Load() );
		
		// show dialogs
		yield return Managers.DialogManager.ShowAsync<IceCream_Ctrl>("IceCreamDialog", "Standard", null, null, OnDialogLoaded);

		InitComplete();
	}

	protected override void Enter() 
	{
		Managers.SoundManager.PlaySound(SoundId.IceCream_Intro);
		Entered();
	}

	protected override void Exit(bool back) 
	{
        Managers.DialogManager.Remove("IceCreamDialog");
        Exited();
	}
	
	/// <summary>
	/// A second press while already dragging is ignored. z = 7 makes ScreenToWorldPoint project
	/// onto a plane 7 units in front of the camera.
	/// </summary>
	public void OnDown(Vector3 position) {
		if (!IsPlaying || _dragging) return;

		_dragging = true;
		position.z = 7;
		_lastDragPos = EnvCamera.ScreenToWorldPoint(position);

		if (Managers.OnboardingManager.IsPlaying) {
			Managers.OnboardingManager.CompleteStep(IceCreamLocation.IceCreamOnboardingStep.Drag.ToString(), true);
		}
	}

	/// <summary>
	/// Moves the cone toward the finger and pushes the stack against the motion. The target x is
	/// the finger's world x clamped between the screen edge markers, minus _lastStackXOffset. The
	/// Lerp factor deltaTime*50 is about 0.83 at 60 fps, so the cone covers most of the gap each
	/// frame; Lerp clamps it at 1 on slow frames.
	/// </summary>
	public void OnUpdate(Vector3 position) {
		if (!IsPlaying || !_dragging) return;

		position.z = 7;
		Vector3 coneStartPos = Cone.transform.position;
		coneStartPos.x = EnvCamera.ScreenToWorldPoint(position).x;
		coneStartPos.x = Mathf.Clamp(coneStartPos.x, ScreenLeftEdge.position.x, ScreenRightEdge.position.x);
		coneStartPos.x -= _lastStackXOffset;
		Cone.transform.position = Vector3.Lerp(Cone.transform.position, coneStartPos, Time.deltaTime * 50.0f);
		
		// Example: a target that moved 0.1 units right with StackMoveTipForce 25 gives 0.1*2500 =
		// 250, which becomes -250 because the motion was to the right.
		float forceDelta = (coneStartPos - _lastDragPos).magnitude;
		forceDelta *= StackMoveTipForce * 100;

		if (coneStartPos.x > _lastDragPos.x) {
			forceDelta *= -1;
		}
		
		if (!Mathf.Approximately(forceDelta, 0.0f)) {
			ApplyStackForce(forceDelta);
		}

		// Stores the target rather than the lerped cone position, so next frame's force is
		// measured between targets.
		_lastDragPos = coneStartPos;
	}

	/// <summary>
	/// Ends the drag; the position argument is not used.
	/// </summary>
	public void OnUp(Vector3 position) {
		if (!IsPlaying || !_dragging) return;

		_dragging = false;
	}
	
	/// <summary>
	/// Casts a 3D ray up to 150 units from the screen point and returns component T on the hit
	/// object, or default when nothing is hit or the object lacks T.
	/// </summary>
	private T CheckRay<T>(Vector3 pos) {
		Ray ray = EnvCamera.ScreenPointToRay(pos);

		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, 150))
		{
			T hitObject = hit.transform.gameObject.GetComponent<T>();
			return hitObject;
		}
		
		return default(T);
	}
	
	/// <summary>
	/// 2D version; with inParent the search for T also walks up the hit collider's parents.
	/// </summary>
	private T CheckRay2D<T>(Vector3 pos, bool inParent = false) {
		Ray ray = EnvCamera.ScreenPointToRay(pos);

		var hit = Physics2D.Raycast(ray.origin, ray.direction, 150);
		if (hit.collider != null)
		{
			T hitObject = inParent ? hit.collider.GetComponentInParent<T>() : hit.collider.GetComponent<T>();
			return hitObject;
		}
		
		return default(T);
	}
	
	/// <summary>
	/// Returns one slot per hit, in hit order, with default where a collider lacks T, or null when
	/// nothing is hit.
	/// </summary>
	private T[] CheckRay2DAll<T>(Vector3 pos) {
		Ray ray = EnvCamera.ScreenPointToRay(pos);

		var hits = Physics2D.RaycastAll(ray.origin, ray.direction, 150);
		if (hits != null && hits.Length > 0)
		{
			T[] hitObjects = new T[hits.Length];
			for (int i = 0; i < hits.Length; i++)
			{
				hitObjects[i] = hits[i].collider.GetComponent<T>();
			}
			
			return hitObjects;
		}
		
		return null;
	}
	
	/// <summary>
	/// Losing focus or pausing (below) releases the drag, so the cone is not left following a
	/// finger that has gone.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
		if (!focus) {
			Drop();
		}
	}
	
	private void OnApplicationPause (bool pause) {
		if (pause) {
			Drop();
		}
	}

	/// <summary>
	/// Reads the first touch, else the mouse, only to call OnUp, which ignores the position.
	/// </summary>
	private void Drop() {
		Vector3 pos = Vector3.zero;
		if (Input.touchCount > 0) {
			pos = Input.touches[0].position;
		} else {
			pos = Input.mousePosition;
		}

		OnUp(pos);
	}
	
	/// <summary>
	/// Creates the effect, scoop and topping pools, captures camera and cone start positions and
	/// reads the saved high score, with an editor override.
	/// </summary>
	private IEnumerator Load() {
		_effectsSpawnPool = new SpawnPool();
		_scoopsSpawnPool = new SpawnPool();
		_toppingsSpawnPool = new SpawnPool();
		
		_camTargetPos = EnvCamera.transform.position;
		_coneStartPos = Cone.transform.position;
		_highScore = GetHighScore();
		if (Application.isEditor && EditorUseTestHighScore) _highScore = EditorTestHighScore;

		// Aspect above 2 means the screen is more than twice as wide as it is tall.
		if (EnvCamera.aspect > 2) {
			SpawnScoopXPadding = 4.5f;
		}

		yield return null;
	}

	/// <summary>
	/// Kills tweens, clears every pooled and instantiated object and saves the player record on the
	/// way out.
	/// </summary>
	private void Unload() {
		KillAllAnimations();

		DestroyAllScoops();
		DestroyAllToppings();
		DestroyAllBackgrounds();
		DestroyAllEffects();
		
		StopAnimatingCamera();
		StopCoroutine(FallStack());

		SaveHighScore();
	}
	
	/// <summary>
	/// Keeps only the first dialog reference but starts a round on every call.
	/// </summary>
	private void OnDialogLoaded(IceCream_Ctrl dialog) {
		if (_dialog == null) {
			_dialog = dialog;
		}
		
		StartGame();
	}
	
	private void OnDestroy() {}

	/// <summary>
	/// Null entries are skipped before Kill; the list is emptied afterwards.
	/// </summary>
	private void KillAllAnimations() {
		for (int i = 0; i < _animations.Count; i++) {
			if (_animations[i] != null) _animations[i].Kill();
		}

		_animations.Clear();
	}

	/// <summary>
	/// Step names double as onboarding step ids through ToString().
	/// </summary>
	enum IceCreamOnboardingStep {
		Drag,
	}
	
	/// <summary>
	/// Calling StopGame first stops any PlayGame coroutine already running, so two spawn loops
	/// never overlap.
	/// </summary>
	private void StartGame() {
		StopGame();
		
		IsPlaying = true;
		GameGrp.SetActive(true);
		GameBG.SetActive(true);
		HighScoreGrp.SetActive(false);
		HighScoreBG.SetActive(false);

		DestroyAllScoops();
		DestroyAllToppings();
		
		_stackCount = 0;
		_spawnCount = 0;
		_scoopStack.Clear();

		if (Application.isEditor && EditorUseTestStartStackCount) _stackCount = EditorTestStartStackCount;
		// The editor jump goes straight to the cutscene, before the dialog, timers and cone are
		// reset.
		if (Application.isEditor && EditorJumpToCutscene) {
			PlayCutscene();
			return;
		}
		
		UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, true, true, false);
		_dialog.StackNumText.text = _stackCount.ToString();
		
		IncreaseDifficulty();
		
		// Setting the last scoop time 1000 s back with a zero interval makes the first scoop spawn
		// on PlayGame's first check after StartSpawnDelay.
		_lastScoopTime = Time.time - 1000.0f;
		_nextScoopTime = 0.0f;

		// The first topping waits the full upper bound of ToppingsSpawnRate, as already set by
		// IncreaseDifficulty above.
		_lastToppingTime = Time.time;
		_nextToppingTime = ToppingsSpawnRate.y;

		Cone.ColliderRef.enabled = true;
		Cone.transform.localRotation = Quaternion.identity;
		Cone.transform.position = _coneStartPos;
		
		_lastStackXOffset = 0.0f;

		if (Application.isEditor && EditorStartBG) {
			_bgIndex = Mathf.Min(EditorStartBGIndex, Backgrounds.Length - 1);
		}
		
		// Only the camera's y is reset; x and z keep their values.
		_camTargetPos.y = 0.0f;
		EnvCamera.transform.position = _camTargetPos;

		_lastDragPos = Vector3.zero;

		UpdateBestLine();

		// Two segments are placed up front; with BGStartYPos -8 and height 16.5 they sit at -8 and
		// 8.5, leaving _bgSpawnYPos at 25.
		DestroyAllBackgrounds();
		_bgSpawnYPos = BGStartYPos;
		_bgIndex = 0;
		SpawnBackground();
		SpawnBackground();
		
		_playGame = PlayGame();
		StartCoroutine(_playGame);

		// The drag prompt appears one second in when the onboarding step is still pending, or when
		// the editor forces it.
		if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(IceCreamLocation.IceCreamOnboardingStep.Drag.ToString())) {
			StartCoroutine(ShowOnboardingStep(IceCreamLocation.IceCreamOnboardingStep.Drag, 1.0f));
		}
	}

	/// <summary>
	/// Checks both timers once per frame until IsPlaying goes false. A timer fires when the time
	/// since its last spawn reaches its randomly drawn interval, and it then draws the next
	/// interval.
	/// </summary>
	private IEnumerator PlayGame() {
		yield return new WaitForSeconds(StartSpawnDelay);
		
		while(IsPlaying) {
			if (Time.time - _lastToppingTime >= _nextToppingTime) {
				_lastToppingTime = Time.time;
				_nextToppingTime = UnityEngine.Random.Range(ToppingsSpawnRate.x, ToppingsSpawnRate.y);
				SpawnTopping();
			}

			if (Time.time - _lastScoopTime >= _nextScoopTime) {
				_lastScoopTime = Time.time;
				_nextScoopTime = Random.Range(ScoopSpawnRate.x, ScoopSpawnRate.y);
				SpawnScoop();	
			}

			yield return new WaitForEndOfFrame();
			// Holds the loop, and so all spawning, while the editor pause flag is set.
			while (IsPlaying && Application.isEditor && EditorPauseSpawning) {
				yield return new WaitForEndOfFrame();
			}
		}
	}

	/// <summary>
	/// Clears IsPlaying, which also ends PlayGame's loop, then stops the stored coroutine.
	/// </summary>
	private void StopGame() {
		IsPlaying = false;
		
		if (_playGame != null) {
			StopCoroutine(_playGame);
			_playGame = null;
		}
	}
	
	/// <summary>
	/// Interpolates each difficulty value linearly from its base to its maximum-difficulty setting.
	/// Example: base 1.0, max 0.4 and 150 of 300 scoops give amount 0.5 and 1.0 - 0.6*0.5 = 0.7.
	/// Vector2 ranges interpolate per component, and past DifficultyMaxStackCount the values stay
	/// at maximum.
	/// </summary>
	private void IncreaseDifficulty() {
		float amount = Mathf.Clamp((float)_stackCount / (float)DifficultyMaxStackCount, 0.0f, 1.0f);

		ScoopSpawnRate = BaseSettings.BaseScoopSpawnRate - (BaseSettings.BaseScoopSpawnRate - BaseSettings.MaxDiffScoopSpawnRate) * amount;
		ScoopGravityFallScale = BaseSettings.BaseScoopGravityFallScale - (BaseSettings.BaseScoopGravityFallScale - BaseSettings.MaxDiffScoopGravityFallScale) * amount;
		ToppingsSpawnRate = BaseSettings.BaseToppingsSpawnRate - (BaseSettings.BaseToppingsSpawnRate - BaseSettings.MaxDiffToppingsSpawnRate) * amount;
		ToppingsFallSpeed = BaseSettings.BaseToppingsFallSpeed - (BaseSettings.BaseToppingsFallSpeed - BaseSettings.MaxDiffToppingsFallSpeed) * amount;
		LeanBreakAngle = BaseSettings.BaseLeanBreakAngle - (BaseSettings.BaseLeanBreakAngle - BaseSettings.MaxDiffLeanBreakAngle) * amount;
		DragIncAmount = BaseSettings.BaseDragIncAmount - (BaseSettings.BaseDragIncAmount - BaseSettings.MaxDiffDragIncAmount) * amount;
		AngularDragIncAmount = BaseSettings.BaseAngularDragIncAmount - (BaseSettings.BaseAngularDragIncAmount - BaseSettings.MaxDiffAngularDragIncAmount) * amount;
		StackMoveTipForce = BaseSettings.BaseStackMoveTipForce - (BaseSettings.BaseStackMoveTipForce - BaseSettings.MaxDiffStackMoveTipForce) * amount;
	}

	/// <summary>
	/// Spawn x lies between the edges inset by SpawnScoopXPadding; y is SpawnScoopYPos above the
	/// camera. awayFromInput wins over nearCone.
	/// </summary>
	private Vector3 GetRandomSpawnPos(bool nearCone = false, bool awayFromInput = false) {
		float xPos = 0f;
		Vector2 spawnRange = new Vector2(ScreenLeftEdge.position.x + SpawnScoopXPadding, ScreenRightEdge.position.x - SpawnScoopXPadding);

		if (awayFromInput) {
			// World x 0 splits the halves: a finger last on the right spawns on the left, and
			// otherwise on the right.
			if (_lastDragPos.x > 0) {
				xPos = UnityEngine.Random.Range(spawnRange.x, 0f);
			} else {
				xPos = UnityEngine.Random.Range(0f, spawnRange.y);
			}
		} else if (nearCone) {
			xPos = Cone.transform.position.x;
			// The int overload excludes the maximum, so with _spawnCount 3 the offset is a whole
			// number from -3 to 2; at 0 it is always 0.
			xPos += UnityEngine.Random.Range(-_spawnCount, _spawnCount);
			xPos = Mathf.Clamp(xPos, spawnRange.x, spawnRange.y);
		} else {
			xPos = UnityEngine.Random.Range(spawnRange.x, spawnRange.y);
		}
		
		return new Vector3(xPos, EnvCamera.transform.position.y + SpawnScoopYPos, 0);
	}
	
	private void ToggleNav(bool show) {
		if (show) {
			StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog", "Standard"));
		} else {
			Managers.DialogManager.Hide("NavigationDialog");
		}
	}
	
	/// <summary>
	/// Plays the location's MusicId, which comes from the base class.
	/// </summary>
	private void ToggleMusic(bool play) {
		if (play) {
			Managers.MusicManager.PlayMusic(MusicId);
		} else {
			Managers.MusicManager.StopMusic();
		}
	}

	private IEnumerator DelayPlaySound(float delay, SoundId sfx) {
		yield return new WaitForSeconds(delay);
		Managers.SoundManager.PlaySound(sfx);
	}

	private int GetHighScore() {
		return SaveUtil.Games.GetIceCreamHighScore();
	}

	/// <summary>
	/// Only writes the value into the save data; SaveHighScore persists the record.
	/// </summary>
	private void SetHighScore(int score) {
		SaveUtil.Games.SetIceCreamHighScore(score);
	}

	private void SaveHighScore() {
		StartCoroutine(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Games));
	}
	
	/// <summary>
	/// Writes the new score to the save data without changing _highScore; PlayCutscene updates that
	/// field.
	/// </summary>
	private void CheckForHighScore() {
		if (_stackCount > _highScore) {
			SetHighScore(_stackCount);
		}
	}

	/// <summary>
	/// Shows the best line while a high score exists and the stack is at or below it by fewer than
	/// HighScoreShowDistance scoops. Example: high 40, stack 30 and StackSpacing 0.5 place it
	/// 10*1.0 = 10 units above the camera. It tweens when already visible and snaps into place
	/// otherwise.
	/// </summary>
	private void UpdateBestLine() {
		if (_highScore > 0 && _stackCount <= _highScore && (_highScore - _stackCount) < HighScoreShowDistance) {
			StopAnimatingBestLine();
			float yPos = EnvCamera.transform.position.y + ((_highScore - _stackCount) * (StackSpacing * 2));
			Vector3 newPos = new Vector3(0, yPos, 0);
			if (BestLine.activeSelf) {
				_animateBestLine = RedTween.MoveTo(BestLine, newPos, 0.25f, EaseType.Linear);
			} else {
				BestLine.transform.position = newPos;
			}
			
			BestNumText.text = _highScore.ToString();
			BestLine.SetActive(true);
			
			CheckForHighScore();
		} else {
			// Turn Off
			if (_stackCount < _highScore || _stackCount > _highScore + HighScoreShowDistance) {
				BestLine.SetActive(false);
			}
		}
	}
	
	private void StopAnimatingBestLine() {
		if (_animateBestLine != null) {
			_animateBestLine.Kill();
			_animateBestLine = null;
		}
	}
	
	/// <summary>
	/// The first five spawns fall near the cone. The flavor is redrawn until it differs from the
	/// last one, when there is more than one. Sort order 10, 13, 16 and so on draws later scoops
	/// above earlier ones and leaves room for the landing effect one below.
	/// </summary>
	private IceCreamScoop SpawnScoop() {
        GameObject spawnObj = _scoopsSpawnPool.Spawn(ScoopPrefab.gameObject);
        if (spawnObj) {
            IceCreamScoop scoop = spawnObj.GetComponent<IceCreamScoop>();
            if (scoop) {
                scoop.transform.rotation = Quaternion.identity;
                scoop.transform.SetParent(GameGrp.transform, false);
                scoop.transform.position = GetRandomSpawnPos(_spawnCount < 5);

                int flavor = UnityEngine.Random.Range(0, Flavors.Length);
                while (IsPlaying && flavor == _lastFlavor && Flavors.Length > 1) {
                    flavor = UnityEngine.Random.Range(0, Flavors.Length);
                }

                _lastFlavor = flavor;
                scoop.Scoop.sprite = Flavors[flavor];
                scoop.FlavorColor = FlavorColors[flavor];
                scoop.Scoop.sortingOrder = (_spawnCount * 3) + 10;
                scoop.Setup(this, _scoopsSpawnPool);
                scoop.RigidbodyRef.gravityScale = ScoopGravityFallScale;

                _spawnCount++;

                return scoop;
            }
        }
        
        return null;
	}

	/// <summary>
	/// The scoop is unparented, keeping its world position, before being returned to the pool;
	/// without a pool it is destroyed.
	/// </summary>
	private void DespawnScoop(IceCreamScoop scoop) {
		if (_scoopsSpawnPool != null) {
			scoop.transform.SetParent(null, true);
			_scoopsSpawnPool.Despawn(scoop.gameObject);
		} else {
			Destroy(scoop.gameObject);
		}
	}

	private void DestroyAllScoops() {
		if (_scoopsSpawnPool != null) {
			_scoopsSpawnPool.DestroyAll();
		}
	}
	
	/// <summary>
	/// Walks from the top of the stack down, so the newest scoop gets the full force and each
	/// stacked scoop below gets 95% of the one above: 250, 237.5, 225.6 and so on.
	/// </summary>
	private void ApplyStackForce(float xDelta) {
		for (int i = _scoopStack.Count - 1; i >= 0; i--) {
			if (_scoopStack[i] && _scoopStack[i].gameObject.activeSelf && _scoopStack[i].State == IceCreamScoop.IceCreamScoopState.Stacked) {
				_scoopStack[i].RigidbodyRef.AddForce(new Vector2(xDelta, 0.0f));
				xDelta *= 0.95f;
			}
		}
	}

	/// <summary>
	/// Accepts a landing only on the cone collider or on the current top stacked scoop; contacts
	/// with lower scoops are ignored.
	/// </summary>
	public void OnScoopHit(IceCreamScoop scoop, Collider2D hit) {
		IceCreamScoop hitScoop = null;
		for (int i = _scoopStack.Count - 1; i >= 0; i--) {
			if (_scoopStack[i] && _scoopStack[i].gameObject.activeSelf && _scoopStack[i].State == IceCreamScoop.IceCreamScoopState.Stacked) {
				hitScoop = _scoopStack[i];
				break;
			}
		}
		
		if (hit == Cone.ColliderRef || (hitScoop != null && hitScoop.ColliderRef == hit)) {
            scoop.transform.SetParent(Cone.transform, true);
            // The first scoop is snapped to the cone's origin; later ones keep the world position
            // where they touched.
            if (_stackCount == 0) {
                scoop.transform.localPosition = Vector3.zero;
            }
            scoop.OnStacked();
			_scoopStack.Add(scoop);
			_stackCount++;
			_lastStackXOffset = Cone.transform.InverseTransformPoint(scoop.transform.position).x;
			// After any landing the cone stops catching, so only the top scoop can take the next
			// one until StartGame enables it again.
			Cone.ColliderRef.enabled = false;
			Managers.SoundManager.PlaySound(SoundId.IceCream_Stack);

			// Remove scoops no longer in the scene
			int oldestScoop = 0;
			int removeIdx = 0;
			if (_stackCount > VisibleScoops) {
				for (int i = _scoopStack.Count - 1; i >= 0; i--) {
					if (_scoopStack[i] && _scoopStack[i].gameObject.activeSelf && _scoopStack[i].State == IceCreamScoop.IceCreamScoopState.Stacked) {
						oldestScoop++;
						if (oldestScoop == VisibleScoops) {
							removeIdx = i;
							break;
						}
					}
				}
			}
			
			// Joints
			Rigidbody2D lastScoop = null;
            // Scoops above removeIdx are jointed to the body below, whose connected anchor sits
            // StackSpacing above its origin. Each landing cuts their gravity scale by 0.1, down to
            // 0, and adds drag, so lower scoops end up the most damped. The scoop at removeIdx is
            // made static as the anchor, and those below it are despawned and nulled.
            for (int i = 0; i < _scoopStack.Count; i++) {
                if (_scoopStack[i] != null) {
                    _scoopStack[i].IsTop = _scoopStack[i] == scoop;
                    if (_scoopStack[i].gameObject.activeSelf && _scoopStack[i].State == IceCreamScoop.IceCreamScoopState.Stacked) {
                        if (i > removeIdx) {
                            _scoopStack[i].Joint.enabled = true;
                            _scoopStack[i].Joint.connectedBody = lastScoop;
                            _scoopStack[i].Joint.anchor = Vector2.zero;
                            _scoopStack[i].Joint.connectedAnchor = new Vector2(0.0f, StackSpacing);
                            _scoopStack[i].Joint.distance = StackSpringDistance;
                            _scoopStack[i].RigidbodyRef.gravityScale = Mathf.Max(_scoopStack[i].RigidbodyRef.gravityScale - 0.1f, 0f);
                            _scoopStack[i].RigidbodyRef.drag += DragIncAmount;
                            _scoopStack[i].RigidbodyRef.angularDrag += AngularDragIncAmount;
                            lastScoop = _scoopStack[i].RigidbodyRef;
                            
                        	// Calls the scoop's Update at once rather than waiting for the next
                        	// frame.
                        	_scoopStack[i].Update();
                        } else if (i == removeIdx) {
							_scoopStack[i].RigidbodyRef.bodyType = RigidbodyType2D.Static;
							_scoopStack[i].RigidbodyRef.gravityScale = 0.0f;
							_scoopStack[i].RigidbodyRef.Sleep();
							_scoopStack[i].Joint.enabled = false;
							lastScoop = _scoopStack[i].RigidbodyRef;
                        } else if (i < removeIdx) {
							DespawnScoop(_scoopStack[i]);
							_scoopStack[i] = null;
							lastScoop = null;
                        }
                    }
                }
            }

            // Effects
			SpawnLandOnScoopEffect(scoop.FlavorColor, scoop.transform.position, scoop.Joint.connectedBody ? scoop.Joint.connectedBody.transform.rotation : scoop.transform.rotation, scoop.Scoop.sortingOrder - 1);

            // Camera
			if (hitScoop != null) {
				// The camera follows the previous top scoop plus CameraYPadding and only ever
				// moves up; the first landing on an empty cone does not move it.
				Vector3 newCamPos = _camTargetPos;
				newCamPos.y = hitScoop.transform.position.y + CameraYPadding;
				if (newCamPos.y > EnvCamera.transform.position.y) {
					StopAnimatingCamera();
					_animateCam = RedTween.MoveTo(EnvCamera.gameObject, newCamPos, 0.5f, EaseType.EaseInOutQuad);
					_camTargetPos = newCamPos;
				}
			}
			
            // Backgrounds
			if (_bgSpawnYPos < _camTargetPos.y + BGSegmentHeight) {
				SpawnBackground();
			}

            // Stack MGR
			UpdateBestLine();
			
			_dialog.StackNumText.text = _stackCount.ToString();
			IncreaseDifficulty();

            // Onboarding
            if (_rounds == 0 && !_promptTip) {
	            // Folds the Euler z angle into 0 to 180, so 330 becomes 30; a lean of half
	            // LeanBreakAngle, such as 35 at 70, plays the tip sound.
	            float leanAngle = scoop.transform.localRotation.eulerAngles.z;
	            float leanRot = leanAngle > 180.0f ? Mathf.Abs(360.0f - leanAngle) : Mathf.Abs(leanAngle);
	            Debug.Log(leanRot + " : " + LeanBreakAngle + " : " + leanAngle);

                if (leanRot >= LeanBreakAngle * 0.5f) {
	                _promptTip = true;
	                Managers.SoundManager.PlaySound(SoundId.IceCream_Tip);
                }
            }
            
            if (_rounds == 0) {
	            // This evaluates to 30 for any high score: below 30 it picks 30, otherwise high+1
	            // is at least 31 and Min returns 30.
	            int encourageScore = Mathf.Min(_highScore < 30 ? 30 : _highScore + 1, 30);
	            if (_stackCount == encourageScore) {
		            Managers.SoundManager.PlaySound(SoundId.IceCream_Encourage);
	            }
            }
		}
	}

	private void StopAnimatingCamera() {
		if (_animateCam != null) {
			_animateCam.Kill();
			_animateCam = null;
		}
	}

	/// <summary>
	/// The IsPlaying check lets only the first break-off in a round end it, since StopGame clears
	/// the flag.
	/// </summary>
	public void OnScoopBreakOff()
	{
		if (IsPlaying) {
			StopGame();
			
			CheckForHighScore();
			SaveHighScore();

			StartCoroutine(FallStack());
		}
	}

	/// <summary>
	/// Breaks the whole stack off, drops the camera and cone by SpawnScoopYPos over 2 s, and starts
	/// the cutscene after 3 s.
	/// </summary>
	private IEnumerator FallStack() {
		ToggleMusic(false);
		
		// find the angle
		float angleLeaning = 0.0f;
		for (int i = _scoopStack.Count - 1; i >= 0; i--) {
			if (_scoopStack[i] && _scoopStack[i].gameObject.activeSelf && _scoopStack[i].State == IceCreamScoop.IceCreamScoopState.Stacked) {
				// Takes the top stacked scoop's localRotation.z as the tilt the cone rotates
				// toward.
				angleLeaning = _scoopStack[i].transform.localRotation.z;
				break;
			}
		}
		
		// break off all scoops
		for (int i = 0; i < _scoopStack.Count; i++) {
			if (_scoopStack[i]) _scoopStack[i].BreakOff();
		}
		_scoopStack.Clear();

		// animate the camera
		StopAnimatingCamera();
		Vector3 animateTo = EnvCamera.transform.position;
		animateTo.y -= SpawnScoopYPos;
		// The camera never drops below y 0.
		animateTo.y = Mathf.Max(animateTo.y, 0);
		_animateCam = RedTween.MoveTo(EnvCamera.gameObject, animateTo, 2.0f, EaseType.EaseOutQuad);
		
		// animate the fall
		animateTo = Cone.transform.position;
		animateTo.y -= SpawnScoopYPos;
		
		RedTween.Set animateCone = RedTween.CreateSet("AnimateConeFall");
		animateCone.Track(0).AddMoveTo(Cone.gameObject, animateTo, 2.0f);
		// The start rotation is read again on every step, so each call slerps from the cone's
		// current rotation toward the target.
		animateCone.Track(1).AddStepFunction((val) => { AnimateRotation(val, Cone.transform, Cone.transform.localRotation, Quaternion.Euler(0f, 0f, angleLeaning)); }, 2.0f);
		animateCone.Play();
		_animations.Add(animateCone);

		Managers.SoundManager.PlaySound(SoundId.IceCream_TipFail);
		
		// delay then goto cutscene
		yield return new WaitForSeconds(3f);
		PlayCutscene();
		ToggleMusic(true);
	}
	
	private void AnimateRotation(float val, Transform obj, Quaternion startRotation, Quaternion targetRotation) {
		obj.localRotation = Quaternion.Slerp(startRotation, targetRotation, val);
	}
	
	/// <summary>
	/// Picks a topping the same way scoops pick flavors. The editor override replaces the choice
	/// after _lastTopping is recorded. A null prefab entry spawns nothing.
	/// </summary>
	private void SpawnTopping() {
		int topping = UnityEngine.Random.Range(0, Toppings.Length);
		while (IsPlaying && topping == _lastTopping && Toppings.Length > 1) {
			topping = UnityEngine.Random.Range(0, Toppings.Length);
		}
		_lastTopping = topping;
		
		if (Application.isEditor && EditorUseTestTopping) {
			topping = EditorTestTopping;
			topping = Mathf.Clamp(topping, 0, Toppings.Length - 1);
		}
		
		IceCreamTopping prefab = Toppings[topping];
		if (prefab) {
			GameObject spawnObj = _toppingsSpawnPool.Spawn(prefab.gameObject);
			if (spawnObj) {
				IceCreamTopping t = spawnObj.GetComponent<IceCreamTopping>();
				if (t) {
					t.transform.SetParent(GameGrp.transform, false);
					// Toppings spawn on the half of the screen away from the last drag position.
					t.transform.position = GetRandomSpawnPos(false, true);
					t.transform.localScale = Vector3.one;

					t.SetSortOrder((_spawnCount * 4) + 10);
					t.Setup(this, _toppingsSpawnPool);
				}
			}
		}
	}
	
	private void DestroyAllToppings() {
		if (_toppingsSpawnPool != null) {
			_toppingsSpawnPool.DestroyAll();
		}
	}
	
	/// <summary>
	/// Backgrounds are instantiated, not pooled. The index stops at the last entry, so that segment
	/// repeats. Segments more than four segment heights below the camera target are destroyed but
	/// stay in the list, where the bool check skips them.
	/// </summary>
	private void SpawnBackground() {
        GameObject spawnObj = Instantiate(Backgrounds[_bgIndex].gameObject);
		if (spawnObj) {
			spawnObj.transform.SetParent(GameGrp.transform, false);
			spawnObj.transform.position = new Vector3(0, _bgSpawnYPos, 0);
			_backgrounds.Add(spawnObj);
			_bgSpawnYPos += BGSegmentHeight;
		}
		
		_bgIndex = System.Math.Min(_bgIndex + 1, Backgrounds.Length - 1);

		for (int i = 0; i < _backgrounds.Count; i++) {
			if (_backgrounds[i]) {
				if (_backgrounds[i].transform.position.y < _camTargetPos.y - (BGSegmentHeight * 4.0f)) {
					Destroy(_backgrounds[i].gameObject);
				}
			}
		}
	}
	
	private void DestroyAllBackgrounds() {
		for (int i = 0; i < _backgrounds.Count; i++) {
			if (_backgrounds[i]) Destroy(_backgrounds[i]);
		}
		_backgrounds.Clear();
	}

	/// <summary>
	/// Spawns a pooled effect; a negative layerOrder keeps the prefab's sprite order, and null
	/// comes back when there is no prefab or component.
	/// </summary>
	public SimpleEffect SpawnEffect(SimpleEffect effectPrefab, Vector3 position, Quaternion rotation, int layerOrder = -1) {
		SimpleEffect e = null;

		if (effectPrefab != null) {
            GameObject spawnObj = _effectsSpawnPool.Spawn(effectPrefab.gameObject);
			if (spawnObj) {
				e = spawnObj.GetComponent<SimpleEffect>();
				if (e) {
					e.transform.position = position;
					e.transform.rotation = rotation;
					e.Setup(_effectsSpawnPool);
					if (layerOrder >= 0) e.SetSpriteOrder(layerOrder);
				}
			}
		}

		return e;
	}
	
	/// <summary>
	/// Same pooled spawn as SpawnEffect for the landing effect, tinted with the scoop's flavor
	/// color.
	/// </summary>
	public IceCreamLandOnScoopFX SpawnLandOnScoopEffect(Color color, Vector3 position, Quaternion rotation, int layerOrder = -1) {
		IceCreamLandOnScoopFX e = null;

        GameObject spawnObj = _effectsSpawnPool.Spawn(LandOnScoopFX.gameObject);
		if (spawnObj) {
			e = spawnObj.GetComponent<IceCreamLandOnScoopFX>();
			if (e) {
				e.transform.position = position;
				e.transform.rotation = rotation;
				e.Setup(_effectsSpawnPool);
				e.SetColor(color);
				if (layerOrder >= 0) e.SetSpriteOrder(layerOrder);
			}
		}

		return e;
	}
	
	private void DespawnEffect(SimpleEffect effect) {
		if (effect != null) {
			_effectsSpawnPool.Despawn(effect.gameObject);
		}
	}
	
	private void DestroyAllEffects() {
		if (_effectsSpawnPool != null) {
			_effectsSpawnPool.DestroyAll();
		}
	}

	/// <summary>
	/// Ignored while the location is exiting or inactive, so FallStack's delayed call after leaving
	/// does nothing. IsCutscene keeps it from running twice.
	/// </summary>
	private void PlayCutscene() {
		if (_state.CurrentState == LocationController.LocationState.Exiting || _state.CurrentState == LocationState.Inactive) return;
		
		if (!IsCutscene) {
			StopGame();

			IsCutscene = true;
			GameGrp.SetActive(false);
			GameBG.SetActive(false);
			HighScoreGrp.SetActive(true);
			HighScoreBG.SetActive(true);

			UIUtils.ToggleCanvasGrp(_dialog.DialogGrp, false, true, false);
			ToggleNav(false);

			Debug.Log("Previous high score: " + _highScore + " - Score: " + _stackCount);

			bool isNewHighScore = false;
			float animateToPos = 0.0f;

			// On a new high score, ScoreStack1 shows the new score and the camera pans to its end;
			// otherwise ScoreStack1 shows the best, ScoreStack2 this round, and the pan ends after
			// ScoreStack2.
			if (_stackCount > _highScore) {
				isNewHighScore = true;
				ScoreStack1.Setup(this, _stackCount, true, false);
				ScoreStack2.Setup(this, _highScore, false, false);
				animateToPos = ScoreStack1.transform.localPosition.x + ScoreStack1.Width;
				_highScore = _stackCount;
			} else {
				ScoreStack1.Setup(this, _highScore, true, true);
				ScoreStack2.Setup(this, _stackCount, false, false);
				animateToPos = ScoreStack2.transform.localPosition.x + ScoreStack2.Width;
			}

			_camTargetPos.y = 0.0f;
			EnvCamera.transform.position = _camTargetPos;

			Vector3 camPosition = EnvCamera.transform.position;
            camPosition.x = animateToPos - 1.0f;
            
            // Pan time scales with distance: an end at x 40 takes 40*0.075 = 3 s. The reward is
            // requested at 75% of that (2.25 s) and the high-score sound plays at the end.
            float animateTime = animateToPos * CutsceneAnimateTimePerUnit;
            _animateCam = RedTween.CreateSet("AnimateCutscene");
            _animateCam.Track(0).AddMoveTo(EnvCamera.gameObject, camPosition, animateTime, CutsceneAnimateEase);
            _animateCam.Play();
            
            if (isNewHighScore) {
	            StartCoroutine(DelayPlaySound(animateTime, SoundId.IceCream_NewHighScore));
            }

            StartCoroutine(DelayGiveReward(animateTime * 0.75f, isNewHighScore ? HighScoreRewardSize : RewardSize));
		}
	}

	/// <summary>
	/// Stops the cutscene pan, restores navigation and starts the next round, which also resets the
	/// camera.
	/// </summary>
	private void EndCutscene() {
		IsCutscene = false;
		
        if (_animateCam != null) {
            _animateCam.Kill();
            _animateCam = null;
        }

        Managers.SoundManager.PlaySound(SoundId.IceCream_Next_Round);
        
        ToggleNav(true);
		StartGame();
	}

	/*	Rewards	*/
	private IEnumerator DelayGiveReward(float delay, CreativityRewardSize amount) {
		yield return new WaitForSeconds(delay);
		GiveReward(amount);
	}

	/// <summary>
	/// Asks the reward manager to add creativity dust; OnGiveRewardComplete runs when it finishes.
	/// </summary>
	private void GiveReward(CreativityRewardSize amount) {
		_givenReward = false;
		Managers.RewardManager.AddCreativityDust(amount, OnGiveRewardComplete);
	}
	
	/// <summary>
	/// Only ends the cutscene when one is still showing and no round is playing, so a late callback
	/// does nothing.
	/// </summary>
	private void OnGiveRewardComplete(CreativityFillReturnType type) {
		_givenReward = true;

		if (!IsPlaying && IsCutscene) {
			EndCutscene();
		}
	}
	
	/// <summary>
	/// After the delay, plays the swipe sound and a two-part drag prompt. It starts 2 units below
	/// the cone's position at that moment, sweeps 4 units right, then 8 units back to 4 left of the
	/// start.
	/// </summary>
	private IEnumerator ShowOnboardingStep(IceCreamLocation.IceCreamOnboardingStep step, float delay = 0.0f) {

		yield return new WaitForSeconds(delay);
		
		switch (step) {
			case IceCreamLocation.IceCreamOnboardingStep.Drag:
				Managers.SoundManager.PlaySound(SoundId.IceCream_Swipe);
				
				Vector3 stscPos = Cone.transform.position + Vector3.down * 2.0f;
				Vector3 lngth = stscPos + Vector3.right * 4.0f;
				Vector3 shrtr = stscPos + Vector3.left * 4.0f;
				Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { stscPos, lngth }, 1.0f, 0.5f),
					new OnboardingGesturePrompt(OnboardingGesture.DRAG, new Vector3[] { lngth, shrtr }, 1.0f, 0.0f));
				break;
			
			default: break;
		}
	}
}
