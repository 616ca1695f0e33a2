/*
 * Drives a mixing tank. It keeps the last ColorSteps color kinds added and their colors, averages
 * them into CurrentColor, and eases the fill sprites toward that color in Update. Adding a color
 * runs AddColorKind (a matrix lookup for combinations), AddMixColor, GetMixColor and SetColor,
 * then spawns a pooled swirl effect. Lid, drain and shake calls switch visuals and report back to
 * the MoldMakerLocation given to Setup. Every tween set the tank starts is stored in _animations
 * so OnDestroy can kill it.
 */
using UnityEngine;
using Spine.Unity;
using Red;
using System.Collections;
using System.Collections.Generic;

public class MoldMakerTank : MonoBehaviour
{
    [Header("Tank Settings:")]
    public float AnimateLidYAmount = -10f;
    public float AnimateLidTime = 1f;
    public EaseType AnimateLidEase = EaseType.EaseInOutBack;
    public float AnimateLidDelay;
    public float AnimateContainerTime = 1f;
    public EaseType AnimateContainerEase;

    [Header("Color Settings:")]
    public MoldMakerColorKind DefaultColorKind = MoldMakerColorKind.WHITE;
    public MoldMakerTankColorMatrix[] ColorMatrix;
    [Range(2, 6)]
    public int ColorSteps = 4;
    public float AnimateColorTime = 1f;

    [Header("Modifier Settings:")]
    public int ModifierSpriteOrder  = 10;
    public float ModifierScale = 1f;
    public float ModifierAnimateYAmount = -3f;
    public Vector2 ModifierAnimateRotate = new Vector2(-20f, 20f);
    public float ModifierAnimateTime = 2.5f;
    public EaseType ModifierAnimateEase;
    public MoldMakerTankRippleFX TankRippleFXPrefab;
    public float TankRippleFXFadeOutTime = 2.5f;

    [Header("References:")]
    public Collider ColliderRef;
    public SpriteRenderer Fill;
    public SpriteRenderer FillTop;
    public SpriteRenderer FillSurface;
    public Animator FillAnimator;
    public SpriteMask MaskOpened;
    public SpriteMask MaskClosed;
    public SpriteRenderer MaskClosedStencil;
    public GameObject Lid;
    public Transform ModifiersPos;
    public Transform Container;
    public Transform Shadow;
    public Animator ShakeFillAnimator;
    public SkeletonAnimator ShakeFillSpine;
    public Collider SprayCollider;
    public ParticleSystem TankBubblesFX;
    public MoldMakerTankSwirlsFX TankSwirlsFXPrefab;
    public Transform TankSwirlsFXPos;

    [EditorReadOnly]
    public Color CurrentColor;
    [EditorReadOnly]
    public bool IsDragging;
    [EditorReadOnly]
    public MoldMakerColorKind[] DisplayColorKinds;
    [EditorReadOnly]
    public Color[] DisplayColors;

    private MoldMakerLocation _location;
    private List<MoldMakerColorKind> _colorKinds;
    private List<Color> _colors;
    /// <summary>
    /// Holds every tween set started by the container reset, the lid close and the modifier drop.
    /// Sets leave this list only in KillAnimations.
    /// </summary>
    private List<RedTween.Set> _animations = new List<RedTween.Set>();
    private Vector3 _lidClosedPos = Vector3.zero;
    private Vector3 _containerStartPos = Vector3.zero;
    private float _shadowXOffset;
    /// <summary>
    /// Easing state for the fill color. _lerpColor is the color shown now, and _animateColorPerc is
    /// the lerp fraction that grows each frame.
    /// </summary>
    private bool _animatingColor;
    private float _animateColorPerc;
    private Color _lerpColor = Color.white;
    private MoldMakerModifierTankFX _modifierTankFX;
    private SpawnPool _tankRippleFXSpawnPool;
    private SpawnPool _tankSwirlFXSpawnPool;
    private bool _shaking;
    
