/*
 * Runs a horizontally scrolling scene in which a drag does one of three things: it drives a
 * Touchable's own drag, it picks up and moves an EnvObject, or it pans the camera with elastic
 * edges and inertia. Initialize must run first. It builds the spawner, the ring buffer of recent
 * drag deltas and the prefab table, and it computes the camera clamp edges and the world-per-pixel
 * drag scale that every later camera and drag step reads. While an object is dragged, MoveObject
 * tries an interceptor, then a stack, then a floor or wall raycast. On release, DropObject either
 * hands the object to the interceptor or tosses it to a spot that VerifyDestination clamps to the
 * drop edges, walls, collision boxes and navmesh. _cameraSlide and _dragAnim each hold one tween
 * at a time, and storing a new tween there first ends or kills the old one.
 */
using Red;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using GameTools;
using InputInterfaces;

/// <summary>
/// Implements the four listener interfaces, but ToggleEnableInputs registers OnDown, OnUp and OnTap
/// as delegates and passes only the drag listener as the object itself.
/// </summary>
public class EnvironmentMap :
	MonoBehaviour,
	IDownListener,
	IUpListener,
	IDragListener,
	ITapListener
{
	/// <summary>
	/// When true, IntroCamera may start from a camera X saved in the current location's state, and
	/// SlideCameraToTarget also moves the camera's z to the target's z.
	/// </summary>
	public bool IsLobbyEnv; 

	public Camera EnvCam;
	public Transform LeftEdge;
	public Transform RightEdge;
	/// <summary>
	/// Depth in front of the camera at which the screen's width is measured in world units;
	/// SetUpEnvironmentConstraints turns that width into _dragScale.
	/// </summary>
	public float DragFocusDistance;
	/// <summary>
	/// EaseCamera uses this twice: the inertia distance is the average drag delta times this times
	/// 10, and the default settle time is this times 2.
	/// </summary>
	[Range(0f, 1f)]
	public float CameraDeceleration;
	/// <summary>
	/// MoveCamera multiplies the overshoot past an edge by (1 - this), so a value of 1 removes the
	/// resistance entirely and lower values stop the pull sooner.
	/// </summary>
	[Range(0f, 1f)]
	public float CameraElasticity;

	/// <summary>
	/// SetUpFOV picks one of these three by screen type; XFOV is used for any type other than
	/// Tablet or Phone.
	/// </summary>
	public float TabletFOV;
	public float PhoneFOV;
	public float XFOV;

	/// <summary>
	/// Lowest z a drop target may have; VerifyZCoord moves a nearer target to this value plus 0.1.
	/// </summary>
	public float MinDropEdge;
	/// <summary>
	/// X bounds for drop targets; VerifyXCoord pulls a target past either bound back to 1 unit
	/// inside it, e.g. RightDropEdge 10 and target x 12 give 9.
	/// </summary>
	public float RightDropEdge;
	public float LeftDropEdge;

	public GameObject PrefabsContainer;
	public GameObject InstantiatedObjects;
	public GameObject CharactersContainer;
	public GameObject TouchablesContainer;
	public GameObject SplashPrefab;

	public AudioClip PickUpSFX;
	public AudioClip DropSFX;
	public AudioClip StackSFX;

	public float SpriteSortBackWall;
	public BoxCollider NavigableBounds;

	/// <summary>
	/// Searched by GetClosestCharacter and iterated by LoadCharacters, so it must be assigned
	/// before Initialize.
	/// </summary>
	public List<Character> Characters; 

	/// <summary>
	/// Changed only through RegisterEnvObject and RemoveEnvObject; read by
	/// CollapseAllStacksInstant, PrintEnvObjects and GetParentObjectsInRange.
	/// </summary>
	private List<EnvObject> _objects = new List<EnvObject>();
	/// <summary>
	/// Keyed by Touchable.Tag; filled by LoadTouchables.
	/// </summary>
	private Dictionary<string, Touchable> _touchables = new Dictionary<string, Touchable>();
	/// <summary>
	/// World units of camera movement per screen pixel of drag, at DragFocusDistance.
	/// </summary>
	private float _dragScale;
	private float _lastDragDist;
	/// <summary>
	/// The running camera tween, or null. EndCamSlide nulls it when a tween finishes, so OnDown can
	/// use a non-null value to tell that a slide is in progress.
	/// </summary>
	protected RedTween.Set _cameraSlide;
	/// <summary>
	/// Holds the last six eased drag deltas; EaseCamera averages them for inertia, and OnDragStart
	/// clears them so each fling reflects only its own drag.
	/// </summary>
	private RingBuffer<float> _buffer;
	private float _worldWidth;
	/// <summary>
	/// Camera x positions at which the screen's left or right border lines up with LeftEdge or
	/// RightEdge.
	/// </summary>
	private float _camLeftEdge;
	private float _camRightEdge;

	private bool _objectDrag;
	private EnvObject _currentObject;
	private Touchable _currentTouchable;
	private InteractType _currentInteraction;

	/// <summary>
	/// Height above the floor at which the dragged object is held; it rises from 0 to 1 during the
	/// pick-up animation.
	/// </summary>
	private float _dragFloat;
	private RedTween.Set _dragAnim;
	/// <summary>
	/// The object still in flight after release. It is kept separate from _currentObject because
	/// DropObject clears the interaction before the toss tween runs.
	/// </summary>
	private EnvObject _droppedObject;

	private Dictionary<string, GameObject> _prefabs;
	/// <summary>
	/// Set by SlideCameraForEdgeDrag and reset in Update, so the edge slide is applied at most once
	/// between resets even though two paths can call it.
	/// </summary>
	private bool _edgeDragChecked;
	/// <summary>
	/// The interceptor the dragged object is currently snapped to; on drop, the object is handed to
	/// it instead of being tossed.
	/// </summary>
	private DragIntercept _currentInterceptor;

	/// <summary>
	/// Z center of the first collider hit in VerifyCollisions. It picks which side the target is
	/// pushed to on every pass, and 0 means not yet recorded.
	/// </summary>
	private float _originalCollisionCenter;

	private EnvSpawnManager _spawner;

	private bool _hasIntroCamTarget;
	private Vector3 _introCamTarget;
	private Character _introPet; 
	private bool _inputsActive;
	private Character _focusedPet;
	public PetActivity_Ctrl ActivityDialog { get; set; }

	public List<EnvObject> EnvObjects => _objects;
	public Dictionary<string, Touchable> Touchables => _touchables;

	private void Start()
	{

	}

	/// <summary>
	/// Clears the per-frame guard so the next drag update may slide the camera at an edge again.
	/// </summary>
	private void Update()
	{
		_edgeDragChecked = false;
	}

	/// <summary>
	/// The FOV is set before SetUpEnvironmentConstraints because the edge and width math projects
	/// through the camera's viewport, which depends on the field of view.
	/// </summary>
	public virtual void Initialize()
	{
		if (_spawner == null)
		{
			_spawner = new EnvSpawnManager(this);
		}
		ToggleEnableInputs(true);
		// Capacity six: EaseCamera averages only the most recent drag deltas.
		_buffer = new RingBuffer<float>(6);

		LoadEnvObjects();
		LoadCharacters();

		SetUpFOV();
		SetUpEnvironmentConstraints();
		Managers.LocationManager.SetDestinationData("ChooseHome", false);
	}

	/// <summary>
	/// Stops any drag or toss tween and unregisters input; a running camera slide is killed only in
	/// OnDestroy.
	/// </summary>
	public virtual void Terminate()
	{
		if (_dragAnim != null)
		{
			_dragAnim.Kill();
		}
		ToggleEnableInputs(false);
	}

	/// <summary>
	/// The _inputsActive guard makes repeated calls harmless, so listeners are never added twice or
	/// removed when absent.
	/// </summary>
	public void ToggleEnableInputs(bool enable)
	{
		if (enable && !_inputsActive)
		{
			_inputsActive = true;
			ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(this.OnDown);
			ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(this.OnUp);
			ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(this.OnTap);
			ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);
		}
		else if (!enable && _inputsActive)
		{
			_inputsActive = false;
			ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(this.OnTap);
			ManagerDirector.Inst.GetManager<InputManager>().RemoveDownListener(this.OnDown);
			ManagerDirector.Inst.GetManager<InputManager>().RemoveUpListener(this.OnUp);
			ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);
		}
	}

	/// <summary>
	/// With an intro target set, the intro pet is focused and the camera slides to the pet's own
	/// position; otherwise IntroCamera plays.
	/// </summary>
	public virtual void Enter(Action endAction = null)
	{
		if (_hasIntroCamTarget)
		{
			FocusPet(_introPet, endAction); 
		}
		else
		{
			IntroCamera(endAction);
		}
	}

	public virtual void Exit(Action endAction = null)
	{
		endAction?.Invoke();
	}

	private void OnDestroy()
	{
		if (_cameraSlide != null)
		{
			_cameraSlide.Kill();
		}
	}

	private void SetUpFOV()
	{
		if (Managers.Game.ScreenType == ScreenAspectType.Tablet)
		{
			EnvCam.fieldOfView = TabletFOV;
		}
		else if (Managers.Game.ScreenType == ScreenAspectType.Phone)
		{
			EnvCam.fieldOfView = PhoneFOV;
		}
		else
		{
			EnvCam.fieldOfView = XFOV;
		}
	}

	/// <summary>
	/// Finds the camera x at which each screen border meets its edge marker. Example: with the
	/// camera at x 0, the screen's left border at LeftEdge's depth is at x -5 and LeftEdge is at
	/// -12, so distFromLeft is -7 and _camLeftEdge is -7; a camera at -7 puts the left border
	/// exactly on -12.
	/// </summary>
	public void SetUpEnvironmentConstraints()
	{
		Vector3 localLeft = EnvCam.transform.InverseTransformPoint(LeftEdge.position);
		// Viewport (0,0) at LeftEdge's camera-space depth gives the world point under the screen's
		// left border at that depth.
		Vector3 left = EnvCam.ViewportToWorldPoint(new Vector3(0, 0, localLeft.z));
		float distFromLeft = LeftEdge.position.x - left.x;
		_camLeftEdge = EnvCam.transform.position.x + distFromLeft;

		Vector3 localRight = EnvCam.transform.InverseTransformPoint(RightEdge.position);
		Vector3 right = EnvCam.ViewportToWorldPoint(new Vector3(1, 1, localRight.z));
		float distFromRight = RightEdge.position.x - right.x;
		_camRightEdge = EnvCam.transform.position.x + distFromRight;

		// Measures the visible width at DragFocusDistance; e.g. 20 world units across a 1000-pixel
		// screen give a _dragScale of 0.02 units per pixel.
		Vector3 leftAtDrag = EnvCam.ViewportToWorldPoint(new Vector3(0, 0, DragFocusDistance));
		Vector3 rightAtDrag = EnvCam.ViewportToWorldPoint(new Vector3(1, 1, DragFocusDistance));
		_worldWidth = rightAtDrag.x - leftAtDrag.x;
		_dragScale = _worldWidth / Screen.width;
		Debug.Log("LeftEdge: " + _camLeftEdge + " - RightEdge: " + _camRightEdge + " CamWidth: " + (_camRightEdge - _camLeftEdge));
	}

	/// <summary>
	/// The containers under PrefabsContainer are deactivated so they act as templates, keyed by ID.
	/// The table is rebuilt on each call, and for a duplicate ID the first container wins and the
	/// error is logged.
	/// </summary>
	private void LoadEnvObjects()
	{
		_prefabs = new Dictionary<string, GameObject>();

		if (PrefabsContainer == null)
		{
			return;
		}

		EnvObjectContainer[] prefabs = PrefabsContainer.GetComponentsInChildren<EnvObjectContainer>();
		for (int i = 0; i < prefabs.Length; i++)
		{
			prefabs[i].gameObject.SetActive(false);
			if (_prefabs.ContainsKey(prefabs[i].ID))
			{
				Debug.LogError("There are duplicate prefabs: " + prefabs[i].ID + " - in the scene.");
			}
			else
			{
				_prefabs.Add(prefabs[i].ID, prefabs[i].gameObject);
			}
		}
	}

	/// <summary>
	/// Touchables with a null or empty Tag are skipped. For a duplicate Tag the first touchable is
	/// kept and an error is logged. The dictionary is not cleared between calls.
	/// </summary>
	private void LoadTouchables()
	{
		if (TouchablesContainer == null)
		{
			return;
		}

		Touchable[] touchables = TouchablesContainer.GetComponentsInChildren<Touchable>();
		for (int i = 0; i < touchables.Length; i++)
		{
			if (_touchables.ContainsKey(touchables[i].Tag))
			{
				Debug.LogError("There are duplicate prefabs: " + touchables[i].Tag + " - in the scene.");
			}
			else
			{
				if (string.IsNullOrEmpty(touchables[i].Tag))
				{
					continue;
				}
				_touchables.Add(touchables[i].Tag, touchables[i]);
			}
		}
	}

	/// <summary>
	/// Gives each pet's drag object a reference back to this environment.
	/// </summary>
	protected virtual void LoadCharacters()
	{
		foreach (var pet in Characters)
		{
			if (pet.DragEnvObject != null)
			{
				pet.DragEnvObject.Initialize(this);
			}
		}
	}

	/// <summary>
	/// Rebuilds saved objects. Entries made by a spawner and entries whose prefab name has no
	/// template are skipped. An empty Spawner name uses the spawner manager's unnamed overload, and
	/// any other name goes through the named SpawnObject. The log that follows lists every saved
	/// entry, including skipped ones.
	/// </summary>
	public virtual void PlaceObjects(HabitatSaveData data)
	{
		if (data == null)
		{
			//No saved data for this scene
			return;
		}

		for (int i = 0; i < data.Objects.Count; i++)
		{
			if (data.Objects[i].FromSpawner)
			{
				continue;
			}

			if (!_prefabs.ContainsKey(data.Objects[i].Prefab))
			{
				continue;
			}

			GameObject prefab = _prefabs[data.Objects[i].Prefab];

			EnvObject envObj = null;
			// envObj is still null here, so VerifyDestination skips the collision box test and
			// stack snapping but still applies the edge clamps, the floor raycast and the navmesh
			// snap.
			var position = VerifyDestination(envObj, data.Objects[i].Position, true);
			if (string.IsNullOrEmpty(data.Objects[i].Spawner))
			{
				envObj = _spawner.SpawnObject(prefab, position, InstantiatedObjects.transform);
			}
			else
			{
				envObj = SpawnObject(data.Objects[i].Spawner, prefab, position, InstantiatedObjects.transform);
			}

			if (envObj != null)
			{
				envObj.ApplySpawnSettings(data.Objects[i].StateData);
				envObj.ShadowManager.UpdateShadow(false);
			}
		}
		StringBuilder save = new StringBuilder("Placing Objects:\n");
		for (int i = 0; i < data.Objects.Count; i++)
		{
			save.AppendLine("   - " + data.Objects[i].Prefab + data.Objects[i].Position.ToString());
		}
		Debug.Log(save);
	}

	/// <summary>
	/// LoadTouchables runs first so the dictionary is filled. Saved settings for tags not in the
	/// scene are ignored, and data must not be null.
	/// </summary>
	public void SetTouchables(HabitatSaveData data)
	{
		LoadTouchables();

		for (int i = 0; i < data.Touchables.Count; i++)
		{
			if (_touchables.ContainsKey(data.Touchables[i].Tag))
			{
				_touchables[data.Touchables[i].Tag].ApplySaveSettings(data.Touchables[i].Setting);
			}
		}
	}

	/// <summary>
	/// For each object with something stacked on it, disturbs the stack from its bottom item and
	/// teleports the items above to nearby drop spots.
	/// </summary>
	public void CollapseAllStacksInstant()
	{
		for (int i = 0; i < _objects.Count; i++)
		{
			if (_objects[i].StackComponent != null && _objects[i].StackComponent.Hat != null)
			{
				CheckDisturbStack(_objects[i].StackComponent.BotOfStack.Obj, true);
			}
		}
	}

	public void RegisterEnvObject(EnvObject obj)
	{
		_objects.Add(obj);
	}

	public void RemoveEnvObject(EnvObject obj)
	{
		_objects.Remove(obj);
	}

	public void PrintEnvObjects()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("Parent Objects in Scene:");
		for (int i = 0; i < _objects.Count; i++)
		{
			sb.AppendLine("    -" + _objects[i].Container.name);
		}

		Debug.Log(sb);
	}

	public void SaveEnvObjects()
	{

	}

	/// <summary>
	/// Appends to the caller's list without clearing it. Distance is measured to each object's
	/// MoveTarget and must be strictly less than range.
	/// </summary>
	public void GetParentObjectsInRange(Vector3 position, float range, List<EnvObject> envObjs)
	{
		foreach (var obj in _objects)
		{
			var dist = Vector3.Distance(position, obj.MoveTarget.transform.position);
			if (dist < range)
			{
				envObjs.Add(obj);
			}
		}
	}

	/// <summary>
	/// Creates the spawner lazily so spawning works even before Initialize. Returns null for an
	/// unknown prefab name and defaults the parent to InstantiatedObjects.
	/// </summary>
	public EnvObject SpawnObject(string spawner, string prefab, Vector3 position, Transform parent = null)
	{
		if (_spawner == null)
		{
			_spawner = new EnvSpawnManager(this);
		}

		if (!_prefabs.ContainsKey(prefab))
		{
			Debug.Log("Prefab: " + prefab + " does not exist.");
			return null;
		}

		if (parent == null)
		{
			parent = InstantiatedObjects.transform;
		}

		return _spawner.SpawnObject(spawner, _prefabs[prefab], position, parent);
	}

	public EnvObject SpawnObject(string spawner, GameObject prefab, Vector3 position, Transform parent = null)
	{
		if (_spawner == null)
		{
			_spawner = new EnvSpawnManager(this);
		}

		if (parent == null)
		{
			parent = InstantiatedObjects.transform;
		}

		return _spawner.SpawnObject(spawner, prefab, position, parent);
	}

	/// <summary>
	/// This method and the two that follow need _spawner, which Initialize or either SpawnObject
	/// overload creates.
	/// </summary>
	public void RemoveSpawnObject(string spawner, EnvObject obj, bool destroy, Action endAction = null)
	{
		_spawner.RemoveObject(spawner, obj, destroy, endAction);
	}

	public void RemoveOldestSpawnObject(string spawner, bool destroy, Action endAction = null)
	{
		_spawner.RemoveOldestObject(spawner, destroy, endAction);
	}

	public int GetSpawnCount(string spawner)
	{
		return _spawner.GetCount(spawner);
	}

	/// <summary>
	/// Pans by the drag delta and resists pulling past an edge. Example: _worldWidth 20, elasticity
	/// 0.5, left edge visible at viewport x 0.05 gives 0.05*20*0.5 = 0.5, so the ease factor is 0.5
	/// and the camera moves half as far. At 0.1 the product reaches 1 and movement stops.
	/// Resistance applies only when the drag pushes further past the visible edge.
	/// </summary>
	private void MoveCamera(Vector3 dragDelta)
	{
		Vector3 leftEdge = EnvCam.WorldToViewportPoint(LeftEdge.position);
		Vector3 rightEdge = EnvCam.WorldToViewportPoint(RightEdge.position);

		float easeFactor = 1;
		float boundAdjust = (1 - CameraElasticity);
		if (leftEdge.x > 0 && dragDelta.x > 0)
		{
			//When we are pulling past the left edge
			easeFactor = Mathf.InverseLerp(1, 0, leftEdge.x * (_worldWidth * boundAdjust));
		}
		else if (rightEdge.x < 1 && dragDelta.x < 0)
		{
			//When we are draggin past the right edge
			float distFromEdge = 1 - rightEdge.x;
			easeFactor = Mathf.InverseLerp(1, 0, distFromEdge * (_worldWidth * boundAdjust));
		}

		// The eased value is buffered for inertia. The camera moves opposite to the finger, so the
		// scene follows the finger.
		_lastDragDist = dragDelta.x * _dragScale * easeFactor;
		_buffer.Add(_lastDragDist);
		Vector3 delta = new Vector3(_lastDragDist, 0f, 0f);
		EnvCam.transform.position -= delta;
	}

	/// <summary>
	/// Tweens the camera over 0.25s by exactly the remaining distance to the chosen clamp, after
	/// ending any slide already running.
	/// </summary>
	private void SnapBackCamera(bool left)
	{
		Debug.Log("Snap Back: " + (left ? "Left" : "Right"));
		if (_cameraSlide != null)
		{
			_cameraSlide.ForceEnd();
			_cameraSlide = null;
		}

		Vector3 backSpeed = Vector3.zero;
		if (left)
		{
			float leftToMove = _camLeftEdge - EnvCam.transform.position.x;
			backSpeed = new Vector3(leftToMove, 0f, 0f);
		}
		else
		{
			float rightToMove = _camRightEdge - EnvCam.transform.position.x;
			backSpeed = new Vector3(rightToMove, 0f, 0f);
		}

		_cameraSlide = RedTween.CreateSet("cameraSnapBack");
		_cameraSlide.Track(0)
			.AddMoveBy(EnvCam.gameObject, backSpeed, 0.25f, EaseType.EaseOutQuad);
		_cameraSlide.SetEndAction(EndCamSlide);
		_cameraSlide.Play();
	}

	/// <summary>
	/// Flings the camera using the average buffered delta. Example: average 0.05 with deceleration
	/// 0.5 gives a move of -0.25 over 1s. The minus sign matches MoveCamera's subtraction. An empty
	/// buffer gives an average of 0.
	/// </summary>
	private void EaseCamera()
	{
		if (_cameraSlide != null)
		{
			_cameraSlide.ForceEnd();
			_cameraSlide = null;
		}

		float aveSpeed = 0f;
		if (_buffer.Size > 0)
		{
			for (int i = 0; i < _buffer.Size; i++)
			{
				aveSpeed += _buffer.ValueAt(i);
			}
			aveSpeed /= _buffer.Size;
		}

		float camWidth = _camRightEdge - _camLeftEdge;
		Vector3 speedMod = new Vector3(-aveSpeed * CameraDeceleration * 10f, 0f, 0f);
		Debug.Log("Ave Speed: " + aveSpeed + " Decel: " + CameraDeceleration + " CamWidth: " + camWidth + " FinalSpeed" + speedMod);

		float easeSpeed = CameraDeceleration * 2f;
		// If the fling would cross a clamp, the move is cut to reach the clamp exactly, and the
		// time becomes a quarter of that distance, e.g. 0.4 units in 0.1s.
		if (speedMod.x < 0)
		{
			//If slip at the left most edge we are close to it then snap it
			if (EnvCam.transform.position.x + speedMod.x < _camLeftEdge)
			{
				speedMod = new Vector3(_camLeftEdge - EnvCam.transform.position.x, 0f, 0f);
				easeSpeed = Mathf.Abs(speedMod.x * 0.25f);
			}
		}
		else
		{
			//If slip at the right most edge we are close to it then snap it
			if (EnvCam.transform.position.x + speedMod.x > _camRightEdge)
			{
				speedMod = new Vector3(_camRightEdge - EnvCam.transform.position.x, 0f, 0f);
				easeSpeed = Mathf.Abs(speedMod.x * 0.25f);
			}
		}

		_cameraSlide = RedTween.CreateSet("cameraSettle");
		_cameraSlide.Track(0)
			.AddMoveBy(EnvCam.gameObject, speedMod, easeSpeed, EaseType.EaseOutQuint);
		_cameraSlide.SetEndAction(EndCamSlide);
		_cameraSlide.Play();
	}

	public void SetIntroCameraTarget(Vector3 target, Character pet)
	{
		_hasIntroCamTarget = true;
		_introCamTarget = target;
		_introPet = pet; 
	}

	/// <summary>
	/// Places the camera beside its target and slides it there. The start is offset by 20% of the
	/// span between the edge markers, on the side opposite the travel direction, so the slide
	/// continues the same way the camera was heading. The offset is flipped if it would start
	/// beyond a clamp.
	/// </summary>
	public void IntroCamera(Action endAction)
	{
		Vector3 camPos = EnvCam.transform.position;
		var travelTarget = camPos;
		bool setCamTarget = false;
		if (IsLobbyEnv)
		{
			var location = Managers.LocationManager.CurrentLocation;
			float targetX = travelTarget.x;
			// targetX is seeded with the camera's x, so it differs after the call only if a
			// different saved camera position was read.
			location.LocationStateInfo.GetFloat("Destination", "CameraPos", ref targetX);
			if (!Mathf.Approximately(targetX, travelTarget.x))
			{
				travelTarget.x = targetX;
				setCamTarget = true;
			}
		}

		if (_hasIntroCamTarget)
		{
			travelTarget = _introCamTarget; 
		}

		float moveDist = 0.2f * Mathf.Abs(RightEdge.transform.position.x - LeftEdge.transform.position.x);
		Vector3 nudge = new Vector3(moveDist, 0f, 0f);
		if (travelTarget.x > camPos.x)
		{
			nudge.x *= -1f;
		}

		if (travelTarget.x + nudge.x < _camLeftEdge)
		{
			nudge.x *= -1f;
		}
		else if (travelTarget.x + nudge.x > _camRightEdge)
		{
			nudge.x *= -1f;
		}

		Vector3 startPos = camPos;
		startPos.x = travelTarget.x;
		// When a saved lobby position was found, the x offset is skipped; the camera starts 2
		// units further along z, and SlideCameraToTarget brings z back to the target's z.
		if (!setCamTarget)
		{
			startPos = startPos + nudge;
		}
		else if (IsLobbyEnv)
		{
			startPos.z += 2;
		}
		EnvCam.transform.position = startPos;

		SlideCameraToTarget(travelTarget, endAction);
	}

	/// <summary>
	/// Only x, plus z in a lobby, changes. x is clamped between _camLeftEdge and _camRightEdge, and
	/// the slide takes 1.25s. The caller's endAction runs after EndCamSlide clears the stored
	/// tween.
	/// </summary>
	public void SlideCameraToTarget(Vector3 target, Action endAction)
	{
		if (_cameraSlide != null)
		{
			_cameraSlide.ForceEnd();
			_cameraSlide = null;
		}

		Vector3 finalCamPos = EnvCam.transform.position;
		finalCamPos.x = target.x;
		if (finalCamPos.x < _camLeftEdge)
		{
			finalCamPos.x = _camLeftEdge;
		} else if (finalCamPos.x > _camRightEdge)
		{
			finalCamPos.x = _camRightEdge;
		}

		if (IsLobbyEnv)
		{
			finalCamPos.z = target.z;
		}

		float slideTime = 1.25f;
		_cameraSlide = RedTween.CreateSet("cameraTarget");
		_cameraSlide.Track(0)
			.AddMoveTo(EnvCam.gameObject, finalCamPos, slideTime, EaseType.EaseOutCubic);
		_cameraSlide.SetEndAction(() =>
		{
			EndCamSlide();
			endAction?.Invoke();
		});
		_cameraSlide.Play();
	}

	private void EndCamSlide()
	{
		Debug.Log("End Slide");
		_cameraSlide = null;
	}

	/// <summary>
	/// Nudges the camera while the dragged object sits in the outer 20% of the view, up to 0.2
	/// units per call. The nudge scales with depth into the band, e.g. viewport x 0.9 gives 0.5 of
	/// that, which is 0.1 units. No nudge is made once the camera is at or past that side's clamp.
	/// </summary>
	private Vector3 SlideCameraForEdgeDrag()
	{
		float xVal = EnvCam.WorldToViewportPoint(_currentObject.MoveTarget.transform.position).x;
		if (Managers.Game.ScreenType == ScreenAspectType.X)
		{
			//On wider screens we need to compress the scrolling area
			xVal = (1.25f * (xVal - 0.5f)) + 0.5f;
		}
		Vector3 camSlide = Vector3.zero;

		if (xVal > 0.8f && EnvCam.transform.position.x < _camRightEdge)
		{
			float translate = Mathf.InverseLerp(0.8f, 1, xVal);
			camSlide = new Vector3(0.2f * translate, 0f, 0f);
			EnvCam.transform.position += camSlide;
		}
		else if (xVal < 0.2f && EnvCam.transform.position.x > _camLeftEdge)
		{
			float translate = 1f - Mathf.InverseLerp(0f, 0.2f, xVal);
			camSlide = new Vector3(0.2f * -translate, 0f, 0f);
			EnvCam.transform.position += camSlide;
		}
		_edgeDragChecked = true;
		return camSlide;
	}

	/// <summary>
	/// Returns without focusing, and without invoking endAction, if the activity dialog cannot be
	/// found. Focusing a new pet first unfocuses the previous one without contracting the dialog.
	/// </summary>
	public void FocusPet(Character pet, Action endAction = null)
	{
		if (ActivityDialog == null)
		{
			ActivityDialog = Managers.DialogManager.GetDialog<PetActivity_Ctrl>("PetActivityDialog");
			if (ActivityDialog == null)
			{
				return;
			}
		}

		//Automatically response to a new pet even if asked to contract. 
		if (_focusedPet != null)
		{
			UnFocusPet(false);
		}

		_focusedPet = pet;

		PetDrag dragEnabledPet = _focusedPet.DragEnvObject as PetDrag;
		if (dragEnabledPet != null)
		{
			dragEnabledPet.ShadowManager.ToggleDropTarget(true);
		}

		SlideCameraToTarget(pet.gameObject.transform.position, endAction); 

		ReactInfo playerReact = new ReactInfo
		{
			Source = EnvCam.transform,
			Target = _focusedPet,
			FaceSource = true,
			Range = 100
		};
		Signal.Send<ReactInfo>(SignalType.TriggerReaction, playerReact);

		// The pet's behavior is disabled only if it is still the focused pet when the wait ends,
		// so a quick refocus or unfocus is not overridden.
		RedTween.Wait(1, () => { if (_focusedPet == pet) { pet.SetBehaviorEnabled(false); } }); 

		ActivityDialog.Expand(); 
	}

	/// <summary>
	/// Always re-enables the pet's behavior. The drop-target highlight, the deselect and the dialog
	/// contract run only when the pet's drag object is a PetDrag.
	/// </summary>
	public void UnFocusPet(bool hideActivities)
	{
		if (_focusedPet == null)
		{
			return;
		}

		_focusedPet.SetBehaviorEnabled(true);

		PetDrag dragEnabledPet = _focusedPet.DragEnvObject as PetDrag;
		_focusedPet = null;

		if (dragEnabledPet == null)
		{
			return;
		}

		dragEnabledPet.ShadowManager.ToggleDropTarget(false);
		dragEnabledPet.DeselectPet();

		if (hideActivities)
		{
			ActivityDialog.Contract();
		}
	}

	public Character GetFocusedPet()
	{
		return _focusedPet;
	}

	public void SelectStereo()
	{
		SelectActivity(PetActivityType.Dance); 
	}

	/// <summary>
	/// With no focused pet, falls back to the pet closest to the camera within 1000 units; if there
	/// is none, the activity dialog is removed instead.
	/// </summary>
	public void SelectActivity(PetActivityType activity)
	{
		if (_focusedPet == null)
		{
			_focusedPet = GetClosestCharacter(EnvCam.transform.position, 1000f);
			if (_focusedPet == null)
			{
				Managers.DialogManager.Remove("PetActivityDialog", null);
				return;
			}
		}

		LaunchActivity(activity, _focusedPet);
	}

	/// <summary>
	/// The pet id and return location are stored before GoTo so the destination can read them. An
	/// activity type not handled below stores the data but goes nowhere.
	/// </summary>
	public void LaunchActivity(PetActivityType activity, Character character)
	{
		if (character != null)
		{
			string petId = character.Id;
			Managers.LocationManager.SetDestinationData("PetId", petId);
			Managers.LocationManager.SetDestinationData("ReturnLocation", Managers.LocationManager.CurrentLocationName);
		}

		if (activity == PetActivityType.Dance)
		{
			Managers.LocationManager.GoTo("PetDance");
		}
		else if (activity == PetActivityType.Dress)
		{
			Managers.LocationManager.GoTo("PetDressUp");
		}
		else if (activity == PetActivityType.Feed)
		{
			Managers.LocationManager.GoTo("PetFeed");
		}
		else if (activity == PetActivityType.Wash)
		{
			Managers.LocationManager.GoTo("PetWash");
		}
		else if (activity == PetActivityType.Travel)
		{
			Managers.LocationManager.SetDestinationData("ChooseHome", true);
			Managers.LocationManager.GoTo("PetsMap");
		}
	}

	/// <summary>
	/// closestDist starts at range + 1, so the first pet within range always wins, and ties keep
	/// the earlier pet. With filterIntercepted set, PetDrag pets held by an interceptor are
	/// skipped. Returns null for an empty list or when no pet is in range.
	/// </summary>
	public Character GetClosestCharacter(Vector3 position, float range = 1000f, bool filterIntercepted = false)
	{
		if (Characters.Count == 0)
		{
			return null;
		}

		int closestChar = -1;
		float closestDist = range + 1;
		for (int i = 0; i < Characters.Count; i++)
		{
			var dist = Vector3.Distance(Characters[i].transform.position, position);
			if (dist <= range && dist < closestDist)
			{
				var dragEnabledChar = Characters[i].DragEnvObject as PetDrag;
				if (dragEnabledChar != null && dragEnabledChar.IsIntercepted && filterIntercepted)
				{
					continue;
				}

				closestChar = i;
				closestDist = dist;
			}
		}

		if (closestChar == -1)
		{
			return null;
		}

		return Characters[closestChar];
	}

	#region Drag Physics

	/// <summary>
	/// Frees the object from any interceptor holding it, so no two holders share it. Disabling its
	/// colliders keeps them out of the raycasts that MoveObject makes on each update.
	/// </summary>
	private void PickUpObject(Vector3 position, EnvObject obj)
	{
		if (obj.IsIntercepted)
		{
			obj.InterceptedBy.ReleaseObject();
		}

		_objectDrag = true;
		SetEnvObjectInteraction(InteractType.Drag, obj);
		obj.StartDrag(position);
		obj.DisableColliders();

		Managers.SoundManager.PlaySoundOld(PickUpSFX);

        PlayPickUpAnimation(obj);

		// Lifting a stacked object scatters everything above it and detaches the object from its
		// stack.
		if (obj.Stackable)
		{
			CheckDisturbStack(obj);
		}
	}

	/// <summary>
	/// The object moves to _droppedObject before the interaction is cleared. On an interceptor drop
	/// no toss runs, so colliders are re-enabled here rather than in NaturalDrop.
	/// </summary>
	private void DropObject(Vector3 pos)
	{
		_currentObject.EndDrag(pos);
		_droppedObject = _currentObject;
		_objectDrag = false;
		SetEnvObjectInteraction(InteractType.None, null);
		if (_currentInterceptor != null)
		{
			Debug.Log("Drop on Intercept: " + _currentInterceptor.name);
			_currentInterceptor.InterceptObject(_droppedObject);

			if (_currentInterceptor.Parent != null)
			{
				_currentInterceptor.Parent.ShadowManager.ToggleDropTarget(false);
			}
			_droppedObject.EnableColliders();
			_currentInterceptor = null;
			return;
		}

		NaturalDrop();
	}

	/// <summary>
	/// Checks in priority order, and each check that handles the drag returns early. While the
	/// object is in the outer 20% of the view, new interceptors are not searched for unless one is
	/// already snapped.
	/// </summary>
	private void MoveObject(Vector3 pos, Vector3 delta)
	{
		_currentObject.Drag(pos, delta);

		if (!IsEdgeDrag() || _currentInterceptor != null)
		{
			if (CheckDragIntercept(pos))
			{
				return;
			}
		}

		if (_currentObject.Stackable && CheckDragStack(pos))
		{
			return;
		}

		//Check floor for natural drop
		Ray ray = EnvCam.ScreenPointToRay(pos);
		if (CheckFloorHit(ray, out var hit, false))
		{
			Vector3 dest = VerifyDestination(_currentObject, hit.point, false);
			PositionDragObject(dest, hit.normal);
		}
		else if (CheckWallHit(ray, out var wallHit, out hit))
		{
			Vector3 dest = VerifyDestination(_currentObject, hit.point, false);
			PositionDragObject(wallHit, dest, hit.normal);
		}


		if (!_edgeDragChecked)
		{
			SlideCameraForEdgeDrag();
		}
	}

	/// <summary>
	/// Tosses the object along its last drag velocity. Example: velocity y 0.5 gives a hop of 2 and
	/// an up time of 0.23s; with the object 1 unit above its shadow, the down time is (1+2)*0.03 =
	/// 0.09s, so the toss takes 0.32s. An x velocity of 0.2 then travels 0.2*0.32*16, about 1.02
	/// units. A falling velocity gives no hop and an up time clamped at 0.
	/// </summary>
	private void NaturalDrop()
	{
		_droppedObject.Setintercepted(null);
		float upHop = _droppedObject.DragVelocity.y > 0f ? _droppedObject.DragVelocity.y * 4f : 0f;
		float hopTimeUp = _droppedObject.DragVelocity.y * 0.30f + 0.08f;
		hopTimeUp = Mathf.Max(hopTimeUp, 0f);
		float hopTimeDown = (_droppedObject.MoveTarget.transform.position.y + upHop - _droppedObject.ShadowManager.transform.position.y) * 0.03f;
		hopTimeDown = Mathf.Max(hopTimeDown, 0f);
		float tossTime = hopTimeUp + hopTimeDown;

		Vector3 tossVelocity = new Vector3(_droppedObject.DragVelocity.x * tossTime * 16f, 0f, _droppedObject.DragVelocity.z * tossTime * 12f);
		Vector3 tossTarget = _droppedObject.ShadowManager.Target + tossVelocity;
		// drop is true, so the toss can land the object on a matching stack.
		Vector3 dest = VerifyDestination(_droppedObject, tossTarget, true);  //Test For Wall and Cbstacles along the way

		_droppedObject.EnableColliders();
		if (_dragAnim != null)
		{
			_dragAnim.Kill();
		}

		Debug.Log("Drop Object to: " + dest.ToString());
		//Drop
		_dragAnim = RedTween.CreateSet("toss");
		// drop pet
		_dragAnim.Track(0)
			.AddMoveTo(_droppedObject.MoveTarget, dest, tossTime, EaseType.Linear);

		// drop pet sprite
		_dragAnim.Track(1)
			.AddMoveToModifier(_droppedObject.MoveTarget, new Vector3(0f, upHop, 0f), hopTimeUp, EaseType.EaseOutSine);
		// The landing callback fires when the hop's down phase ends, at the same moment the linear
		// moves on tracks 0 and 2 finish.
		_dragAnim.Track(1)
			.AddMoveToModifier(_droppedObject.MoveTarget, new Vector3(0f, -upHop, 0f), hopTimeDown, EaseType.EaseInSine,
				() =>
				{
					 Managers.SoundManager.PlaySoundOld(DropSFX, .35f);
					CheckSplash(_droppedObject);
					PetDrag p = _droppedObject as PetDrag;
					if (p != null)
					{
						p.Pet.AdjustOrientationToSurface(); 
						p.ShadowManager.gameObject.transform.localEulerAngles = Vector3.zero;
					}
					EnvObject currentObject = _currentObject;
					if (currentObject != null)
					{ 
						currentObject.UpdateSpriteOrder();
					}
					Signal.Send<EnvObject>(SignalType.EnvObjectDrop, _droppedObject);
				});

		// drop shadow
		_dragAnim.Track(2)
			.AddMoveTo(_droppedObject.ShadowManager.gameObject, dest, tossTime, EaseType.Linear);

		// drop squash and stretch
		_dragAnim.Track(3)
			.AddScaleTo(_droppedObject.MoveTarget, new Vector3(1f, 1f, 1f), hopTimeUp, EaseType.EaseInOutQuad);
		_dragAnim.Track(3)
			.AddScaleTo(_droppedObject.MoveTarget, new Vector3(1f, 1.25f, 1f), hopTimeDown, EaseType.EaseInOutQuad);
		_dragAnim.Track(3)
			.AddScaleTo(_droppedObject.MoveTarget, new Vector3(1f, 0.8f, 1f), 0.15f, EaseType.EaseInOutQuad);
		_dragAnim.Track(3)
			.AddScaleTo(_droppedObject.MoveTarget, new Vector3(1f, 1.1f, 1f), 0.1f, EaseType.EaseInOutQuad);
		_dragAnim.Track(3)
			.AddScaleTo(_droppedObject.MoveTarget, new Vector3(1f, 1f, 1f), 0.05f, EaseType.EaseInOutQuad);

		// The pet's NavMeshAgent is warped to the landing point so the agent matches the tweened
		// position before EndDrop.
		_dragAnim.SetEndAction(() =>
		{
			PetDrag p = _droppedObject as PetDrag;
			if (p != null)
			{
				p.Pet.NavMeshAgent.Warp(dest);
				
			}
			_droppedObject.EndDrop();

			_dragAnim = null;
			_droppedObject = null;
		});
		_dragAnim.Play();
	}

	/// <summary>
	/// Casts down from 1 unit above the object for 4 units against two layers. On a hit, it clones
	/// SplashPrefab under the template's own parent at the hit point and activates the clone.
	/// </summary>
	private void CheckSplash(EnvObject obj)
	{
		if(SplashPrefab == null || obj == null)
		{
			return;
		}

		int mask = (1 << 22) | (1 << 23);
		Ray ray = new Ray(obj.MoveTarget.transform.position + new Vector3(0f, 1f, 0f), Vector3.down);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 4f, mask))
		{
			GameObject splash = GameObject.Instantiate(SplashPrefab, SplashPrefab.transform.parent);
			splash.transform.position = hit.point;
			splash.SetActive(true);
		}
	}

	/// <summary>
	/// Sets _currentInterceptor before tweening so the next drag update treats the object as
	/// snapped. The object reaches the platform plus its float height in 0.25s while the shadow
	/// lerps over 0.3s. For object intercepts, the shadow takes a fixed 180-degree yaw and the
	/// parent is highlighted.
	/// </summary>
	private void SnapCurrentToIntercept(DragIntercept intercept)
	{
		Debug.LogWarning("snap to interceptor"); 
		Vector3 endTarget = new Vector3(intercept.TargetPlatform.position.x, intercept.TargetPlatform.position.y + _dragFloat, intercept.TargetPlatform.position.z);
		Vector3 shadowStartPosition = _currentObject.ShadowManager.Target;
		Vector3 shadowStartAngle = _currentObject.ShadowManager.Angle;
		Vector3 shadowStartSize = _currentObject.ShadowManager.FootPrint;

		Vector3 shadowTarget = intercept.TargetPlatform.position;
		Vector3 shadowTargetAngle = intercept.TargetPlatform.eulerAngles;
		Vector3 shadowTargetSize = _currentObject.ShadowManager.FootPrint;
		if (intercept.IsObjectIntercept)
		{
			shadowTargetAngle = new Vector3(0f, 180f, 0f);
			_currentObject.ShadowManager.FadeShadow(false, 0.25f, false);
			intercept.Parent.ShadowManager.ToggleDropTarget(true);
		}

		_currentInterceptor = intercept;

		if (_dragAnim != null)
		{
			_dragAnim.Kill();
		}
		_dragAnim = RedTween.CreateSet("snapToIntercept");
		_dragAnim.Track(0)
			.AddMoveTo(_currentObject.MoveTarget, endTarget, 0.25f, EaseType.EaseOutQuint);

		_dragAnim.Track(1)
			.AddStepFunction((value) =>
			{
				Vector3 newShadowPos = Vector3.Lerp(shadowStartPosition, shadowTarget, value);
				Vector3 newShadowAngle = Vector3.Lerp(shadowStartAngle, shadowTargetAngle, value);
				Vector3 newShadowSize = Vector3.Lerp(shadowStartSize, shadowTargetSize, value);
				// A drop or OnUp can clear _currentObject while this tween still runs.
				if (_currentObject != null)
				{
					_currentObject.ShadowManager.SetShadow(newShadowPos, newShadowAngle, newShadowSize);
				}
			}, 0.30f, EaseType.EaseOutQuint);
		_dragAnim.SetEndAction(() =>
		{
			if (_currentObject != null)
			{
				_currentObject.UpdateSpriteOrder();
			}
			_dragAnim = null;
		});
		_dragAnim.Play();
	}

	/// <summary>
	/// Marks the stack's bottom as the target and highlights it, then lifts the object above the
	/// given stack item by its float height over 0.25s.
	/// </summary>
	private void SnapCurrentToStack(HabitatStackable stack)
	{
		HabitatStackable bot = stack.BotOfStack;
		bot.Obj.ShadowManager.ToggleDropTarget(true);
		_currentObject.StackComponent.SetTarget(bot);
		_currentObject.ShadowManager.FadeShadow(false, 0.15f, false);

		Vector3 endTarget = stack.Obj.MoveTarget.transform.position + new Vector3(0f, _dragFloat, 0f);

		if (_dragAnim != null)
		{
			_dragAnim.Kill();
		}
		_dragAnim = RedTween.CreateSet("snapToStack");
		_dragAnim.Track(0)
			.AddMoveTo(_currentObject.MoveTarget, endTarget, 0.25f, EaseType.EaseOutQuint);
		_dragAnim.SetEndAction(() =>
		{
			if (_currentObject != null)
			{
				_currentObject.UpdateSpriteOrder();
			}
			_dragAnim = null;
		});
		_dragAnim.Play();
	}

	/// <summary>
	/// Eases toward the target: when more than 0.1 away, the object moves 40% of the gap on each
	/// call, e.g. a 1-unit gap moves 0.4. DragVelocity stores the full gap, which NaturalDrop later
	/// uses as the toss velocity.
	/// </summary>
	private void PositionDragObject(Vector3 objPos, Vector3 target, Vector3 floorNormal)
	{
		if (_currentObject == null)
		{
			return;
		}

		Vector3 nextObjPos = objPos + new Vector3(0f, _dragFloat, 0f);
		float dist = Vector3.Distance(nextObjPos, _currentObject.MoveTarget.transform.position);
		if (dist > .1f)
		{
			nextObjPos = Vector3.Lerp(_currentObject.MoveTarget.transform.position, nextObjPos, 0.4f);
		}
		Vector3 tempV = objPos + new Vector3(0f, _dragFloat, 0f);
		_currentObject.DragVelocity = tempV - _currentObject.MoveTarget.transform.position;
		_currentObject.SetObjectPosition(nextObjPos);
		_currentObject.SetShadowPosition(target);
	}

	private void PositionDragObject(Vector3 pos, Vector3 floorNormal)
	{
		PositionDragObject(pos, pos, floorNormal);
	}

	/// <summary>
	/// Places the object exactly, with no easing, and lets the shadow follow its own logic.
	/// </summary>
	private void PositionCurrentObject(Vector3 objectPos, Vector3 targetPos)
	{
		if (_currentObject == null)
		{
			return;
		}

		Vector3 delta = objectPos - _currentObject.MoveTarget.transform.position;
		_currentObject.DragVelocity = delta;
		_currentObject.SetObjectPosition(objectPos);
		_currentObject.ShadowManager.UpdateShadow(true);
	}

	/// <summary>
	/// Resets the float height to 0 and raises it over 0.25s while a 0.55s squash-and-stretch
	/// plays. Any earlier drag tween is force-ended first.
	/// </summary>
	private void PlayPickUpAnimation(EnvObject obj)
	{
		_dragFloat = 0f;
		if (_dragAnim != null)
		{
			_dragAnim.ForceEnd();
		}

		_dragAnim = RedTween.CreateSet("pickUp");
		_dragAnim.Track(0)
			.AddScaleTo(obj.MoveTarget, new Vector3(1f, 0.75f, 1f), 0.15f, EaseType.EaseInOutQuad);
		_dragAnim.Track(0)
			.AddScaleTo(obj.MoveTarget, new Vector3(1f, 1.15f, 1f), 0.2f, EaseType.EaseInOutQuad);
		_dragAnim.Track(0)
			.AddScaleTo(obj.MoveTarget, new Vector3(1f, 0.95f, 1f), 0.1f, EaseType.EaseInOutQuad);
		_dragAnim.Track(0)
			.AddScaleTo(obj.MoveTarget, new Vector3(1f, 1f, 1f), 0.1f, EaseType.EaseInOutQuad);

		_dragAnim.Track(1)
			.AddStepFunction(PickUpObjectUpdate, 0.25f, EaseType.EaseOutQuad);
		_dragAnim.SetEndAction(() =>
		{
			_dragAnim = null;
		});
		_dragAnim.Play();
	}
	
	private void PickUpObjectUpdate(float val)
	{
		if (_currentObject != null)
		{
			// Mathf.Lerp(0, 1, val) is just val clamped to 0..1.
			_dragFloat = Mathf.Lerp(0, 1, val);
			_currentObject.ShadowManager.UpdateShadow(false);
		}
	}
	#endregion 

	#region Destination Support

	/// <summary>
	/// Raising y by 0.75 lets the final down-ray start above the surface. The x and z checks
	/// compare the caller's target, not the adjusted point. The floor hit replaces the point only
	/// when the Floor layer is hit first, and the result is always snapped to the navmesh.
	/// </summary>
	public Vector3 VerifyDestination(EnvObject obj, Vector3 target, bool drop)
	{
		Vector3 adjustedXZ = new Vector3(target.x, target.y + 0.75f, target.z);
		adjustedXZ = VerifyXCoord(target, adjustedXZ);
		adjustedXZ = VerifyZCoord(target, adjustedXZ, drop);

		if (obj != null)
		{
			adjustedXZ = VerifyCollisions(obj, target, adjustedXZ);
		}

		Ray finalRay = new Ray(adjustedXZ, Vector3.down);
		if (CheckFloorHit(finalRay, out RaycastHit finalHit, true))
		{
			adjustedXZ = finalHit.point;
		}

		Vector3 dest = GetClosestPointOnNavMesh(adjustedXZ);

		if (obj != null && drop)
		{
			CheckDropOnStack(obj, ref dest);
		}
		return dest;
	}

	/// <summary>
	/// When the ray hits a wall within 40 units, casts down from 1 unit above the hit for 25 units
	/// onto a platform or the floor. rayHit then holds that floor hit, and false means no wall was
	/// hit or nothing lies below it.
	/// </summary>
	private bool CheckWallHit(Ray ray, out Vector3 wallHit, out RaycastHit rayHit)
	{
		const int wallMask = 1 << (int)GameLayers.HabitatWall;
		const int floorMask = (1 << (int)GameLayers.HabitatPlatform) | (1 << (int)GameLayers.Floor);
		wallHit = Vector3.zero;
		if (Physics.Raycast(ray, out rayHit, 40f, wallMask))
		{
			wallHit = rayHit.point;
			ray = new Ray(rayHit.point + new Vector3(0f, 1f, 0f), Vector3.down);
			if (Physics.Raycast(ray, out rayHit, 25f, floorMask))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Walls, and optionally platforms, are in the mask so they can block the ray; the result is
	/// true only when the nearest hit is on the Floor layer.
	/// </summary>
	private bool CheckFloorHit(Ray ray, out RaycastHit rayHit, bool includePlatforms)
	{
		int floorMask = (1 << (int)GameLayers.Floor) | (1 << (int)GameLayers.HabitatWall);
		if (includePlatforms)
		{
			floorMask += 1 << (int)GameLayers.HabitatPlatform;
		}

		if (Physics.Raycast(ray, out rayHit, 40f, floorMask))
		{
			if (rayHit.transform.gameObject.layer == (int)GameLayers.Floor)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Pets need an interceptor with AcceptPets; other objects need a Size no larger than
	/// AcceptsObjectsOfSize. A hit without a DragIntercept component returns null.
	/// </summary>
	private DragIntercept CheckForDragIntercept(Ray ray)
	{
		const int interceptMask = 1 << (int)GameLayers.DragIntercept;
		if (Physics.Raycast(ray, out RaycastHit rayHit, 40f, interceptMask))
		{
			var interceptor = rayHit.collider.transform.gameObject.GetComponent<DragIntercept>();
			if (interceptor == null)
			{
				return null;
			}

			if ((_currentObject.IsPet && interceptor.AcceptPets) ||
				(!_currentObject.IsPet && _currentObject.Size <= interceptor.AcceptsObjectsOfSize))
			{
				return interceptor;
			}
		}
		return null;
	}

	/// <summary>
	/// Uses the raw viewport x, without the X-screen stretch that SlideCameraForEdgeDrag applies.
	/// </summary>
	private bool IsEdgeDrag()
	{
		float xVal = EnvCam.WorldToViewportPoint(_currentObject.MoveTarget.transform.position).x;
		if (xVal > 0.8f || xVal < 0.2f)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Succeeds only when the hit stackable shares the dragged object's StackTag, and returns the
	/// top of that stack.
	/// </summary>
	private bool CheckStack(EnvObject currentObject, Ray ray, out HabitatStackable topObj)
	{
		topObj = null;

		const int stackMask = 1 << (int)GameLayers.HabitatStackable;
		if (Physics.Raycast(ray, out RaycastHit rayHit, 40f, stackMask))
		{
			var stackable = rayHit.transform.gameObject.GetComponent<HabitatStackable>();
			if (stackable == null)
			{
				return false;
			}

			if (currentObject.StackComponent != null && stackable.StackTag == currentObject.StackComponent.StackTag)
			{
				topObj = stackable.TopOfStack;
				return true;
			}
			else
			{
				topObj = null;
			}
		}
		return false;
	}

	/// <summary>
	/// Searches all navmesh areas, widening the sample radius by 2 on each pass: 2, then 4, then 6.
	/// </summary>
	private Vector3 GetClosestPointOnNavMesh(Vector3 point)
	{
		Debug.Log("Looking for closest point to: " + point);
		UnityEngine.AI.NavMeshHit hit;
		Vector3 destPoint = point;
		bool found = false;
		float range = 2f;
		while (!found)
		{
			if (UnityEngine.AI.NavMesh.SamplePosition(point, out hit, range, -1))
			{
				Debug.Log("Found point on navmesh");
				destPoint = hit.position;
				found = true;
			}
			range += 2f;
		}

		return destPoint;
	}

	private Vector3 VerifyXCoord(Vector3 target, Vector3 adjustedXZ)
	{
		if (target.x > RightDropEdge)
		{
			adjustedXZ.x = RightDropEdge - 1;
		}
		else if (target.x < LeftDropEdge)
		{
			adjustedXZ.x = LeftDropEdge + 1;
		}
		return adjustedXZ;
	}

	/// <summary>
	/// Casts from z 0 along +z up to the target's z; the first wall hit becomes the new z, so drops
	/// cannot land behind a wall.
	/// </summary>
	private Vector3 VerifyZCoord(Vector3 target, Vector3 adjustedXZ, bool testWall)
	{
		const int wallMask = 1 << (int)GameLayers.HabitatWall;
		if (target.z < MinDropEdge)
		{
			//Too close to camera, set them to the minimum we'd want a drop point to know. 
			adjustedXZ.z = MinDropEdge + 0.1f;
		}
		else if (testWall)
		{
			//Drop affected by wall cast. 
			Vector3 rayOrigin = new Vector3(adjustedXZ.x, adjustedXZ.y, 0f);
			Ray testZOriginRay = new Ray(rayOrigin, Vector3.forward);
			if (Physics.Raycast(testZOriginRay, out RaycastHit hitX, target.z, wallMask))
			{
				//Partial translation behind wall
				Debug.LogWarning("Hit Wall");
				adjustedXZ.z = hitX.point.z;
			}
		}
		return adjustedXZ;
	}

	/// <summary>
	/// Box-casts the object's extents down 20 units from the point. On a hit, it pushes z just past
	/// the hit collider's bounds, in front if the target is nearer than the recorded center and
	/// behind otherwise, for up to 10 passes. Example: center 4, extent 1, object extent 0.5,
	/// target z 3.8 give z 4-1-0.5-0.01 = 2.49. y is set to 5 so the next cast starts above the
	/// colliders.
	/// </summary>
	private Vector3 VerifyCollisions(EnvObject currentObject, Vector3 target, Vector3 adjustedXZ)
	{
		const int collisionMask = 1 << (int)GameLayers.HabitatCollision;
		RaycastHit boxHit = new RaycastHit();
		bool checkHits = false;
		int passCount = 0;
		Vector3 extents = currentObject.ColliderExtents;
		while (!checkHits && passCount < 10)
		{
			if (Physics.BoxCast(adjustedXZ, extents, Vector3.down, out boxHit, currentObject.transform.rotation, 20f, collisionMask))
			{
				passCount++;
				float finalZ = 0f;

				//Get center z on first pass
				if (passCount == 1 && Mathf.Approximately(_originalCollisionCenter, 0f))
				{
					_originalCollisionCenter = boxHit.collider.bounds.center.z;
				}

				if (target.z <= _originalCollisionCenter)
				{
					finalZ = boxHit.collider.bounds.center.z - boxHit.collider.bounds.extents.z - extents.z - 0.01f;
				}
				else
				{
					finalZ = boxHit.collider.bounds.center.z + boxHit.collider.bounds.extents.z + extents.z + 0.01f;
				}
				adjustedXZ = new Vector3(adjustedXZ.x, 5f, finalZ);
			}
			else
			{
				checkHits = true;
			}
		}
		if (passCount == 0)
		{
			_originalCollisionCenter = 0f;
		}
		else
		{
			// A pushed point is checked against walls again, since the push may have crossed one.
			adjustedXZ = VerifyZCoord(adjustedXZ, adjustedXZ, true);
		}
		return adjustedXZ;
	}

	#endregion

	#region Drag Support Functions

	/// <summary>
	/// Probes from 3 units above dest. A matching stack, or a stack targeted earlier during the
	/// drag, replaces dest with the top-of-stack spot. The object is then stacked on the top, the
	/// highlight is removed and the target is cleared.
	/// </summary>
	private bool CheckDropOnStack(EnvObject obj, ref Vector3 dest)
	{
		//Check for Stack Target
		if (CheckStack(obj, new Ray(dest + new Vector3(0, 3, 0), Vector3.down), out var stackTop))
		{
			HabitatStackable bot = stackTop.BotOfStack;
			obj.StackComponent.SetTarget(bot);
		}

		if (obj.StackTargeted)
		{
			dest = obj.StackComponent.Target.GetTopOfStackTarget();

			obj.StackComponent.Target.Obj.ShadowManager.ToggleDropTarget(false);
			obj.StackComponent.Target.TopOfStack.StackOn(obj.StackComponent);
			obj.StackComponent.SetTarget(null);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hovering the interceptor that already holds the object drops any pending snap and returns
	/// false, so normal floor positioning runs. A different interceptor is snapped to. The current
	/// one holds the object in place while the edge slide runs. Leaving all interceptors releases
	/// the snap and restores the shadow.
	/// </summary>
	private bool CheckDragIntercept(Vector3 pos)
	{
		Ray ray = EnvCam.ScreenPointToRay(pos);
		DragIntercept interceptor = CheckForDragIntercept(ray);
		if (interceptor != null && !interceptor.IsFull)
		{
			if (interceptor == _currentObject.InterceptedBy)
			{
				if (_currentInterceptor != null)
				{
					Debug.Log("Aldreay intercepted this.");
					_currentInterceptor = null;
				}
			}
			else
			{
				if (_currentInterceptor == null || interceptor != _currentInterceptor)
				{
					SnapCurrentToIntercept(interceptor);
					return true;
				}
				if (!_edgeDragChecked)
				{
					SlideCameraForEdgeDrag();
				}
				return true;
			}
		}
		else if (_currentInterceptor != null || _currentObject.IsIntercepted)
		{
			Debug.Log("Remove from Interceptor");
			if (_currentInterceptor != null)
			{
				if (_currentInterceptor.Parent != null)
				{
					_currentInterceptor.Parent.ShadowManager.ToggleDropTarget(false);
				}
				_currentInterceptor = null;
			}
			_currentObject.ShadowManager.FadeShadow(true, 0.15f, true);
			_currentObject.Setintercepted(null);
		}
		return false;
	}

	/// <summary>
	/// SnappedToStack makes the snap happen once on entering a matching stack; leaving clears the
	/// target and restores the shadow.
	/// </summary>
	private bool CheckDragStack(Vector3 pos)
	{
		Ray ray = EnvCam.ScreenPointToRay(pos);
		if (CheckStack(_currentObject, ray, out HabitatStackable top))
		{
			if (!_currentObject.SnappedToStack)
			{
				Debug.LogWarning("Snap To Stack");
				_currentObject.SnappedToStack = true;
				SnapCurrentToStack(top);
			}
			return true;
		}
		if (_currentObject.SnappedToStack)
		{
			Debug.LogWarning("Snap Away From Stack");
			if (_currentObject.StackComponent.Target != null)
			{
				_currentObject.StackComponent.Target.Obj.ShadowManager.ToggleDropTarget(false);
				_currentObject.StackComponent.SetTarget(null);
			}
			_currentObject.SnappedToStack = false;
			_currentObject.ShadowManager.FadeShadow(true, 0.25f, true);
		}
		return false;
	}

	/// <summary>
	/// If anything sits above the object, every item up the Hat chain is sent to a random nearby
	/// drop spot, either teleported or moved by a 0.5s tween with a 2-unit hop. These tweens are
	/// not stored in _dragAnim, so drag handling does not kill them. A top item with something
	/// beneath it is only detached.
	/// </summary>
	public void CheckDisturbStack(EnvObject obj, bool instant = false)
	{
		obj.PrintStack();
		if (!obj.StackComponent.IsTop)
		{
			Debug.LogWarning("Disturb the stack.");
			int index = 0;
			HabitatStackable current = obj.StackComponent.Hat;
			while (current != null)
			{
				// Targets are picked around each stacked item's own position, using that item for
				// collision extents.
				var dest = PickDropTarget(current.Obj, current.transform.position, 2f);

				EnvObject o = current.Obj;
				if (instant)
				{
					o.MoveTarget.transform.position = dest;
					o.ShadowManager.UpdateShadow(false);
					o.UpdateSpriteOrder();
				}
				else
				{
					o.ShadowManager.FadeShadow(true, 0.5f, false);
					RedTween.Set anim = RedTween.CreateSet("pickUp");
					anim.Track(0)
						.AddMoveTo(o.MoveTarget, dest, 0.5f, EaseType.EaseInOutSine);
					anim.Track(1)
						.AddMoveToModifier(o.MoveTarget, new Vector3(0f, 2f, 0f), 0.25f, EaseType.EaseOutQuad);
					anim.Track(1)
						.AddMoveToModifier(o.MoveTarget, new Vector3(0f, -2f, 0f), 0.25f, EaseType.EaseInQuad);
					anim.Track(2)
						.AddStepFunction((val) => { o.ShadowManager.UpdateShadow(false); o.UpdateSpriteOrder(); }, 0.5f);
					anim.Play();
				}

				Debug.Log("Disturbing Stack: " + index);
				current = current.Hat;
				index++;
			}

			obj.StackComponent.RemoveFromStack();
			obj.StackComponent.DisruptStack(returnToIdle: false);
		}
		else if (obj.StackComponent.Boot != null)
		{
			obj.StackComponent.RemoveFromStack();
		}
	}

	/// <summary>
	/// Each axis gets a random sign, since 5 of the 10 integers from Random.Range(0, 10) are even,
	/// and a magnitude from 0.75 to 2, e.g. (-1.2, 0, 0.9). VerifyDestination then clamps the spot
	/// and may stack the object.
	/// </summary>
	public Vector3 PickDropTarget(EnvObject obj, Vector3 source, float radius)
	{
		float xGen = UnityEngine.Random.Range(0, 10) % 2 == 0 ? -1 : 1;
		float dropXVal = xGen * UnityEngine.Random.Range(.75f, 2f);

		float zGen = UnityEngine.Random.Range(0, 10) % 2 == 0 ? -1 : 1;
		float dropZVal = zGen * UnityEngine.Random.Range(.75f, 2f);

		var target = source + new Vector3(dropXVal, 0, dropZVal);

		target = VerifyDestination(obj, target, true);
		return target;
	}
	#endregion 

	#region Touchable Support

	/// <summary>
	/// This setter and SetTouchableInteraction together keep at most one of _currentObject and
	/// _currentTouchable non-null.
	/// </summary>
	private void SetEnvObjectInteraction(InteractType type, EnvObject obj)
	{
		_currentInteraction = type;
		_currentObject = obj;
		_currentTouchable = null;

		Debug.Log("Current Interaction is: " + type + " with EnvObject: " + (obj == null ? "Null" : obj.gameObject.name));


	}

	private void SetTouchableInteraction(InteractType type, Touchable obj)
	{
		_currentInteraction = type;
		_currentTouchable = obj;
		_currentObject = null;

		Debug.Log("Current Interaction is: " + type + " with Touchable: " + (obj == null ? "Null" : obj.gameObject.name));
	}

	/// <summary>
	/// touchPos is updated only when the ray hits the EnvObject layer.
	/// </summary>
	private bool CheckInteraction(Vector3 position, out EnvObject obj, ref Vector3 touchPos)
	{
		obj = CheckRay<EnvObject>(position, (int)GameLayers.EnvObject, ref touchPos);
		if (obj != null)
		{
			return true;
		}
		return false;
	}

	private bool CheckForTouchable(Vector3 position, out Touchable obj, ref Vector3 touchPos)
	{
		obj = CheckRay<Touchable>(position, (int)GameLayers.TouchableObject, ref touchPos);
		if (obj != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Always reports no draggable.
	/// </summary>
	private bool CheckForDraggable(Vector3 position, out Touchable obj)
	{
		obj = null;
		return false;
	}

	/// <summary>
	/// mask is a layer index, not a bitmask. RaycastHit.transform is the rigidbody's transform when
	/// the collider has one, so T must sit on that object. A hit without T still updates touchPoint
	/// but returns default.
	/// </summary>
	private T CheckRay<T>(Vector3 pos, int mask, ref Vector3 touchPoint)
	{
		Ray ray = EnvCam.ScreenPointToRay(pos);
		int layerMask = (1 << mask);
		if (Physics.Raycast(ray, out RaycastHit rayHit, 150f, layerMask))
		{
			T newHit = rayHit.transform.gameObject.GetComponent<T>();
			touchPoint = rayHit.point;
			return newHit;
		}
		return default(T);
	}

	public void OnTap(Vector3 position)
	{
		Vector3 touchPoint = Vector3.zero;
		if (CheckForTouchable(position, out Touchable t, ref touchPoint))
		{
			t.Tap(position, touchPoint);
		}
	}

	/// <summary>
	/// A touchable that allows dragging takes priority over a movable EnvObject. If neither is hit,
	/// the interaction stays None and updates pan the camera.
	/// </summary>
	public void OnDragStart(Vector3 position)
	{
		Vector3 touchPoint = Vector3.zero;
		_buffer.Clear();
		UnFocusPet(true); 
		if (CheckForTouchable(position, out Touchable touch, ref touchPoint) && touch.AllowDrag)
		{
			//No constraints touchables for right now 
			SetTouchableInteraction(InteractType.Custom, touch);
			touch.StartDrag(position);
		}
		else  if(CheckInteraction(position, out EnvObject obj, ref touchPoint) && obj.Movable)
		{
			//Constrained man-made objects (platforms, pet beds) 
			SetEnvObjectInteraction(InteractType.Drag, obj);
			PickUpObject(position, obj);
		}
	}

	/// <summary>
	/// The interaction chosen at drag start decides the branch for every update.
	/// </summary>
	public void OnDragUpdate(Vector3 position, Vector3 delta)
	{
		if (_currentInteraction == InteractType.Custom)
		{
			_currentTouchable.Drag(position, delta);
		}
		else if (_currentInteraction == InteractType.Drag)
		{
			MoveObject(position, delta);
		}
		else
		{
			MoveCamera(delta);
		}
	}

	public void OnDragEnd(Vector3 position)
	{		
		// Kills a pick-up or snap tween so it does not keep moving the object after the drop.
		if (_dragAnim != null && _currentInteraction == InteractType.Drag)
		{
			_dragAnim.Kill();
		}

		if (_currentInteraction == InteractType.Custom)
		{
			_currentTouchable.EndDrag(position);
			SetTouchableInteraction(InteractType.None, null);
		}
		else if (_currentInteraction == InteractType.Drag)
		{
			DropObject(position);
		}
		else
		{
			// If an edge marker is visible on screen, the camera snaps back to that clamp;
			// otherwise it coasts with inertia.
			Vector3 leftEdge = EnvCam.WorldToViewportPoint(LeftEdge.position);
			Vector3 rightEdge = EnvCam.WorldToViewportPoint(RightEdge.position);

			if (leftEdge.x > 0)
			{
				SnapBackCamera(true);
			}
			else if (rightEdge.x < 1)
			{
				SnapBackCamera(false);
			}
			else
			{
				EaseCamera();
			}
		}
	}

	/// <summary>
	/// Clears any current object or touchable on every release.
	/// </summary>
	public void OnUp(Vector3 position)
	{
		SetEnvObjectInteraction(InteractType.None, null);
	}

	public void OnDown(Vector3 position)
	{
		//Stop the initial camera slide if user touches the screen. 
		if (_cameraSlide != null)
		{
			// Ending a slide here also drops the intro target, so a later Enter plays IntroCamera
			// instead of focusing the pet.
			_hasIntroCamTarget = false;//User probably wants to control the camera now. 
			_cameraSlide.ForceEnd();
			_cameraSlide = null;
		}

		Vector3 touchPoint = Vector3.zero;
		if (CheckForTouchable(position, out Touchable t, ref touchPoint))
		{
			t.Touch(position, touchPoint);
		}
	}
	#endregion
}
