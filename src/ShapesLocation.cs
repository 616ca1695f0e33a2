/*
 * Runs a two-phase shapes mini-game. Entering picks a shape object from inventory along with the
 * shapes it requires. In the request phase the character asks for one required shape in a given
 * colour, the player taps it among several choices, and the tapped shape flies into a collection
 * tray; this repeats until nothing is left to request. A fade then switches to the build phase,
 * where dragging a tray shape spawns a copy that must be dropped on a matching part of the object.
 * Once the object is complete a reward is granted, and only when its callback returns is the
 * object removed and the next one picked. CurrentStep gates every input handler, and most tweens
 * are tracked in _animations so Unload can kill them.
 */
using GameTools;
using Red;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShapesLocation : LocationController, InputInterfaces.ITapListener, InputInterfaces.IDragListener
{
    /// <summary>
    /// These flags act only when Application.isEditor. EditorTestOnboarding forces onboarding
    /// prompts. EditorSkipRequests fills the tray with every required shape and jumps straight to
    /// building. EditorNewRequest is a one-shot trigger consumed by Update. EditorTestShape forces
    /// EditorTestShapeIndex, clamped, as the picked object.
    /// </summary>
    [Header ("Editor")]
    public bool EditorTestOnboarding;
    public bool EditorSkipRequests;
    public bool EditorNewRequest;
    public bool EditorTestShape;
    public int  EditorTestShapeIndex;
    /// <summary>
    /// GetShape searches this array linearly by type. Every ShapesType that a request or decoy can
    /// draw needs an entry: GetShape returns null otherwise, and GetRandomShape reads IsDecoy from
    /// that result.
    /// </summary>
    public ShapesSetting[] Shapes;

    [Header ("References:")]
    public Camera EnvCamera;
    public Character CrayonCharacter;
    public RequestBubble ShapeRequestBubble;
    public Transform ShapeRequestBubbleTarget;
    public SpriteRenderer ShapeRequestIcon;
    public ShapesShape ShapePrefab;
    public GameObject ShapeRequestChoices;
    public Transform ShapeRequestShapesPos;
    public SpriteRenderer ShapeRequestBack;
    public GameObject ShapeCollection;
    public Transform ShapeCollectionShapesPos;
    public GameObject ShapeRequestGrp;
    public Image      ShapeRequestBG;
    public GameObject ShapeObjBuildGrp;
    public Image      ShapeObjBuildBG;
    public Transform ShapeObjPos;
    public UIFadeDissolve FadeDissolve;
    public SimpleEffect ShapeCollectFX;
    public SimpleEffect ShapePlaceFX;
    public SimpleEffect ShapeObjectCompleteFX;
    public SimpleEffect ShapeObjRemoveFX;
    
    [Header("Reward Settings:")]
    public CreativityRewardSize RewardSize = CreativityRewardSize.Medium;

    [Header ("Settings:")]
    public float AnimateCharacterYTo = -6.81f;
    public float ShapeRequestDelay = 1f;
    public float ShapeRequestSize = 5f;
    public float ShapeRequestIconSize = 0.5f;
    public float ShapeRequestIconYOffset = 0.034f;
    public float ShapesXSpacing = 2.5f;
    public int ShapeChoicesCount = 3;
    /// <summary>
    /// Percentage passed to MathUtils.RandomChance once per request. When it hits, every decoy
    /// reuses the requested shape and the choices differ only in colour.
    /// </summary>
    [Range (0f, 100f)]
    public int ChoiceSameShapeAsRequestChance = 20;
    public float ShapeChoicesScale = 0.75f;
    public float ShapeChoicesAnimateScale = 1.2f;
    public float ShapeChoicesAnimateTime = 0.5f;
    public EaseType ShapeChoicesAnimateEase = EaseType.EaseInOutBack;
    public Vector3 ShapeCollectionAnimateTo = new Vector3(0f, -2.42f, 0f);
    public float ShapeCollectionAnimateTime = 1f;
    public EaseType ShapeCollectionAnimateEase = EaseType.EaseInOutBack;
    public int ShapeAddCollectionSpriteOrder = 55;
    public float ShapeAddCollectionAnimateTime = 1f;
    public float ShapeAddCollectionAnimateScale = 1.2f;
    public EaseType ShapeAddCollectionAnimateEase = EaseType.EaseInOutQuad;
    public float ShapeReturnToCollectionAnimateTime = 0.5f;
    public EaseType ShapeReturnToCollectionAnimateEase = EaseType.EaseOutQuad;
    public float ShapeDropOnObjPartAnimateTime = 0.5f;
    public EaseType ShapeDropOnObjPartAnimateEase = EaseType.EaseOutQuad;

    /// <summary>
    /// Either ShapeRequest or BuildShapeObj here. Tap handling runs only in ShapeRequest and drag
    /// handling only in BuildShapeObj.
    /// </summary>
    [EditorReadOnly]
    public ShapesStep CurrentStep;
    /// <summary>
    /// Shuffled copy of _colors that GetRandomColor draws from, so requested colours don't repeat
    /// within an object until the list runs out. ResetColorList refills it.
    /// </summary>
    List<Color> _unusedColors = new List<Color>();
    Color[] _colors;
    SoundId[] _colorSounds;
    /// <summary>
    /// Shuffled object indices walked by _currentShapeObjIndex; see PickRandomShapeObject.
    /// </summary>
    List<int> _shapeObjectOrder = new List<int> ();
    SpawnPool _shapesSpawnPool;
    SpawnPool _effectsSpawnPool;
    ShapeObjectItem[] _shapeObjectItems;
    /// <summary>
    /// Shapes still to request for the current object. Each correct tap removes one entry, and the
    /// build phase begins once the list is empty.
    /// </summary>
    List<ShapesType> _shapeObjRequiredShapes = new List<ShapesType> ();
    /// <summary>
    /// The shape and colour currently requested; tapped choices are compared against it.
    /// </summary>
    ShapeColorSetting _pickShape;
    /// <summary>
    /// Tray shape the current drag started from. It shows only its slot, with its collider off,
    /// until the drag ends.
    /// </summary>
    ShapesShape _pickupShape;
    /// <summary>
    /// Spawned copy that follows the pointer. OnDragEnd hands it to an animation and then clears
    /// both references.
    /// </summary>
    ShapesShape _dragShape;
    ShapesObject _shapeObject;
    /// <summary>
    /// Tweens that Unload kills.
    /// </summary>
    List<RedTween.Set> _animations = new List<RedTween.Set>();
    List<ShapesShape> _shapeRequestChoices = new List<ShapesShape>();
    List<ShapesShape> _shapeCollection = new List<ShapesShape>();
    int _currentShapeObjIndex;
    /// <summary>
    /// _firstShapeObj and _firstRequest gate onboarding. _firstShapeObj clears when the first
    /// object completes; _firstRequest clears on the first correct tap.
    /// </summary>
    bool _firstShapeObj = true;
    bool _firstRequest = true;
    /// <summary>
    /// Together these two flags guard OnCompletedShapeObject; see GiveReward and Unload.
    /// </summary>
    bool _completedShape;
    bool _givenReward;
    
    /// <summary>
    /// Onboarding targets. Each is set when its prompt is scheduled and cleared when that step
    /// completes.
    /// </summary>
    ShapesShape _onboardingDragTarget;
    ShapesShape _onboardingTapTarget;

    protected override void Initialize ()
    {
        StartCoroutine (InitializeAsync ());
    }

    /// <summary>
    /// Listeners are removed before Unload so no input arrives while the pools and object are being
    /// destroyed.
    /// </summary>
    public override void Terminate ()
    {
        ManagerDirector.Inst.GetManager<InputManager>().RemoveDragListener(this);
        ManagerDirector.Inst.GetManager<InputManager>().RemoveTapListener(OnTap);

        Unload ();        
        base.Terminate ();
    }

    protected override IEnumerator InitializeAsync ()
    {
        // Yields one frame, then registers input and loads data and both audio bundles in
        // sequence. InitComplete is reported only after all of these finish.
        yield return null;
        
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);
        ManagerDirector.Inst.GetManager<InputManager>().AddTapListener(OnTap);

        yield return StartCoroutine (Load ());

        yield return StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/general"));
        yield return StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/learning"));

        InitComplete (true);
    }

    protected override void Enter ()
    {
        Entered (true);

        Managers.SoundManager.PlaySound(SoundId.Shapes_Intro);

        // The first round needs _shapeObjectItems, which Load has filled by the time Enter runs.
        PickRandomShapeObject ();
    }

    protected override void Exit (bool back)
    {
        Exited (true);        
    }

    public override string Parent
    {
        get { return "LearningMap"; }
    }

    //  InputInterfaces ---------------------------------
    public void OnTap (Vector3 position)
    {
        // Choices are found with CheckRay, a 3D raycast, so they need 3D colliders.
        if (CurrentStep == ShapesStep.ShapeRequest)
        {
            var tapShape = CheckRay<ShapesShape> (position);
            if (tapShape)
            {
                // Disabling the collider before anything else keeps a second tap on the same
                // choice from counting again while it animates away.
                if (tapShape.ShapeColor == _pickShape)
                {
                    // Correct :D
                    tapShape.ColliderRef.enabled = false;
                    tapShape.OnCorrect ();
                    OnRequestMatch (tapShape);

                    if (Managers.OnboardingManager.IsPlaying)
                        Managers.OnboardingManager.Stop();
                    // The tap onboarding step completes only if the tapped correct shape is the
                    // one the prompt pointed at, during the very first request.
                    if (_firstShapeObj && _firstRequest && tapShape == _onboardingTapTarget)
                    {
                        Managers.OnboardingManager.CompleteStep(ShapesOnboardingStep.Tap.ToString());
                        _onboardingTapTarget = null;
                    }
                    _firstRequest = false;
                }
                else
                {
                    // Incorrect :(
                    tapShape.OnIncorrect ();
                    OnRequestIncorrect ();
                }
            }
        }        
    }

    /// <summary>
    /// Dragging never moves the tray shape itself. A fresh copy with the same shape and colour
    /// follows the pointer, while the original shows as an empty slot with its collider off until
    /// OnDragEnd or the return animation restores it.
    /// </summary>
    public void OnDragStart (Vector3 position)
    {
        if (CurrentStep == ShapesStep.BuildShapeObj)
        {
            var pickupShape = CheckRay<ShapesShape> (position);
            if (pickupShape)
            {
                // Despawn previous drag shape incase they tapped multiple times and it didn't end ...
                if (_dragShape != null)
                    DespawnShape (_dragShape);

                // Create a drag shape
                _dragShape = SpawnShape (pickupShape.ShapeColor);
                // The copy is parked at x = -100 until the first OnDragUpdate positions it. It is
                // drawn 5 sort orders above normal shapes so it sits on top.
                _dragShape.transform.position = new Vector3 (-100f, 0f, 0f);
                _dragShape.ToggleShadow (true);
                _dragShape.SetSpriteOrder (_dragShape.ShapesDefaultSpriteOrder + 5);

                // Remember the pickup shape, tweak the pickup shapes visuals
                _pickupShape = pickupShape;
                _pickupShape.ColliderRef.enabled = false;
                _pickupShape.ToggleSlot (true);
                _pickupShape.ToggleShadow (false);

                Managers.SoundManager.PlaySound(SoundId.General_ObjectPickUp);
                Managers.SoundManager.PlaySound(GetShapeSound(_dragShape.ShapeColor.Shape));

                // A running drag prompt is stopped only when the player picks up the shape it
                // points at.
                if (Managers.OnboardingManager.IsPlaying && _onboardingDragTarget != null && pickupShape == _onboardingDragTarget)
                { 
                    Managers.OnboardingManager.Stop();
                }
            }
        }
    }

    public void OnDragUpdate (Vector3 position, Vector3 delta)
    {
        if (CurrentStep == ShapesStep.BuildShapeObj && _dragShape != null)
        {
            // z = 7 sets the distance from the camera that ScreenToWorldPoint uses, keeping the
            // shape on a fixed plane.
            position.z = 7f;
            _dragShape.transform.position = EnvCamera.ScreenToWorldPoint (position);
            // The tilt uses only this frame's horizontal delta, not a running sum. A delta.x of 10
            // gives -5 degrees, and a still pointer gives 0.
            _dragShape.transform.rotation = Quaternion.Euler (0f, 0f, delta.x * -0.5f);
        }
    }

    /// <summary>
    /// RaycastAll tests every Collider2D under the pointer, not just the top one. The first
    /// collider the shape object accepts for the dragged shape type wins.
    /// </summary>
    public void OnDragEnd (Vector3 position)
    {
        if (CurrentStep == ShapesStep.BuildShapeObj)
        {
            bool dropWrong = true;

            var hitColliders = CheckRay2DAll<Collider2D> (position);
            if (hitColliders != null && hitColliders.Length > 0 && _shapeObject != null && _dragShape != null)
            {
                for (int i = 0; i < hitColliders.Length; i++)
                {
                    if (_shapeObject.IsObjectPartMatch (hitColliders[i], _dragShape.ShapeColor.Shape))
                    {
                        // The drag onboarding step completes on any correct drop while a target is
                        // set, whichever shape was dropped.
                        if (_onboardingDragTarget != null)
                        {
                            Managers.OnboardingManager.CompleteStep(ShapesOnboardingStep.DragDrop.ToString());
                            _onboardingDragTarget = null;
                        }
                        // Correctly dropped! :D
                        dropWrong = false;
                        StartCoroutine (AnimateCorrectDroppedShape (_dragShape, hitColliders[i]));
                        break;
                    }
                }
            }

            // On a correct drop the tray shape is restored at once and the copy goes to
            // AnimateCorrectDroppedShape. On a wrong drop the copy flies back first and the tray
            // shape is restored when it lands. Either way the tray shape stays usable for further
            // parts.
            if (_dragShape != null && _pickupShape != null)
            {
                if (dropWrong)
                {
                    AnimateDragShapeBackIntoCollection (_dragShape, _pickupShape);
                }
                else
                {
                    OnShapeReturnToCollection (null, _pickupShape);
                }
            }

            // Clearing both references means later pointer moves leave the copy alone, since it
            // now belongs to a running animation.
            _dragShape = null;
            _pickupShape = null;
        }
    }

    //  Raycasting --------------------------------------
    T CheckRay<T> (Vector3 pos)
    {
        // Casts up to 150 units with 3D physics. Returns the hit object's T component, or
        // default(T) when nothing is hit or the object has no T. Debug lines are drawn for one
        // second.
        Ray ray = EnvCamera.ScreenPointToRay (pos);
        RaycastHit rayHit;
        if (Physics.Raycast (ray, out rayHit, 150f))
        {
            var checkMe = rayHit.transform.gameObject.GetComponent<T> ();

            // Debug hit check
            Debug.DrawRay (ray.origin, rayHit.point, Color.green, 1);

            return checkMe;
        }

        // Debug not hit check
        Debug.DrawLine (ray.origin, ray.direction * 150f, Color.red, 1);

        return default(T);
    }

    /// <summary>
    /// Same as CheckRay but with Physics2D, taking the first hit only.
    /// </summary>
    T CheckRay2D<T> (Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay (pos);
        RaycastHit2D rayHit = Physics2D.Raycast (ray.origin, ray.direction, 150f);
        if (rayHit.collider != null)
        {
            var checkMe = rayHit.collider.GetComponent<T> ();

            // Debug hit check
            Debug.DrawRay (ray.origin, rayHit.point, Color.green, 1);

            return checkMe;
        }

        // Debug not hit check
        Debug.DrawLine (ray.origin, ray.direction * 150f, Color.red, 1);

        return default(T);
    }

    /// <summary>
    /// Returns one entry per hit in Physics2D order, with null where a collider has no T. The whole
    /// result is null when nothing is hit, which OnDragEnd checks for.
    /// </summary>
    T[] CheckRay2DAll<T> (Vector3 pos)
    {
        Ray ray = EnvCamera.ScreenPointToRay (pos);
        RaycastHit2D[] rayHit = Physics2D.RaycastAll (ray.origin, ray.direction, 150f);
        if (rayHit != null && rayHit.Length > 0)
        {
            var arr = new T[rayHit.Length];
            for (int i = 0; i < rayHit.Length; i++)
            {
                arr[i] = rayHit[i].collider.GetComponent<T> ();

                // Debug hit check
                Debug.DrawRay (ray.origin, rayHit[i].point, Color.green, 1);
            }
            return arr;
        }

        // Debug not hit check
        Debug.DrawLine (ray.origin, ray.direction * 150f, Color.red, 1);

        return null;
    }

    /// <summary>
    /// Losing focus or pausing ends any drag in progress at the current pointer position, so the
    /// slot and the copy are not left halfway.
    /// </summary>
    void OnApplicationFocus (bool focus)
    {
        // On exit
        if (!focus)
            Drop ();
    }

    void OnApplicationPause (bool pause)
    {
        // On exit
        if (pause)
            Drop ();
    }

    /// <summary>
    /// Uses the first touch if there is one, otherwise the mouse position. OnDragEnd does nothing
    /// outside BuildShapeObj and tolerates a null drag shape, so with no drag active this only
    /// clears the drag references.
    /// </summary>
    void Drop ()
    {
        Vector3 pos = Vector3.zero;
        if (Input.touchCount > 0)
        {
            pos = Input.touches[0].position;
        }
        else
        {
            pos = Input.mousePosition;
        }
        OnDragEnd (pos);
    }

    /// <summary>
    /// Colours are built only when _colors is empty. Each ShapesColors entry is a string index into
    /// data.Colors, and that entry's Color value is parsed as an HTML colour after a '#' is
    /// prefixed.
    /// </summary>
    IEnumerator Load ()
    {
        //  Color Sound ------------------------------------
        if (_colors == null || _colors.Length <= 0)
        {
            var data = Managers.DataHub.GetData<ColorsData>();

            _colors = new Color[data.ShapesColors.Count];
            for (int i = 0; i < data.ShapesColors.Count; i++)
            {
                Color selectedColor;
                int index = int.Parse(data.ShapesColors[i]);

                ColorUtility.TryParseHtmlString("#"+data.Colors[index].Color, out selectedColor);
                _colors[i] = selectedColor;
            }
        }
        
        // GetColorSound pairs _colors[i] with _colorSounds[i]. ShapesColors must therefore list
        // colours in this order and hold at most these seven entries.
        _colorSounds = new SoundId[]
        {
            SoundId.Color_Red,
            SoundId.Color_Orange,
            SoundId.Color_Yellow,
            SoundId.Color_Green,
            SoundId.Color_Blue,
            SoundId.Color_Purple,
            SoundId.Color_Pink
        };

        //  Setup SpawnPool -------------------------------- 
        _shapesSpawnPool = new SpawnPool();
        _effectsSpawnPool = new SpawnPool();

        //  Requesting --------------------------------------
        ShapeRequestBubble.Init (ShapeRequestBubbleTarget, ShapeRequestSize);

        // ShapeObj ------------------------------------
        // Load Inventory
        yield return StartCoroutine (Managers.Inventory.LoadType (InvType.ShapeObject));
        // Get Inventory
        _shapeObjectItems = Managers.Inventory.GetItemList<ShapeObjectItem> (InvType.ShapeObject);

        // The palette is shuffled once here so even the first object draws from a full list.
        ResetColorList ();
    }

    /// <summary>
    /// Kills tracked tweens and destroys the current object and everything in both pools. Setting
    /// _completedShape stops a reward callback that arrives afterwards from running
    /// OnCompletedShapeObject.
    /// </summary>
    void Unload ()
    {
        for (int i = 0; i < _animations.Count; i++)
        {
            if (_animations[i] != null)
            {
                _animations[i].Kill ();
                _animations[i] = null;
            }
        }
        _animations.Clear ();

        DestroyShapesObject ();
        DestroyAllShapes ();
        DestroyAllEffects ();

        _completedShape = true;
    }

    /// <summary>
    /// Shuffles by sorting on a fresh GUID for each element.
    /// </summary>
    void ResetColorList ()
    {
        _unusedColors = new List<Color> (_colors);

        // Randomise the list order
        _unusedColors = _unusedColors.OrderBy (a => Guid.NewGuid ()).ToList ();
    }

    /// <summary>
    /// With unused set and colours left, picks from _unusedColors and by default removes the pick.
    /// Otherwise it picks uniformly from the full palette without removing anything, so repeats are
    /// possible. Once _unusedColors is empty, every call falls back to the full palette.
    /// </summary>
    Color GetRandomColor (bool unused = true, bool removeUsedColor = true)
    {
        Color color = Color.white;
        int index = 0;
        if (unused && _unusedColors.Count > 0)
        {
            index = UnityEngine.Random.Range (0, _unusedColors.Count);
            color = _unusedColors[index];
            if (removeUsedColor)
                _unusedColors.RemoveAt (index);
        }
        else
        {
            index = UnityEngine.Random.Range (0, _colors.Length);
            color = _colors[index];
        }
        return color;
    }

    /// <summary>
    /// Matches colours with ColorUtils.CompareColors and returns SoundId.Unkknown when no palette
    /// colour matches.
    /// </summary>
    SoundId GetColorSound(Color color)
    {
        var colorSound = SoundId.Unkknown;
        for (int i = 0; i < _colors.Length; i++)
        {
            if (ColorUtils.CompareColors(_colors[i], color, false))
            {
                colorSound = _colorSounds[i];
                break;
            }
        }
        return colorSound;
    }

    /// <summary>
    /// Any shape type without a case here also gets SoundId.Unkknown.
    /// </summary>
    SoundId GetShapeSound(ShapesType shape)
    {
        switch(shape)
        {
            case ShapesType.Circle:
                return SoundId.Shapes_Shape_Circle;
            case ShapesType.Oval:
                return SoundId.Shapes_Shape_Oval;
            case ShapesType.Rectangle:
                return SoundId.Shapes_Shape_Rectangle;
            case ShapesType.Square:
                return SoundId.Shapes_Shape_Square;
            case ShapesType.Triangle:
                return SoundId.Shapes_Shape_Triangle;
            case ShapesType.Diamond:
                return SoundId.Shapes_Shape_Diamond;    
        }
        return SoundId.Unkknown;
    }

    /// <summary>
    /// Starts or continues a request round. It brings the character in on an object's first
    /// request, schedules the old choices for removal, picks a required shape with a fresh colour,
    /// builds ShapeChoicesCount distinct choices around it, lays them out with staggered
    /// appearance, and may queue the tap onboarding prompt.
    /// </summary>
    void RequestShape ()
    {
        // Testing at least one of each type
        if (Application.isEditor && EditorSkipRequests)
        {
            for (int i = 0; i < _shapeObjRequiredShapes.Count; i++)
                AddToCollection (new ShapeColorSetting (_shapeObjRequiredShapes[i], GetRandomColor ()), false);
            ChangeToBuildShape ();
            return;
        }

        // Ask for a shape
        if (CurrentStep != ShapesStep.ShapeRequest)
        {
            // Animate character off screen then enter from below on first request
            var yTo = CrayonCharacter.transform.localPosition;
            // The step differs from ShapeRequest only at the start of a new object. With
            // ShapeRequestDelay = 1 and AnimateCharacterYTo = -6.81, the character jumps to y =
            // -16.81, waits 0.5 s, then rises to -6.81 over 0.5 s. The palette is refilled at this
            // point so each object starts with every colour.
            yTo.y = AnimateCharacterYTo;
            var yFrom = yTo;
            yFrom.y -= 10f;
            CrayonCharacter.transform.localPosition = yFrom;
            var a = RedTween.LocalMoveTo (CrayonCharacter.gameObject, yTo, ShapeRequestDelay * 0.5f, EaseType.EaseOutQuint, null, ShapeRequestDelay * 0.5f);
            _animations.Add (a);

            ResetColorList ();
        }
        CrayonCharacter.AnimationController.GoToState("idle");
        CurrentStep = ShapesStep.ShapeRequest;

        // The choice matching the previous request is dropped from the list first. That shape
        // already went through the collection animation, which despawns it itself.
        for (int i = 0; i < _shapeRequestChoices.Count; i++)
        {
            if (_shapeRequestChoices[i] && _shapeRequestChoices[i].ShapeColor == _pickShape)
            {
                _shapeRequestChoices.RemoveAt (i);
                break;
            }
        }
        // Old choices are removed only once the new ones start appearing (ShapeRequestDelay plus
        // half of ShapeChoicesAnimateTime, 1.25 s by default). DelayClearRequest spaces out the
        // removals.
        StartCoroutine(DelayClearRequest (ShapeRequestDelay + ShapeChoicesAnimateTime * 0.5f, _shapeRequestChoices.ToArray ()));
        _shapeRequestChoices.Clear();        

        // Pick an item?
        var requestShape = GetShape (GetRandomShape (true, false));
        // Only non-decoy shapes the object still requires can be requested. The default
        // GetRandomColor call takes the chosen colour out of the unused list.
        _pickShape = new ShapeColorSetting (requestShape.Shape, GetRandomColor ());

        ShapeRequestBubble.SetIcon (requestShape.Icon, Color.white, ShapeRequestIconSize);
        ShapeRequestIcon.color = _pickShape.Color;
        ShapeRequestIcon.transform.localPosition = new Vector3 (0f, ShapeRequestIconYOffset, 0f);
        ShapeRequestBubble.ShowBubble (ShapeRequestDelay + 1f);

        StartCoroutine(DelayPlaySound(ShapeRequestDelay + 1f, SoundId.Shapes_BubbleAsk));

        var answerSameShapeAsRequest = MathUtils.RandomChance (ChoiceSameShapeAsRequestChance);
        var randomShape = ShapesType.Circle;
        var picked = new List<ShapesType> ();
        List<ShapeColorSetting> colors = new List<ShapeColorSetting> ();
        var retry = true;
        // Re-rolls until no two choices share both shape and colour. With answerSameShapeAsRequest
        // and too few unused colours, decoys draw from the full palette.
        while (retry)
        {
            picked = new List<ShapesType> ();
            colors = new List<ShapeColorSetting> ();
            colors.Add (_pickShape);
            picked.Add (_pickShape.Shape);
            // With answerSameShapeAsRequest, picked only ever holds the requested shape, so every
            // decoy copies it. Otherwise each decoy is a type not yet picked, and decoy types are
            // allowed. Decoy colours pass removeUsedColor false, so they never use up the request
            // palette.
            for (int i = 0; i < ShapeChoicesCount - 1; i++)
            {
                if (answerSameShapeAsRequest)
                {
                    randomShape = picked[UnityEngine.Random.Range (0, picked.Count)];
                }
                else
                {
                    randomShape = GetRandomShape (false, true, picked.ToArray ());
                    picked.Add (randomShape);
                }
                // The unused list is used unless all choices share a shape and fewer unused
                // colours remain than decoys are needed. For example, with 3 choices and 1 unused
                // colour left, the two decoys draw from the whole palette.
                colors.Add (new ShapeColorSetting (randomShape, GetRandomColor (!answerSameShapeAsRequest || _unusedColors.Count >= ShapeChoicesCount - 1, false)));
            }

            //  Check color variety
            retry = false;
            // Any duplicate pair sets retry and jumps i to the end to leave the outer loop. The
            // whole set, correct entry included, is then rebuilt, so the palette must offer enough
            // distinct colours for the number of choices.
            for (int i = 0; i < colors.Count; i++)
            {
                for (int j = 0; j < colors.Count; j++)
                {
                    if (i != j && colors[i].Equals(colors[j]))
                    {
                        retry = true;
                        i = colors.Count;
                    }
                }
            }
        }

        // Randomise the list order
        colors = colors.OrderBy (a => Guid.NewGuid ()).ToList ();

        ShapesShape correctShape = null;
        
        // Spawn the shapes!
        ShapesShape go;
        // Choices appear one at a time. With defaults the first shows at 1.25 s, the next at 1.35
        // s and 1.45 s, at local x = 0, 2.5 and 5. Each starts hidden with its collider off, and
        // DelayShowShape turns both on, so a choice can't be tapped before it is visible.
        var delay = ShapeRequestDelay + ShapeChoicesAnimateTime * 0.5f;
        for (int i = 0; i < colors.Count; i++)
        {
            go = SpawnShape (colors[i]);
            if (go)
            {
                go.transform.SetParent (ShapeRequestShapesPos, false);
                go.transform.localPosition = new Vector3 (ShapesXSpacing * i, 0f, 0f);
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one * ShapeChoicesScale;
                go.ColliderRef.enabled = false;
                go.ToggleSlot (false);
                go.ToggleShadow (true);
                go.ToggleVisible (false);
                go.OnCorrect (delay);
                StartCoroutine (DelayShowShape (delay, go));
                delay += 0.1f;
                _shapeRequestChoices.Add (go);

                // Equals identifies which spawned choice is correct, for the spoken cue and the
                // onboarding target.
                if (colors[i].Equals(_pickShape))
                    correctShape = go;
            }
        }

        if (_firstShapeObj && _firstRequest && correctShape != null)
        {
            _onboardingTapTarget = correctShape;
        }

        // One track drives the sequence. After ShapeRequestDelay the choice panel shows, and its
        // backing sprite fades in if it is fully transparent, as OnCompletedShapeObject leaves it.
        // The panel then pops to ShapeChoicesAnimateScale and back over ShapeChoicesAnimateTime.
        // One second later the correct choice's colour and shape are spoken.
        var set = RedTween.CreateSet ("AnimateChoices");
        set.Track (0).AddWait (ShapeRequestDelay, () =>
        {
            ShapeRequestChoices.SetActive (true);
            if (Mathf.Approximately (ShapeRequestBack.color.a, 0f))
            {
                var back = RedTween.CreateSet ("AnimateRequestBack");
                back.Track (0).AddSpriteFadeTo (ShapeRequestBack, 1f, 0.5f);
                back.Play ();
                _animations.Add (back);
            }
            Managers.SoundManager.PlaySound(SoundId.Shapes_BubbleChoice);
        });
        set.Track (0).AddScaleTo (ShapeRequestChoices, ShapeChoicesAnimateScale, ShapeChoicesAnimateTime * 0.5f, ShapeChoicesAnimateEase);
        set.Track (0).AddScaleTo (ShapeRequestChoices, 1f, ShapeChoicesAnimateTime * 0.5f, ShapeChoicesAnimateEase);
        set.Track(0).AddWait(1f, () =>
        {
            var soundSequence = new List<SoundId>();
            soundSequence.Add(GetColorSound(correctShape.ShapeColor.Color));
            soundSequence.Add(GetShapeSound(correctShape.ShapeColor.Shape));

            Managers.SoundManager.PlaySoundSequence(soundSequence);
        });
        set.Play ();
        _animations.Add (set);       

        // The tap prompt is queued for 6 s later. ShowOnboardingStep re-checks its conditions when
        // it wakes, since the player may already have answered.
        if (_firstShapeObj && _firstRequest)
        {
            if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(ShapesOnboardingStep.Tap.ToString()))
            {
                StartCoroutine(ShowOnboardingStep(ShapesOnboardingStep.Tap, 6f));
            }
        }
    }

    IEnumerator DelayPlaySound (float delay, SoundId sfx)
    {
        yield return new WaitForSeconds (delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    IEnumerator DelayShowShape (float delay, ShapesShape shape)
    {
        yield return new WaitForSeconds (delay);
        if (shape)
        {
            shape.ToggleVisible (true);
            shape.ColliderRef.enabled = true;
        }
    }

    void HideRequestBubble ()
    {
        ShapeRequestBubble.HideBubble (0f);
    }

    /// <summary>
    /// After the initial delay, despawns the shapes with growing gaps between removals: 0, 0.1,
    /// then 0.2 s. Null entries are skipped but still take a gap.
    /// </summary>
    IEnumerator DelayClearRequest (float delay, ShapesShape[] shapes)
    {
        yield return new WaitForSeconds (delay);
        delay = 0f;
        for (int i = 0; i < shapes.Length; i++)
        {
            if (shapes[i])
                DespawnShape (shapes[i]);

            yield return new WaitForSeconds (delay);
            delay += 0.1f;
        }
    }

    /// <summary>
    /// Immediate version of DelayClearRequest for the current choices.
    /// </summary>
    void ClearRequest ()
    {
        for (int i = 0; i < _shapeRequestChoices.Count; i++)
            DespawnShape (_shapeRequestChoices[i]);
        _shapeRequestChoices.Clear ();
    }

    /// <summary>
    /// List.Remove takes out a single occurrence, so an object needing two circles asks for a
    /// circle twice. Reaction index 1 plays on the last required shape, 0 otherwise.
    /// </summary>
    void OnRequestMatch (ShapesShape shape)
    {
        if (shape.ShapeColor == _pickShape)
        {
            _shapeObjRequiredShapes.Remove (shape.ShapeColor.Shape);

            PlayCharacterReaction (true, _shapeObjRequiredShapes.Count == 0 ? 1 : 0);
            ShowCollection (shape);
            Managers.SoundManager.PlaySound(SoundId.Shapes_Correct);
        }
    }

    /// <summary>
    /// The character reacts to only some wrong taps, using a 50 percent RandomChance; the incorrect
    /// sound always plays.
    /// </summary>
    void OnRequestIncorrect ()
    {
        if (MathUtils.RandomChance (50))
            PlayCharacterReaction (false, 0);
        Managers.SoundManager.PlaySound(SoundId.Shapes_Incorrect);
    }

    void PlayCharacterReaction (bool correct, int reactionIndex)
    {
        var animator = CrayonCharacter.AnimationController.GetAnimator ();
        if (animator)
        {
            animator.SetInteger ("CorrectReaction", reactionIndex);
            animator.SetTrigger (correct ? "Correct" : "Incorrect");
        }
    }

    /// <summary>
    /// Editor-only trigger that discards the current choices and makes a new request from a
    /// refilled palette.
    /// </summary>
    void Update ()
    {
        if (Application.isEditor && Application.isPlaying && EditorNewRequest)
        {
            EditorNewRequest = false;
            ClearRequest ();
            ResetColorList ();
            RequestShape ();
        }
    }

    /// <summary>
    /// Given a request shape, first adds a slotted placeholder of the same shape and colour to the
    /// tray. It then slides the tray in and, on arrival, flies the tapped choice into that
    /// placeholder. enableDrag sets the colliders of all tray shapes, making them draggable in the
    /// build phase and inert during requests.
    /// </summary>
    void ShowCollection (ShapesShape requestShape = null, bool enableDrag = false)
    {
        ShapesShape targetShape = null;
        if (requestShape != null)
        {
            targetShape = AddToCollection (requestShape.ShapeColor, true);
            HideRequestBubble ();
        }

        var a = RedTween.LocalMoveTo (ShapeCollection, ShapeCollectionAnimateTo, ShapeCollectionAnimateTime, ShapeCollectionAnimateEase, () =>
        {
            AnimateShapeIntoCollection (requestShape, targetShape);
        });
        _animations.Add (a);

        for (int i = 0; i < _shapeCollection.Count; i++)
        {
            if (_shapeCollection[i])
                _shapeCollection[i].ColliderRef.enabled = enableDrag;
        }
    }

    /// <summary>
    /// Slides the tray 3 units below its shown position (y = -5.42 with defaults). With newRequest,
    /// the next request starts at once while the tray leaves. When nothing is left to request,
    /// transition lines play instead, and the build phase starts only after the slide finishes.
    /// </summary>
    void HideCollection (float delay = 0f, bool newRequest = false)
    {
        bool doneWithRequests = false;

        if (newRequest)
        {
            if (_shapeObjRequiredShapes.Count == 0)
            {
                doneWithRequests = true; 
                var soundSequence = new List<SoundId>();
                soundSequence.Add(SoundId.Shapes_Step1_Encourage);
                soundSequence.Add(SoundId.Shapes_Step1_Transition);
                Managers.SoundManager.PlaySoundSequence(soundSequence);
            }
            else
            {
                RequestShape ();
            }
        }

        var yTo = ShapeCollectionAnimateTo;
        yTo.y -= 3f;
        var a = RedTween.LocalMoveTo (ShapeCollection, yTo, ShapeCollectionAnimateTime, ShapeCollectionAnimateEase, () =>
        {
            OnHideCollectionDone (newRequest, doneWithRequests);
        }, delay);
        _animations.Add (a);
    }

    void OnHideCollectionDone (bool newRequest = false, bool doneWithRequests = false)
    {
        if (newRequest && doneWithRequests)
        {
            ChangeToBuildShape ();
        }
    }

    /// <summary>
    /// Slotted shapes show only their slot, as landing spots. Every add re-centres the whole row.
    /// For 3 shapes at spacing 2.5 the start is -(3-1)*2.5/2 = -2.5, giving x = -2.5, 0 and 2.5;
    /// null entries are skipped without taking a position.
    /// </summary>
    ShapesShape AddToCollection (ShapeColorSetting shapeColor, bool slotted = true)
    {
        var go = SpawnShape (shapeColor);
        if (go)
        {
            go.transform.SetParent (ShapeCollectionShapesPos, false);
            go.ColliderRef.enabled = false;
            go.ToggleSlot (slotted);
            go.ToggleShadow (!slotted);

            _shapeCollection.Add (go);

            // Re position all the shapes
            var p = (_shapeCollection.Count - 1) * ShapesXSpacing;
            p *= -0.5f;
            for (int i = 0; i < _shapeCollection.Count; i++)
            {
                if (_shapeCollection[i])
                {
                    _shapeCollection[i].transform.localPosition = new Vector3 (p, 0f, 0f);
                    _shapeCollection[i].transform.localScale = Vector3.one;
                    p += ShapesXSpacing;
                }
            }
        }
        return go;
    }

    void ClearCollection ()
    {
        for (int i = 0; i < _shapeCollection.Count; i++)
        {
            if (_shapeCollection[i])
                DespawnShape (_shapeCollection[i]);
        }
        _shapeCollection.Clear ();
    }

    /// <summary>
    /// Track 0 moves the shape to the placeholder's world position. Track 1 scales it up to
    /// ShapeAddCollectionAnimateScale and then down to the tray's scale, each half taking half the
    /// time, so both tracks end together.
    /// </summary>
    void AnimateShapeIntoCollection (ShapesShape requestShape, ShapesShape targetShape)
    {
        if (requestShape != null && targetShape != null)
        {
            requestShape.SetSpriteOrder (ShapeAddCollectionSpriteOrder);

            var set = RedTween.CreateSet ("AnimateShape");
            set.Track (0).AddMoveTo (requestShape.gameObject, targetShape.transform.position, ShapeAddCollectionAnimateTime, ShapeAddCollectionAnimateEase, () =>
            {
                OnAnimateShapeIntoCollectionDone (requestShape, targetShape);
            });
            set.Track (1).AddScaleTo (requestShape.gameObject, ShapeAddCollectionAnimateScale, ShapeAddCollectionAnimateTime * 0.5f, ShapeAddCollectionAnimateEase);
            set.Track (1).AddScaleTo (requestShape.gameObject, ShapeCollectionShapesPos.localScale.x, ShapeAddCollectionAnimateTime * 0.5f, ShapeAddCollectionAnimateEase);
            set.Play ();
        }
    }

    /// <summary>
    /// The flying shape is despawned and the placeholder revealed in its place. The tray hides
    /// after one second, then continues with the next request or the build phase.
    /// </summary>
    void OnAnimateShapeIntoCollectionDone (ShapesShape requestShape, ShapesShape targetShape)
    {
        DespawnShape (requestShape);
        targetShape.ToggleSlot (false);
        targetShape.ToggleShadow (true);
        SpawnEffect (ShapeCollectFX, targetShape.transform.position);
        HideCollection (1f, true);
    }

    /// <summary>
    /// The copy's collider is turned off and its rotation reset so it flies back upright. It
    /// shrinks to the scale of the pickup shape's parent, or to 1 if that shape has no parent.
    /// </summary>
    void AnimateDragShapeBackIntoCollection (ShapesShape dragShape, ShapesShape pickupShape)
    {
        dragShape.ColliderRef.enabled = false;
        dragShape.transform.rotation = Quaternion.identity;

        var set = RedTween.CreateSet ("AnimateReturnDragShape");
        set.Track (0).AddMoveTo (dragShape.gameObject, pickupShape.transform.position, ShapeReturnToCollectionAnimateTime, ShapeReturnToCollectionAnimateEase, () =>
        {
            OnShapeReturnToCollection (dragShape, pickupShape);
        });

        set.Track (1).AddScaleTo (dragShape.gameObject, pickupShape.transform.parent != null 
            ? pickupShape.transform.parent.localScale.x : 1f, ShapeReturnToCollectionAnimateTime, ShapeReturnToCollectionAnimateEase);
        set.Play ();
        _animations.Add (set);
    }

    /// <summary>
    /// Shared by both drop outcomes. dragShape is null when the copy went to the drop animation
    /// instead.
    /// </summary>
    void OnShapeReturnToCollection (ShapesShape dragShape, ShapesShape pickupShape)
    {
        if (dragShape != null)
            DespawnShape (dragShape);

        if (pickupShape != null)
        {
            pickupShape.ToggleSlot (false);
            pickupShape.ToggleShadow (true);
            pickupShape.OnCorrect ();
            pickupShape.ColliderRef.enabled = true;
        }
    }

    //  SpawnPool ---------------------------------------
    public ShapesShape SpawnShape (ShapeColorSetting shapeColor)
    {
        // Returns null when no ShapesSetting exists for the type or the pooled object has no
        // ShapesShape; callers test the result before use.
        var shape = GetShape (shapeColor.Shape);
        if (shape != null)
        {
            var go = _shapesSpawnPool.Spawn (ShapePrefab.gameObject);
            if (go)
            {
                var shapesShape = go.GetComponent<ShapesShape> ();
                if (shapesShape)
                {
                    shapesShape.SetShapeColor (shapeColor, shape.Icon);
                    return shapesShape;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Unparents the shape, keeping its world position, and parks it at x = -100 before returning
    /// it to the pool, so a despawned shape never stays in a layout row. Does nothing when the pool
    /// is null.
    /// </summary>
    public void DespawnShape (ShapesShape shape)
    {
        if (shape != null && _shapesSpawnPool != null)
        {
            shape.transform.SetParent (null, true);
            shape.transform.position = new Vector3 (-100f, 0f, 0f);
            _shapesSpawnPool.Despawn (shape.gameObject);
        }
    }

    void DestroyAllShapes ()
    {
        if (_shapesSpawnPool != null)
            _shapesSpawnPool.DestroyAll ();
    }

    //  Misc --------------------------------------------
    ShapesType GetRandomShape (bool objRequired = true, bool allowDecoy = false, ShapesType[] ignoreShapes = null)
    {
        // Candidates come from the required list, where duplicates weight the draw, or from every
        // ShapesType value. When decoys are not allowed, decoy types join the ignore list. Each
        // ignored entry then removes one occurrence. At least one candidate must remain, since
        // indexing an empty list throws.
        List<ShapesType> types;
        if (objRequired)
        {
            types = new List<ShapesType> (_shapeObjRequiredShapes.ToArray ());
        }
        else
        {
            types = new List<ShapesType> ((ShapesType[]) System.Enum.GetValues (typeof (ShapesType)));
        }

        if (!allowDecoy)
        {
            List<ShapesType> rejected = ignoreShapes != null ? new List<ShapesType> (ignoreShapes) : new List<ShapesType> ();
            for (int i = 0; i < types.Count; i++)
            {
                if (GetShape (types[i]).IsDecoy && !rejected.Contains (types[i]))
                    rejected.Add (types[i]);
            }
            ignoreShapes = rejected.ToArray ();
        }

        if (ignoreShapes != null && ignoreShapes.Length > 0)
        {
            for (int i = 0; i < ignoreShapes.Length; i++)
                types.Remove (ignoreShapes[i]);
        }

        return types[UnityEngine.Random.Range (0, types.Count)];
    }

    /// <summary>
    /// Returns the first Shapes entry of the type; logs an error and returns null when there is
    /// none.
    /// </summary>
    ShapesSetting GetShape (ShapesType shape)
    {
        for (int i = 0; i < Shapes.Length; i++)
        {
            if (Shapes[i].Shape == shape)
                return Shapes[i];
        }
        Debug.LogErrorFormat ("{0}: No shape setting found for {1}", this, shape);
        return null;
    }

    /// <summary>
    /// The object's outlines are coloured from the tray shapes in tray order. OnFadeDissolverDone
    /// finishes the switch according to CurrentStep.
    /// </summary>
    void ChangeToBuildShape ()
    {
        CurrentStep = ShapesStep.BuildShapeObj;
        _completedShape = false;

        // Unlock the shape object!
        var colors = new List<ShapeColorSetting> ();
        for (int i = 0; i < _shapeCollection.Count; i++)
            colors.Add (_shapeCollection[i].ShapeColor);
        _shapeObject.SetShapeOutlineColors (colors.ToArray ());

        // Request button handling
        ShapeRequestChoices.SetActive (false);
        ShapeRequestGrp.SetActive(false);
        
        ShapeObjBuildBG.gameObject.SetActive(true);
        ShapeObjBuildGrp.SetActive (true);
        FadeDissolve.FadeIn = true;
        FadeDissolve.Play ();

        ClearRequest ();

        Managers.SoundManager.PlaySound(SoundId.Shapes_Transition);
    }

    /// <summary>
    /// Handles the end of a fade in either direction, going by CurrentStep. In build, it moves the
    /// object from its parked x = -100 to the ShapeObjPos origin, shows the tray with dragging
    /// enabled, and may queue the drag prompt for the first tray shape after 5 s. In request, it
    /// hides the build background.
    /// </summary>
    public void OnFadeDissolverDone ()
    {
        if (CurrentStep == ShapesStep.BuildShapeObj)
        {
            // Position the shape object under the build stuff so it's not hidden by the Request back anymore :)
            if (_shapeObject)
            {
                _shapeObject.transform.SetParent (ShapeObjPos, false);
                _shapeObject.transform.localPosition = Vector3.zero;
                _shapeObject.transform.localScale = Vector3.one;
            }

            // Allow to drag new collected shapes
            ShowCollection (null, true);

            if (_firstShapeObj)
            { 
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(ShapesOnboardingStep.DragDrop.ToString()))
                {
                    _onboardingDragTarget = _shapeCollection[0];

                    StartCoroutine(ShowOnboardingStep(ShapesOnboardingStep.DragDrop, 5f));
                }
            }
        }
        else if (CurrentStep == ShapesStep.ShapeRequest)
        {
            ShapeObjBuildBG.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves the copy onto the part's anchor over ShapeDropOnObjPartAnimateTime using four parallel
    /// tracks: move, rotate, scale, and an icon fade to half alpha during the first half.
    /// </summary>
    IEnumerator AnimateCorrectDroppedShape (ShapesShape droppedShape, Collider2D hitPart)
    {
        var shapePos = _shapeObject.GetShapePartPosition (hitPart);
        if (shapePos)
        {
            var shapePosParent = shapePos.parent;
            // The anchor is briefly unparented so its localScale reads as world scale. Absolute
            // values stop a mirrored part from flipping the shape. It is reparented with its world
            // pose kept.
            shapePos.SetParent (null, true);

            var scaleTo = shapePos.localScale;
            scaleTo.x = Math.Abs (scaleTo.x);
            scaleTo.y = Math.Abs (scaleTo.y);
            scaleTo.z = Math.Abs (scaleTo.z);

            droppedShape.ToggleShadow(false);

            var animateDroppedShape = RedTween.CreateSet("AnimatedDroppedShape");
            animateDroppedShape.Track(0).AddMoveTo(droppedShape.gameObject, shapePos.position,
                ShapeDropOnObjPartAnimateTime, ShapeDropOnObjPartAnimateEase);
            // The start rotation is read from the shape on every step. Each step therefore slerps
            // from the current rotation rather than from the rotation at drop time, and the shape
            // still ends at the anchor's rotation when val reaches 1.
            animateDroppedShape.Track(1).AddStepFunction(((float val) =>
                {
                    AnimateDroppedShapeRotation(val, droppedShape, droppedShape.transform.rotation, shapePos.rotation);
                }),
                ShapeDropOnObjPartAnimateTime, ShapeDropOnObjPartAnimateEase
            );
            animateDroppedShape.Track(2).AddScaleTo(droppedShape.gameObject, scaleTo,
                ShapeDropOnObjPartAnimateTime, ShapeDropOnObjPartAnimateEase, OnAnimateCorrectDropDone
            );
            animateDroppedShape.Track(3).AddSpriteFadeTo(droppedShape.Icon, 0.5f,
                ShapeDropOnObjPartAnimateTime * 0.5f, ShapeDropOnObjPartAnimateEase
            );
            animateDroppedShape.Play();
            _animations.Add(animateDroppedShape);

            shapePos.SetParent (shapePosParent, true);
            yield return new WaitForSeconds(ShapeDropOnObjPartAnimateTime);
        }

        // Also runs when there is no anchor, in which case the part completes immediately. The
        // shape is despawned a frame later, then CompleteObjectPart reports whether the whole
        // object is done. If it is, the reward follows after 2 s and the tray hides without a new
        // request.
        SpawnEffect(ShapePlaceFX, hitPart.transform.position);

        yield return new WaitForEndOfFrame ();
        DespawnShape (droppedShape);

        if (_shapeObject.CompleteObjectPart (hitPart))
        {
            Debug.LogFormat ("{0}: Completed shape object", this);
            SpawnEffect(ShapeObjectCompleteFX, _shapeObject.transform.position);
            Managers.SoundManager.PlaySound(SoundId.Shapes_Solve);
            
            StartCoroutine (DelayGiveReward (2f));

            HideCollection ();
        }
    }

    void OnAnimateCorrectDropDone ()
    {
        Managers.SoundManager.PlaySound(SoundId.Shapes_DropShapeInPlace);
    }

    void AnimateDroppedShapeRotation (float val, ShapesShape droppedShape, Quaternion startRotation, Quaternion targetRotation)
    {
        droppedShape.transform.rotation = Quaternion.Slerp (startRotation, targetRotation, val);
    }

    /// <summary>
    /// Runs only once per object, and only after the reward callback has set _givenReward;
    /// OnGiveRewardComplete calls it. It resets the request visuals with a transparent backing,
    /// which the next request fades back in. It then removes the object, starts the next one, and
    /// fades out the build view.
    /// </summary>
    public void OnCompletedShapeObject ()
    {
        if (!_completedShape && _givenReward)
        {
            _completedShape = true;
            _firstShapeObj = false;

            ShapeRequestBack.color = new Color (1f, 1f, 1f, 0f);
            ShapeRequestBG.gameObject.SetActive (true);
            ShapeRequestGrp.SetActive (true);
            ShapeObjBuildGrp.SetActive (false);

            if (_shapeObject)
            {
                if (!_shapeObject.AnimateOffScreen)
                {
                    SpawnEffect(ShapeObjRemoveFX, _shapeObject.transform.position);
                }
                Destroy (_shapeObject.gameObject);
                _shapeObject = null;
            }

            PickRandomShapeObject ();

            FadeDissolve.FadeIn = false;
            FadeDissolve.Play ();
        }
    }

    /// <summary>
    /// Walks a shuffled list of item indices and reshuffles whenever the index wraps to 0. With 3
    /// items the order might be 2, 0, 1; after the third pick the index wraps and the next call
    /// shuffles again. The editor override replaces the pick but still advances the index. Required
    /// shapes are shuffled, the tray is cleared, and the first request starts.
    /// </summary>
    void PickRandomShapeObject ()
    {
        // Pick a random random, don't repetitively pick the same one
        if (_currentShapeObjIndex == 0)
        {
            _shapeObjectOrder = new List<int> ();
            for (int i = 0; i < _shapeObjectItems.Length; i++)
                _shapeObjectOrder.Add (i);

            // Randomise the list order
            _shapeObjectOrder = _shapeObjectOrder.OrderBy (a => System.Guid.NewGuid ()).ToList ();
        }

        int rand = _shapeObjectOrder[_currentShapeObjIndex];
        _currentShapeObjIndex++;
        _currentShapeObjIndex = _currentShapeObjIndex >= _shapeObjectItems.Length ? 0 : _currentShapeObjIndex;

        if (Application.isEditor && EditorTestShape)
        {
            rand = EditorTestShapeIndex;
            rand = Mathf.Clamp (rand, 0, _shapeObjectItems.Length - 1);
        }

        var shapeObjItem = _shapeObjectItems[rand];

        _shapeObject = SpawnShapesObject (shapeObjItem);

        _shapeObjRequiredShapes = new List<ShapesType> (_shapeObject.GetRequiredShapes ());
        _shapeObjRequiredShapes = _shapeObjRequiredShapes.OrderBy (a => System.Guid.NewGuid ()).ToList ();

        Debug.LogFormat ("{0}: Picked shape object: {1}", this, shapeObjItem.Name);

        ClearCollection ();
        RequestShape ();
    }

    /// <summary>
    /// Instantiates the item's prefab under ShapeObjPos, parked at x = -100 until the build phase
    /// moves it in, and passes this location to Setup. Returns null when the prefab is missing or
    /// has no ShapesObject.
    /// </summary>
    ShapesObject SpawnShapesObject (ShapeObjectItem shapeObjItem)
    {
        ShapesObject shapeObj = null;
        if (shapeObjItem.ObjectPrefab != null)
        {
            var go = GameObject.Instantiate (shapeObjItem.ObjectPrefab);
            if (go)
            {
                shapeObj = go.GetComponent<ShapesObject> ();
                if (shapeObj)
                {
                    shapeObj.transform.SetParent (ShapeObjPos, false);
                    shapeObj.transform.localPosition = new Vector3 (-100f, 0f, 0f);
                    shapeObj.transform.localScale = Vector3.one;
                    shapeObj.Setup (this);
                }
            }
        }
        else
        {
            Debug.LogErrorFormat ("{0}: Shape object prefab not found or undefined! {1}", this, shapeObjItem.Id);
        }
        return shapeObj;
    }

    void DestroyShapesObject ()
    {
        if (_shapeObject != null)
            Destroy (_shapeObject.gameObject);
    }

    /// <summary>
    /// Places a pooled effect and hands it the effects pool; returns null for a null prefab.
    /// </summary>
    SimpleEffect SpawnEffect (SimpleEffect effectPrefab, Vector3 position)
    {
        SimpleEffect effect = null;
        if (effectPrefab != null)
        {
            var go = _effectsSpawnPool.Spawn (effectPrefab.gameObject);
            if (go)
            {
                effect = go.GetComponent<SimpleEffect> ();
                if (effect)
                {
                    effect.transform.position = position;
                    effect.Setup (_effectsSpawnPool);
                }
            }
        }
        return effect;
    }

    void DespawnEffect (SimpleEffect effect)
    {
        if (effect != null)
        {
            _effectsSpawnPool.Despawn (effect.gameObject);
        }
    }

    void DestroyAllEffects ()
    {
        if (_effectsSpawnPool != null)
        {
            _effectsSpawnPool.DestroyAll ();
        }
    }

    IEnumerator DelayGiveReward (float delay)
    {
        yield return new WaitForSeconds (delay);
        GiveReward ();
    }

    /// <summary>
    /// _givenReward is cleared before the reward is requested, so completion waits for this
    /// reward's callback.
    /// </summary>
    void GiveReward ()
    {
        _givenReward = false;
        Managers.RewardManager.AddCreativityDust (RewardSize, OnGiveRewardComplete);
    }

    /// <summary>
    /// Finishes the object here unless it has already been finished.
    /// </summary>
    void OnGiveRewardComplete (CreativityFillReturnType type)
    {
        _givenReward = true;
        if (!_completedShape)
            OnCompletedShapeObject ();
    }
    
    enum ShapesOnboardingStep
    {
        Tap,
        DragDrop
    }

    /// <summary>
    /// After the delay, checks again that the step is still pending and its target still applies,
    /// so a prompt is skipped if the player has already acted. Tap speaks the instruction plus the
    /// target's colour and shape and shows a tap gesture on it. DragDrop shows a drag gesture from
    /// the target tray shape to any object part that accepts its shape.
    /// </summary>
    private IEnumerator ShowOnboardingStep(ShapesOnboardingStep step, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        switch (step)
        {
            case ShapesOnboardingStep.Tap:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    if (_onboardingTapTarget != null && _firstShapeObj && _firstRequest)
                    {
                        var soundSequence = new List<SoundId>();
                        soundSequence.Add(SoundId.Shapes_TapThe);
                        soundSequence.Add(GetColorSound(_onboardingTapTarget.ShapeColor.Color));
                        soundSequence.Add(GetShapeSound(_onboardingTapTarget.ShapeColor.Shape));
                        
                        Managers.SoundManager.PlaySoundSequence(soundSequence);

                        Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(
                            OnboardingGesture.TAP,
                            new Vector3[] { _onboardingTapTarget.transform.position },
                            0.75f,
                            0.5f
                        ));
                    }
                }

                break;

            case ShapesOnboardingStep.DragDrop:
                if ((Application.isEditor && EditorTestOnboarding) || Managers.OnboardingManager.CheckStep(step.ToString()))
                {
                    if (_shapeCollection.Count > 0)
                    {
                        Transform targetLoc = null;
                        if (_onboardingDragTarget && _shapeObject)
                        {
                            targetLoc = _shapeObject.GetAnyShapePartPosition(_onboardingDragTarget.ShapeColor.Shape);
                        }

                        if (_onboardingDragTarget && targetLoc)
                        {
                            Managers.SoundManager.PlaySound(SoundId.Shapes_Step2_Instruction);
                            
                            Managers.OnboardingManager.Play(EnvCamera, new OnboardingGesturePrompt(
                                OnboardingGesture.DRAG,
                                new Vector3[] { _onboardingDragTarget.transform.position, targetLoc.position },
                                1.5f, 0.5f
                            ));
                        }

                    }
                }

                break;
        }
    }
}