    // Use this for initialization
    void Start()
	{
        // Both lists get ColorSteps as their capacity here. Trimming in AddMixColor and
        // AddToColorKindArray reads ColorSteps on each call instead.
        DisplayColorKinds = new MoldMakerColorKind[ColorSteps];
        DisplayColors = new Color[ColorSteps];

        _colorKinds = new List<MoldMakerColorKind>(ColorSteps);
        _colors = new List<Color>(ColorSteps);
        // The closed lid position, the container's rest position and the shadow's x offset are
        // captured once here. CloseLid, ResetContainerPosition and the drag shadow in Update all
        // build on these values.
        _lidClosedPos = Lid.transform.localPosition;
        _containerStartPos = Container.localPosition;
        _shadowXOffset = Shadow.localPosition.x;

        _tankRippleFXSpawnPool = new SpawnPool();
        _tankSwirlFXSpawnPool = new SpawnPool();

        // Reset seeds the history with DefaultColorKind, so the tank starts with one color in it.
        Reset();
    }

    public void Setup(MoldMakerLocation location)
    {
        _location = location;
    }

    /// <summary>
    /// Tweens are killed before the FX are despawned and both pools destroyed. The pools are null
    /// if Start never ran.
    /// </summary>
    void OnDestroy()
    {
        KillAnimations();

        if (_modifierTankFX != null)
            _modifierTankFX.Despawn();
        
        if (_tankRippleFXSpawnPool != null)
            _tankRippleFXSpawnPool.DestroyAll();

        if (_tankSwirlFXSpawnPool != null)
            _tankSwirlFXSpawnPool.DestroyAll();
    }

    /// <summary>
    /// Kills every stored set, nulls its slot and then empties the list.
    /// </summary>
    void KillAnimations()
    {
        if (_animations != null && _animations.Count > 0)
        {
            for (int i = 0; i < _animations.Count; i++)
            {
                _animations[i].Kill();
                _animations[i] = null;
            }

            _animations.Clear();
        }
    }

    void SetMask(bool isOpened)
    {
        MaskOpened.gameObject.SetActive(isOpened);
        MaskClosed.gameObject.SetActive(!isOpened);
        MaskClosedStencil.gameObject.SetActive(!isOpened);
    }

    /// <summary>
    /// Rotation snaps to identity at once. Position either tweens back over AnimateContainerTime
    /// and plays the drop sound on arrival, or snaps. In both cases the shadow x returns to its
    /// offset immediately, even while the container is still moving.
    /// </summary>
    public void ResetContainerPosition(bool animate = true)        
    {
        Container.localRotation = Quaternion.identity;

        if (animate)
        {
            RedTween.Set set = RedTween.LocalMoveTo(Container.gameObject, _containerStartPos, AnimateContainerTime, AnimateContainerEase, OnResetContainerPositionDone);
            _animations.Add(set);
        }
        else
        {
            Container.localPosition = _containerStartPos;
        }

        Vector3 shadowPos = Shadow.localPosition;
        shadowPos.x = _shadowXOffset;
        Shadow.localPosition = shadowPos;
    }

    void OnResetContainerPositionDone()
    {
        Managers.SoundManager.PlaySound(SoundId.General_ObjectDrop);
    }

    void Update()
    {
        // While dragging, the shadow follows the container horizontally. For example, with
        // _shadowXOffset 0.5 and container x 2, the shadow sits at x 2.5.
        if (IsDragging)
        {
            Vector3 shadowPos = Shadow.localPosition;
            shadowPos.x = _shadowXOffset + Container.localPosition.x;
            Shadow.localPosition = shadowPos;
        }

        // Each frame moves the fill toward CurrentColor by the fraction _animateColorPerc of the
        // remaining gap. That fraction grows by deltaTime × AnimateColorTime, so AnimateColorTime
        // acts as a rate: at 1 the easing stops after about a second, at 2 after about half a
        // second. The first frame after SetColor uses 0 and changes nothing.
        if (_animatingColor)
        {
            _lerpColor = Color.Lerp(_lerpColor, CurrentColor, _animateColorPerc);
            _lerpColor.a = 1f;
            _animateColorPerc += Time.deltaTime * AnimateColorTime;
            _animateColorPerc = Mathf.Clamp(_animateColorPerc, 0f, 1f);
            // Only Fill and FillTop are tinted here; FillSurface keeps its own color.
            FillTop.color = Fill.color = _lerpColor;
            if (_animateColorPerc >= 1f)
                _animatingColor = false;
        }
    }

    /// <summary>
    /// Clears both histories and re-adds the default kind, which also restarts color easing and
    /// spawns a swirl. It then clears the Drain flag and leaves shake mode.
    /// </summary>
    public void Reset()
    {
        ClearMixColor();
        AddColor(DefaultColorKind);

        FillAnimator.SetBool("Drain", false);

        OnStopShake();
    }

