/*
 * Runs a jigsaw-style minigame. Each puzzle is a prefab chosen to fit the current round's size
 * range and textured with the player's newest artwork or a random coloring page. Its shuffled
 * pieces are scattered into four groups at the screen edges, and the player drags each piece onto
 * the slot with the same index. Drag input arrives through the IDragListener callbacks, which find
 * pieces and slots with 2D raycasts from EnvCamera. Once every piece is placed, the shading fades
 * and a creativity dust reward is requested. After the reward callback the round advances and a
 * new puzzle spawns. Load must finish before play, since it builds the effects pool and the art
 * list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameTools;
using InputInterfaces;
using Red;

/// <summary>
/// Per-round settings that SetupRound copies into the location's MinPuzzleSize, MaxPuzzleSize and
/// ShowArtwork.
/// </summary>
[Serializable]
public class PuzzleRound {
	public bool ShowArtwork;
	[Range(6, 18)]
	public int MinPuzzleSize = 6;
	[Range(6, 18)]
	public int MaxPuzzleSize = 6;
}

public class PuzzleLocation : LocationController, IDragListener {

	#region Editor
	[Header("Editor")]
	public bool				EditorTestOnboarding;
	public bool 			EditorNewPuzzle;
	#endregion

	#region Play Settings:
	[Header("Reward Settings:")]
	public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;
	#endregion

	#region Settings:
	/// <summary>
	/// MinPuzzleSize, MaxPuzzleSize and ShowArtwork are overwritten from RoundSettings by
	/// SetupRound before each puzzle spawns.
	/// </summary>
	[Header("Settings:")]
	[Range(6, 18)]
	public int		MinPuzzleSize = 6;
	[Range(6, 18)]
	public int		MaxPuzzleSize = 6;
	public bool		ShowArtwork;
	public float	PuzzleGrpYOffset = 1.25f;
	public float	PuzzlePieceDragScale = 0.75f;
	public float	PuzzlePieceDropScale = 0.5f;
	/// <summary>
	/// x spaces pieces along the top and bottom rows, y spaces pieces down the left and right
	/// columns.
	/// </summary>
	public Vector2	PuzzlePieceDroppedSpacing = new Vector2(2f, 2f);
	public float	PuzzlePieceDroppedAnimateTime = 0.5f;
	public EaseType	PuzzlePieceDroppedAnimateEase = EaseType.EaseInOutQuad;
	#endregion

	#region Settings:
	/// <summary>
	/// At least one group must have a piece count inside every round's Min/Max range, or
	/// SpawnPuzzle keeps re-rolling forever.
	/// </summary>
	public PuzzleGroup[]	PuzzlePrefabs;
	/// <summary>
	/// Must be non-empty; _rounds indexes it and is clamped to the last entry, so the final round
	/// repeats.
	/// </summary>
	public PuzzleRound[]	RoundSettings;
	#endregion

	#region References:
	[Header("References:")]
	public Camera EnvCamera;
	/// <summary>
	/// Anchor positions that the four scattered groups of pieces are laid out around.
	/// </summary>
	public Transform PiecesDroppedLeft;
	public Transform PiecesDroppedTop;
	public Transform PiecesDroppedBottom;
	public Transform PiecesDroppedRight;
	public SimpleEffect DropPieceFX;
	public SimpleEffect SpawnPuzzleFX;
	#endregion

	#region State:
	[EditorReadOnly]
	public bool IsPlaying;
	/// <summary>
	/// Instantiated group for the current puzzle; _pieceCount counts correctly placed pieces and is
	/// reset to 0 in SpawnPuzzle.
	/// </summary>
	private PuzzleGroup		_currentPuzzle;
	private int				_pieceCount;

	/// <summary>
	/// Set in OnDragStart only for a piece in Default state, and cleared at the end of every
	/// OnDragEnd.
	/// </summary>
	private PuzzlePiece		_dragPiece;

	private SpawnPool		_effectsSpawnPool;
	/// <summary>
	/// Set false by GiveReward and true by the reward callback; OnCompletePuzzle polls it.
	/// </summary>
	private bool			_givenReward;

	private int				_rounds;

	/// <summary>
	/// Piece that the onboarding gesture points at; cleared once that piece's slot is filled.
	/// </summary>
	private PuzzlePiece		_onboardingDragTarget;

	/// <summary>
	/// Unlocked artwork, newest LastUpdated first once Load has run.
	/// </summary>
	private List<ArtWorkSaveInfo> _orderedArt = new List<ArtWorkSaveInfo>();
	/// <summary>
	/// All three start at -1 so the first increment of _currentArtIndex gives 0 and no color page
	/// counts as already used.
	/// </summary>
	private int _currentPuzzleIndex = -1;
	private int _currentArtIndex = -1;
	private int _currentColorPageIndex = -1;
	/// <summary>
	/// Tween sets started on completion, kept so Unload can kill them.
	/// </summary>
	private List<RedTween.Set> _animations = new List<RedTween.Set>();
	#endregion

	#region Initialization:
	protected override void Initialize() {
		StartCoroutine(InitializeAsync());
	}

	public override void Terminate() {
		// Unregisters from input before Unload so no drag callback runs against the torn-down
		// puzzle.
		ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);
		Unload();
		base.Terminate();
	}
	
	protected override IEnumerator InitializeAsync() {
		yield return null;
		ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);
		yield return StartCoroutine(Load());
		if(Application.isEditor) {
			StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/arcade"));
		}
		// Reports readiness only after Load has built the art list and effects pool.
		InitComplete(true);
	}
	#endregion

	#region Transitioning:
	protected override void Enter() {
		Entered(true);
		// Every entry starts a puzzle at the current _rounds value.
		PlayGame();
	}

	protected override void Exit(bool back) {
		Exited(true);
	}

	public override string Parent { get { return "ArcadeMap"; } }
	#endregion Transitioning

	#region IDragListener Implementation:
	public void OnDragStart(Vector3 position) {
		// Only pieces in Default state can be picked, so placed pieces are ignored.
		PuzzlePiece piece = CheckRay2D<PuzzlePiece>(position);
		if(piece && piece.State == PuzzlePieceState.Default) {
			_dragPiece = piece;
			_dragPiece.OnDragged();

			// Starting a drag dismisses any onboarding prompt on screen.
			if(Managers.OnboardingManager.IsPlaying) {
				Managers.OnboardingManager.Stop();
			}
		}
	}

	public void OnDragUpdate(Vector3 position, Vector3 delta) {
		if(_dragPiece != null && _dragPiece.State == PuzzlePieceState.Dragged) {
			// z sets the depth for ScreenToWorldPoint, keeping the piece 7 units in front of the
			// camera; the tilt that follows turns a delta.x of 10 into -3 degrees.
			position.z = 7f;
			_dragPiece.transform.position = EnvCamera.ScreenToWorldPoint(position);
			
			//Understated but fun rotation towards path taken:
			_dragPiece.transform.rotation = Quaternion.Euler(0f, 0f, delta.x * -0.3f);
		}
	}

	public void OnDragEnd(Vector3 position) {
		if(_dragPiece != null && _dragPiece.State == PuzzlePieceState.Dragged) {
			// Clears the drag tilt before the piece is placed or returned.
			_dragPiece.transform.rotation = Quaternion.identity;

			bool isIncorrect = true;

			// Collects every hit because the piece and other colliders can lie over the slot; the
			// loop accepts only the slot whose Index equals the piece's Index.
			PuzzleSlot[] slots = CheckRay2DAll<PuzzleSlot>(position);
			if(slots != null && slots.Length > 0) {
				for(int s = 0; s < slots.Length; s++) {
					if(slots[s].Index == _dragPiece.Index) {
						// Parenting without keeping world space, then zeroing local position and
						// setting unit scale, snaps the piece to the slot's center at the slot's
						// scale.
						_dragPiece.transform.SetParent(slots[s].transform, false);
						_dragPiece.OnPlaced();

						_dragPiece.transform.localPosition = Vector3.zero;
						_dragPiece.transform.localScale = Vector3.one;

						// Turns off the filled slot's collider so later raycasts no longer report
						// it.
						slots[s].ColliderRef.enabled = false;

						SpawnEffect(DropPieceFX, slots[s].transform.position);

						// May start puzzle completion if this was the last piece.
						OnCorrectPiece ();
						isIncorrect = false;

						// Placing the piece that onboarding pointed at completes the DragDrop
						// step.
						if(_onboardingDragTarget != null && slots[s].Index == _onboardingDragTarget.Index) {
							Managers.OnboardingManager.CompleteStep(PuzzleOnboardingStep.DragDrop.ToString(), true);
							_onboardingDragTarget = null;
						}

						break;
					}
				}

			}

			// A drop on empty space or a wrong slot hands the piece back through OnDropped.
			if(isIncorrect) {
				_dragPiece.OnDropped(true, true);
			}
		}

		// Cleared on every drag end, even when no drag was active.
		_dragPiece = null;
	}
	#endregion IDragListener Implementation

	#region Check Ray Utility Methods:
	/// <summary>
	/// Casts a 3D ray from the screen point up to 150 units and returns the hit object's T, or
	/// default when nothing is hit.
	/// </summary>
	private T CheckRay<T>(Vector3 pos) {
		Ray ray = EnvCamera.ScreenPointToRay(pos);
		RaycastHit rh;
		if(Physics.Raycast(ray, out rh, 150f)) {
			T target = rh.transform.gameObject.GetComponent<T>();
			Debug.DrawRay(ray.origin, rh.point, Color.green, 1f);

			return target;
		}
		Debug.DrawLine(ray.origin, ray.direction * 150f, Color.red, 1f);

		return default(T);
	}

	/// <summary>
	/// Uses the camera ray's origin and direction for a 2D raycast; returns the first hit
	/// collider's T, or default when nothing is hit.
	/// </summary>
	private T CheckRay2D<T>(Vector3 pos) {
		Ray ray = EnvCamera.ScreenPointToRay(pos);
		RaycastHit2D rh = Physics2D.Raycast(ray.origin, ray.direction, 150f);
		if(rh.collider != null) {
			T target = rh.collider.GetComponent<T>();
			Debug.DrawRay(ray.origin, rh.point, Color.green, 1f);

			return target;
		}
		Debug.DrawLine(ray.origin, ray.direction * 150f, Color.red, 1f);

		return default(T);
	}

	/// <summary>
	/// Returns one entry per hit, with null where a hit collider has no T, or null when nothing is
	/// hit.
	/// </summary>
	private T[] CheckRay2DAll<T>(Vector3 pos) {
		Ray ray = EnvCamera.ScreenPointToRay(pos);
		RaycastHit2D[] rhs = Physics2D.RaycastAll(ray.origin, ray.direction, 150f);
		if(rhs != null && rhs.Length > 0) {
			T[] targets = new T[rhs.Length];
			
			for(int i = 0; i < rhs.Length; i++) {
				targets[i] = rhs[i].collider.GetComponent<T>();
				Debug.DrawRay(ray.origin, rhs[i].point, Color.green, 1f);
			}

			return targets;
		}
		Debug.DrawLine(ray.origin, ray.direction * 150f, Color.red, 1f);

		return null;
	}
	#endregion Check Ray Utility Methods

	#region App State Monitoring:
	/// <summary>
	/// Losing focus or pausing ends any drag in progress so no piece stays stuck mid-drag.
	/// </summary>
	void OnApplicationFocus(bool focus) {
		if(!focus) {
			Drop();
		}
	}
	
	void OnApplicationPause(bool pause) {
		if(pause) {
			Drop();
		}
	}
	
	/// <summary>
	/// Uses the first touch, else the mouse, as the drop point; OnDragEnd copes with there being no
	/// active drag.
	/// </summary>
	private void Drop() {
		Vector3 pos = Vector3.zero;
		//Check for touches:
		if(Input.touchCount > 0) {
			pos = (Vector3)Input.touches[0].position;
		}
		//Check for mouse:
		else {
			pos = Input.mousePosition;
		}

		OnDragEnd(pos);
	}
	#endregion

	#region Loading Methods:
	#region Async Loading:
	/// <summary>
	/// Walks the linked list from last to first, sorts the result newest first, then creates the
	/// effects pool that SpawnEffect depends on.
	/// </summary>
	private IEnumerator Load() {
		//Get any unlocked artwork should we need to display it to the player:
		LinkedList<ArtWorkSaveInfo> artList = Managers.ArtOrganizer.GetArtWorkInfo(true, false);
		_orderedArt = new List<ArtWorkSaveInfo>();
		var node = artList.Last;
		while(node != null) {
			_orderedArt.Add(node.Value);
			node = node.Previous;
		}
		_orderedArt.Sort(SortArtwork);

		_effectsSpawnPool = new SpawnPool();

		yield return null;
	}

	private int SortArtwork(ArtWorkSaveInfo art1, ArtWorkSaveInfo art2) {
		// Arguments are compared in reverse order, so a later LastUpdated sorts first.
		return art2.LastUpdated.CompareTo(art1.LastUpdated);
	}

	#region Unloading:
	/// <summary>
	/// Setting IsPlaying false also ends the reward wait loop in OnCompletePuzzle.
	/// </summary>
	private void Unload() {
		IsPlaying = false;
		if(_animations != null) {
			for(int i = 0; i < _animations.Count; i++) {
				if(_animations[i] != null) {
					_animations[i].Kill();
				}
			}
			_animations.Clear();
		}

		DestroyAllEffects();
	}
	#endregion
	#endregion
	#endregion

	#region Gameplay Methods:
	#region Gameplay Loop:
	private void PlayGame() {
		IsPlaying = true;
		SetupRound();
		StartCoroutine(SpawnPuzzle());
	}

	private void SetupRound() {
		// _rounds starts at 0, so the first puzzle uses RoundSettings[0].
		PuzzleRound round = RoundSettings[_rounds];
		MinPuzzleSize = round.MinPuzzleSize;
		MaxPuzzleSize = round.MaxPuzzleSize;
		ShowArtwork = round.ShowArtwork;
	}

	private void NextRound() {
		_rounds++;
		// With three rounds, _rounds runs 0, 1, 2, 2, 2.
		if(_rounds >= RoundSettings.Length) {
			_rounds = RoundSettings.Length - 1;
		}
	}
	#endregion

	#region Update:
	private void Update() {
		// Editor-only: ticking EditorNewPuzzle skips to the next round's puzzle.
		if(Application.isEditor) {
			if(EditorNewPuzzle) {
				EditorNewPuzzle = false;
				NextRound();
				PlayGame();
			}
		}
	}
	#endregion

	#region SFX:
	private IEnumerator DelayPlaySound(float delay, SoundId sfx) {
		yield return new WaitForSeconds(delay);
		Managers.SoundManager.PlaySound(sfx);
	}
	#endregion

	#region Puzzle Methods:
	private void OnCorrectPiece() {
		_pieceCount++;

		// The equality check fires completion once, when the count reaches the piece total.
		if(_pieceCount == _currentPuzzle.Pieces.Length) {
			StartCoroutine(OnCompletePuzzle());
		}
	}

	private IEnumerator OnCompletePuzzle() {
		for(int i = 0; i < _currentPuzzle.Pieces.Length; i++) {
			if(_currentPuzzle.Pieces[i].Shading) {
				RedTween.Set animateShading = RedTween.CreateSet("animateShading");
				// Fades each piece's shading sprite to alpha 0 over 1 second with linear easing.
				animateShading.Track(0, true).
					AddSpriteFadeTo(_currentPuzzle.Pieces[i].Shading, 0f, 1f, EaseType.Linear);
				animateShading.Play();
				_animations.Add(animateShading);
			}
		}

		Managers.SoundManager.PlaySound(SoundId.Puzzles_Encourage);

		GiveReward();
		//Wait for give coin to call:
		while(!_givenReward && IsPlaying) {
			yield return null;
		}

		yield return new WaitForSeconds(2f);

		// Completion waits 2 seconds after the reward, then moves on to the next round and spawns
		// a new puzzle.
		NextRound();
		PlayGame();
	}
	#endregion Puzzle Methods
	#endregion Gameplay Methods

	#region Spawn Methods:
	#region Puzzle Group Methods:
	private IEnumerator SpawnPuzzle() {
		DespawnPuzzle();
		_pieceCount = 0;

		//Choose a random puzzle:
		int randomPuzzle = UnityEngine.Random.Range(0, PuzzlePrefabs.Length);
		// Re-rolls until the piece count lies in [MinPuzzleSize, MaxPuzzleSize].
		while(PuzzlePrefabs[randomPuzzle].Pieces.Length < MinPuzzleSize || PuzzlePrefabs[randomPuzzle].Pieces.Length > MaxPuzzleSize) {
			randomPuzzle = UnityEngine.Random.Range(0, PuzzlePrefabs.Length);
		}

		_currentPuzzleIndex = randomPuzzle;
		PuzzleGroup prefab = PuzzlePrefabs[_currentPuzzleIndex];
		if(prefab)
		{
			_currentPuzzle = UnityEngine.Object.Instantiate(prefab);
			if(_currentPuzzle)
			{
				// The group has no parent, so this local position is its world position.
				_currentPuzzle.transform.localPosition = new Vector3(0f, PuzzleGrpYOffset, 0f);
				_currentPuzzle.ToggleOutlines(true);

				//Is we have artwork to display, show it:
				if(_orderedArt.Count > 0) {
					//Pick artwork to display:
					_currentArtIndex++;
					// Artwork is used in newest-first order and wraps back to index 0 after the
					// oldest.
					if(_currentArtIndex >= _orderedArt.Count) {
						_currentArtIndex = 0; //Loop
					}
					_currentPuzzle.Setup(_orderedArt[_currentArtIndex].Thumb, ShowArtwork);
				}
				//Pull from our pages directory:
				else {
					ColoringPagesData pageData = Managers.DataHub.GetData<ColoringPagesData>();
					// With no artwork and no pages, the method stops here, before any pieces are
					// scattered.
					if(pageData == null || pageData.Pages.Count == 0) {
						Debug.LogError("Could not find Pages Data.");
						yield break;
					}

					int randomColorPage = UnityEngine.Random.Range(0, pageData.Pages.Count);

					// Re-rolls so a page is not repeated twice in a row, unless only one page
					// exists or play has stopped.
					while(randomColorPage == _currentColorPageIndex && IsPlaying && pageData.Pages.Count > 1) {
						randomColorPage = UnityEngine.Random.Range(0, pageData.Pages.Count);
					}
					_currentColorPageIndex = randomColorPage;
					//Load the color page image:
					yield return Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(pageData.Pages[_currentColorPageIndex].PageThumb, false, delegate(Texture2D tex)
					{
						if(tex != null) {
							// Builds a sprite covering the whole texture with a centered pivot.
							Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
							_currentPuzzle.Setup(sprite, ShowArtwork);
						}
					}
					);
				}

				//Wait for any decoded images to load:
				if(_rounds == 0) {
					// Only the first round waits one second before scattering pieces.
					yield return new WaitForSeconds(1f);
				}

				//Randomize our puzzle pieces to drop:
				List<PuzzlePiece>	pieces		= new List<PuzzlePiece>(_currentPuzzle.Pieces);
				// Random Guid keys give a shuffled piece order.
				pieces	= pieces.OrderBy(a => Guid.NewGuid()).ToList();

				//Splice into groups for placement on screen:
				int leftCount = Mathf.RoundToInt(pieces.Count * 0.2f);
				int topCount = Mathf.RoundToInt(pieces.Count * 0.2f);
				int bottomCount = Mathf.RoundToInt(pieces.Count * 0.4f);
				int rightCount = Mathf.RoundToInt(pieces.Count * 0.2f);

				//Initial drop pos:
				Vector3 dropPos = PiecesDroppedLeft.position;

				// n is the slot within the current group and resets at each group's first index.
				int n = 0;
				for(int p = 0; p < pieces.Count; p++) {
					if(pieces[p]){
						if(p < leftCount) {
							dropPos = PiecesDroppedLeft.position;
							// Left column with 2 pieces and y spacing 2: the start is anchor y +
							// 2, so pieces land at +2 and 0.
							dropPos.y += Mathf.FloorToInt(leftCount * 0.5f) * PuzzlePieceDroppedSpacing.y;
							dropPos.y -= PuzzlePieceDroppedSpacing.y * n;
							n++;
						}
						else if(p >= leftCount && p < leftCount + topCount) {
							n = (p == leftCount ? 0 : n);
							dropPos = PiecesDroppedTop.position;
							dropPos.x -= Mathf.FloorToInt(topCount * 0.5f) * PuzzlePieceDroppedSpacing.x;
							dropPos.x += PuzzlePieceDroppedSpacing.x * n;
							n++;
						}
						else if(p >= (leftCount + topCount) && p < (leftCount + topCount + bottomCount)) {
							n = (p == leftCount + topCount ? 0 : n);
							dropPos = PiecesDroppedBottom.position;
							dropPos.x -= Mathf.FloorToInt(bottomCount * 0.5f) * PuzzlePieceDroppedSpacing.x;
							dropPos.x += PuzzlePieceDroppedSpacing.x * n;
							n++;
						}else if(p >= (leftCount + topCount + bottomCount)) {
							n = (p ==  (leftCount + topCount + bottomCount) ? 0 : n);
							dropPos = PiecesDroppedRight.position;
							dropPos.y += Mathf.FloorToInt(rightCount * 0.5f) * PuzzlePieceDroppedSpacing.y;
							dropPos.y -= PuzzlePieceDroppedSpacing.y * n;
							n++;
						}

						//Remove from puzzle group:
						pieces[p].transform.SetParent(null, true);
						
						//Setup dropped pos:
						pieces[p].DroppedPos = dropPos;
						// Pieces start at the group's center, with their scatter target stored in
						// DroppedPos before Setup.
						pieces[p].transform.position = _currentPuzzle.transform.position;

						//Setup & display the piece:
						pieces[p].Setup(this);
					}
				}//End for.

				SpawnEffect(SpawnPuzzleFX, _currentPuzzle.transform.position);

				if(_rounds == 0) {
					// The drag prompt runs only in the first round when the step is still pending,
					// or when the editor flag is set. It is delayed by the drop animation time
					// plus 10 seconds.
					if((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(PuzzleOnboardingStep.DragDrop.ToString())) {
						_onboardingDragTarget = pieces[0];
						StartCoroutine(ShowOnboardingStep(PuzzleOnboardingStep.DragDrop, PuzzlePieceDroppedAnimateTime + 10f));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Pieces are detached from the group when spawned, so they are destroyed one by one before the
	/// group itself.
	/// </summary>
	private void DespawnPuzzle() {
		if(_currentPuzzle != null) {
			if(_currentPuzzle.Pieces != null && _currentPuzzle.Pieces.Length > 0) {
				for(int i = 0; i < _currentPuzzle.Pieces.Length; i++) {
					if(_currentPuzzle.Pieces[i]) {
						UnityEngine.Object.Destroy(_currentPuzzle.Pieces[i].gameObject);
					}
				}
			}

			UnityEngine.Object.Destroy(_currentPuzzle.gameObject);
			_currentPuzzle = null;
		}
	}
	#endregion Puzzle Group Methods
	#region Effect Methods:
	/// <summary>
	/// Returns null when the prefab is null or the spawned object has no SimpleEffect.
	/// </summary>
	private SimpleEffect SpawnEffect(SimpleEffect effectPrefab, Vector3 position) {
		SimpleEffect effect = null;
		
		if(effectPrefab != null) {
			GameObject fx = _effectsSpawnPool.Spawn(effectPrefab.gameObject);
			if(fx) {
				effect = fx.GetComponent<SimpleEffect>();
				if(effect) {
					effect.transform.position = position;
					
					// The effect is given the pool it was spawned from.
					effect.Setup(_effectsSpawnPool);
				}
			}
		}
		
		return effect;
	}

	private void DespawnEffect(SimpleEffect effect) {
		if(effect != null) {
			_effectsSpawnPool.Despawn(effect.gameObject);
		}
	}

	private void DestroyAllEffects() {
		if(_effectsSpawnPool != null) {
			_effectsSpawnPool.DestroyAll();
		}
	}
	#endregion Effect Methods
	#endregion Spawn Methods

	#region Credit Dust Methods:
	private IEnumerator DelayGiveReward(float delay) {
		// The flag is cleared at once, so a completion wait started during the delay keeps
		// waiting.
		_givenReward = false;
		yield return new WaitForSeconds(delay);

		GiveReward();
	}

	private void GiveReward() {
		// The flag is cleared before the request so only the callback for this request sets it
		// true.
		_givenReward = false;
		Managers.RewardManager.AddCreativityDust(RewardSize, OnGiveRewardComplete);
	}
	
	private void OnGiveRewardComplete(CreativityFillReturnType type)
	{
		_givenReward = true;
	}
	#endregion

	#region Onboarding Methods:
	#region PuzzleOnboardingStep:
	/// <summary>
	/// Step names become onboarding step keys through ToString.
	/// </summary>
	private enum PuzzleOnboardingStep {
		DragDrop
	}
	#endregion

	private IEnumerator ShowOnboardingStep(PuzzleOnboardingStep step, float delay = 0f) {
		yield return new WaitForSeconds(delay);

		//Drag Directions:
		if(step == PuzzleOnboardingStep.DragDrop) {
			// Shows nothing if the target was already placed during the delay; otherwise gestures
			// from the piece's DroppedPos to its slot.
			if(_onboardingDragTarget != null) {
				Managers.SoundManager.PlaySound(SoundId.Puzzles_Drag);
				Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(OnboardingGesture.DRAG,  new Vector3[] { _onboardingDragTarget.DroppedPos, _onboardingDragTarget.Slot.transform.position }, 1.5f, 0.5f));
			}
		}
	}
	#endregion         
}