    /// <summary>
    /// Only sets the animator flag. The tank learns the drain has finished when OnDrainDone is
    /// called, and that call forwards to the location.
    /// </summary>
    public void Drain()
    {
        FillAnimator.SetBool("Drain", true);
        OnStopShake();
    }

    public void OnDrainDone()
    {
        _location.OnTankDrainDone();
    }

    public void OnStartShake()
    {
        // The _shaking flag turns repeated start calls into no-ops. The modifier FX is cleared and
        // the fill swapped only on the first call.
        if (!_shaking)
        {
            _shaking = true;

            ClearModifier();
            // The static fill is hidden while the shake animator shows its own fill, until
            // OnStopShake shows it again.
            Fill.enabled = FillSurface.enabled = FillTop.enabled = false;
            ShakeFillAnimator.SetBool("Shaking", true);
        }
    }

    public void OnStopShake()
    {
        if (_shaking)
        {
            _shaking = false;

            Fill.enabled = FillSurface.enabled = FillTop.enabled = true;
            ShakeFillAnimator.SetBool("Shaking", false);
        }
    }

    /// <summary>
    /// The collider stays off while the lid tweens. The lid starts at its closed position shifted
    /// by AnimateLidYAmount on y (−10 by default) and moves back after AnimateLidDelay. The closed
    /// mask switches on at once, before the lid arrives.
    /// </summary>
    public void CloseLid()
    {
		ColliderRef.enabled = false;

        Lid.transform.localPosition = _lidClosedPos + new Vector3(0f, AnimateLidYAmount, 0f);
        RedTween.Set set = RedTween.LocalMoveTo(Lid, _lidClosedPos, AnimateLidTime, AnimateLidEase, OnCloseLidDone, AnimateLidDelay);
        _animations.Add(set);
        Lid.SetActive(true);

        SetMask(false);        
    }

    /// <summary>
    /// Turns the collider back on that CloseLid turned off, then reports to the location, so Setup
    /// must have run by this point.
    /// </summary>
    void OnCloseLidDone()
    {
		ColliderRef.enabled = true;

        _location.OnShakeCloseLidDone();
    }

    /// <summary>
    /// Hides the lid with no tween. The lid goes back to its closed position so the next CloseLid
    /// offsets from the correct base.
    /// </summary>
    public void OpenLid()
    {     
        Lid.SetActive(false);
        Lid.transform.localPosition = _lidClosedPos;
        
        SetMask(true);
    }

    /// <summary>
    /// The combined or primary color is passed to ShiftColor with factor 1.1 when CompareColors
    /// matches it to black, and 0.9 otherwise. It is then pushed to the front of the history, and
    /// the whole history is averaged into the new target.
    /// </summary>
    public void AddColor(MoldMakerColorKind colorKind)
    {
        //Add color kind
        Color newColor = AddColorKind(colorKind);

        float boost = 0.1f;

        if (ColorUtils.CompareColors(newColor, Color.black, false))       
            newColor = ColorUtils.ShiftColor(newColor, 1f + boost);
        else       
            newColor = ColorUtils.ShiftColor(newColor, 1f - boost);

        AddMixColor(newColor);

        // Set current Color

        CurrentColor = GetMixColor();
        SetColor(CurrentColor);

        // The swirl uses the primary color of the kind just added, not the mix, so a matched
        // combination still swirls in that single kind's color.
        SpawnTankSwirlFX(GetPrimaryColor(colorKind));

        // Update display of last color added
        UpdateDisplayColors();

    }

    /// <summary>
    /// Sets a new target and restarts easing from the current _lerpColor, so a call made mid-easing
    /// continues from wherever the fill is. The shake spine skeleton is tinted at once, with no
    /// easing.
    /// </summary>
    public void SetColor(Color color)
    {
        CurrentColor = color;
        CurrentColor.a = 1f;
        _animatingColor = true;
        _animateColorPerc = 0f;

        ShakeFillSpine.Skeleton.SetColor(CurrentColor);
    }

    /// <summary>
    /// The newest color goes to index 0, and the last one is removed once the count exceeds
    /// ColorSteps. For example, with ColorSteps 4, adding a, b, c, d and then e leaves e, d, c, b.
    /// </summary>
    void AddMixColor(Color color)
    {
        _colors.Insert(0, color);
        if (_colors.Count > ColorSteps)
            _colors.RemoveAt(_colors.Count - 1);
    }

    /// <summary>
    /// Keeps the same newest-first history for kinds, capped at ColorSteps. Duplicate kinds are
    /// stored as separate entries.
    /// </summary>
    void AddToColorKindArray(MoldMakerColorKind colorKind)
    {
        _colorKinds.Insert(0, colorKind);
        if (_colorKinds.Count > ColorSteps)
            _colorKinds.RemoveAt(_colorKinds.Count - 1);
    }

    /// <summary>
    /// The null checks allow this to run before Start has created the lists.
    /// </summary>
    void ClearMixColor()
    {
        if (_colorKinds != null)
            _colorKinds.Clear();

        if (_colors != null)
            _colors.Clear();
    }

    /// <summary>
    /// Averages the history channel by channel, starting from black (0,0,0,1). Red (1,0,0,1) and
    /// blue (0,0,1,1) sum with it to (1,0,1,3) and divide to (0.5,0,0.5,1.5); SetColor then forces
    /// alpha to 1. The only caller, AddColor, runs this right after an insert, so the count is at
    /// least 1 there.
    /// </summary>
    Color GetMixColor()
    {
        Color finalColor = Color.black;

        for (int i = 0; i < _colors.Count; i++)
        {
            Color col = _colors[i];
            finalColor += col;            
        }

        finalColor /= _colors.Count;

        return finalColor;
    }

    /// <summary>
    /// Records the kind first. It then returns the first ColorMatrix entry with two or more kinds
    /// whose kinds all appear somewhere in the current history, regardless of their order there.
    /// For example, an entry listing A and B matches the history B, C, A, but stops matching once A
    /// has been pushed out by newer kinds. With no match it falls back to the single-kind entry.
    /// </summary>
    Color AddColorKind(MoldMakerColorKind colorKind)
    {
        AddToColorKindArray(colorKind);

        int count = 0;
        for (int i = 0; i < ColorMatrix.Length; i++)
        {
            if(ColorMatrix[i].ColorKinds.Length > 1)
            {
                count = 0;
                for (int j = 0; j < ColorMatrix[i].ColorKinds.Length; j++)
                {
                    if (_colorKinds.Contains(ColorMatrix[i].ColorKinds[j]))
                        count++;
                }

                if (count == ColorMatrix[i].ColorKinds.Length)
                    return ColorMatrix[i].Color;
            }
        }

        return GetPrimaryColor(colorKind);
    }

    /// <summary>
    /// Finds the entry that lists exactly this one kind, or returns white if there is none.
    /// </summary>
    Color GetPrimaryColor(MoldMakerColorKind colorKind)
    {
        for (int i = 0; i < ColorMatrix.Length; i++)
        {
            if (ColorMatrix[i].ColorKinds.Length == 1 && ColorMatrix[i].ColorKinds[0] == colorKind)
                return ColorMatrix[i].Color;
        }

        return Color.white;
    }
    /// <summary>
    /// ToArray makes fresh copies for the read-only inspector fields, so editing those arrays
    /// doesn't change the histories.
    /// </summary>
    void UpdateDisplayColors()
    {
        DisplayColorKinds = _colorKinds.ToArray();
        DisplayColors = _colors.ToArray();
    }

    /// <summary>
    /// Reparents the modifier while keeping its world position. Track 0 moves it to ModifiersPos's
    /// origin in 0.25 s, then sinks it by ModifierAnimateYAmount. Track 1 tilts it to one of the
    /// two ModifierAnimateRotate z angles, picked with a 50% chance. The sorting group is disabled
    /// and the mask enabled until OnAnimateModifierDone reverses both.
    /// </summary>
    public void OnDropModifier(MoldMakerModifier modifier)
    {
        modifier.OnDroppedInTank();
        modifier.transform.SetParent(ModifiersPos, true);
        modifier.transform.localRotation = Quaternion.identity;

        modifier.SetSpriteOrder(ModifierSpriteOrder);
        modifier.SetScale(ModifierScale);

        if (modifier.SortingGrp)
            modifier.SortingGrp.enabled = false;

        modifier.ToggleMask(true);

        RedTween.Set set = RedTween.CreateSet("AnimateModifier", () => { OnAnimateModifierDone(modifier); });
        _animations.Add(set);
        set.Track(0, true).AddLocalMoveTo(modifier.gameObject, Vector3.zero, 0.25f, EaseType.EaseOutQuad);
        set.Track(0, true).AddLocalMoveBy(modifier.gameObject, new Vector3(0f, ModifierAnimateYAmount, 0f), ModifierAnimateTime, ModifierAnimateEase);
        set.Track(1, true).AddRotateTo(modifier.gameObject, new Vector3(0f, 0f, MathUtils.RandomChance(50) ? ModifierAnimateRotate.x : ModifierAnimateRotate.y), ModifierAnimateTime, ModifierAnimateEase);
        set.Play();

        // The previous modifier's FX is faded out before _modifierTankFX is overwritten below.
        ClearModifier();

        // spawn modifier tank fx
        if (modifier.ModifierItem.TankFXPrefab != null)
        {
            // This FX is created with Instantiate rather than taken from a pool, and is parented
            // under Fill with its world position kept.
            GameObject fx = GameObject.Instantiate(modifier.ModifierItem.TankFXPrefab);
            if (fx != null)
            {
                _modifierTankFX = fx.GetComponent<MoldMakerModifierTankFX>();
                if (_modifierTankFX != null)
                {
                    _modifierTankFX.transform.SetParent(Fill.transform, true);
                    _modifierTankFX.SetColor(CurrentColor);
                    _modifierTankFX.Setup(null);
                }
            }
        }

        //spawn tank ripple fx
        SpawnTankRippleFX(CurrentColor);

    }

    void OnAnimateModifierDone(MoldMakerModifier modifier)
    {
        // The modifier may have been destroyed while its tween ran, and Unity's object null check
        // skips it in that case.
        if (modifier)
        {
            if (modifier.SortingGrp)
                modifier.SortingGrp.enabled = true;

            modifier.ToggleMask(false);
            modifier.OnDroppedOnBelt();
        }
    }

    /// <summary>
    /// Fades the current FX out by default; passing false despawns it at once instead.
    /// </summary>
    public void ClearModifier(bool fadeout = true)
    {
        if (_modifierTankFX != null)
        {
            if (fadeout)
                _modifierTankFX.FadeOut(true);
            else
                _modifierTankFX.Despawn();
        }
    }

    /// <summary>
    /// Ripples come from this tank's own pool, which they receive in Setup. They are parented under
    /// Fill with their world position kept and tinted with the color passed in.
    /// </summary>
    public void SpawnTankRippleFX(Color color)
    {
        GameObject fx = _tankRippleFXSpawnPool.Spawn(TankRippleFXPrefab.gameObject);
        if (fx)
        {
            MoldMakerTankRippleFX rippleFX = fx.GetComponent<MoldMakerTankRippleFX>();
            if (rippleFX)
            {
                rippleFX.transform.SetParent(Fill.transform, true);
                rippleFX.SetColor(color);                
                rippleFX.Setup(_tankRippleFXSpawnPool);
            }
        }
    }

    void SpawnTankSwirlFX(Color color)
    {
        // Unlike ripples, swirls are placed at TankSwirlsFXPos's local origin with unit scale.
        // Each one receives the tank's bubble system so it can drive that system's forces. The
        // shake sound follows 0.25 s later.
        GameObject fx = _tankSwirlFXSpawnPool.Spawn(TankSwirlsFXPrefab.gameObject);
        if (fx)
        {
            MoldMakerTankSwirlsFX swirlFX = fx.GetComponent<MoldMakerTankSwirlsFX>();
            if (swirlFX)
            {
                swirlFX.transform.SetParent(TankSwirlsFXPos, false);
                swirlFX.transform.localPosition = Vector3.zero;
                swirlFX.transform.localScale = Vector3.one;
                swirlFX.TankBubblesFX = TankBubblesFX;

                swirlFX.SetColor(color);
                swirlFX.Setup(_tankSwirlFXSpawnPool);

                StartCoroutine(DelaySFX(SoundId.MoldMaker_Shake, 0.25f));
            }
        }
    }

    /// <summary>
    /// SoundManager is checked after the wait because it may be gone by then.
    /// </summary>
    IEnumerator DelaySFX(SoundId sfx, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (Managers.SoundManager)
            Managers.SoundManager.PlaySound(sfx);
    }
}
