/*
 * Drives a UI vial that slides in or out and fills with colour. Animate slides it by AnimateAmount
 * from its first recorded position. Sliding in then refreshes the fill. SetFill adds to the
 * current level, moves the fill rect along a tween, spawns pooled fluid effects and plays a fill
 * sound whose level rises with fullness. SetFill ignores calls while a slide is running.
 */
using Red;
using UnityEngine;
using UnityEngine.UI;

public class ColorPopContainer : MonoBehaviour
{
    [HeaderAttribute("Settings:")]
    public Vector2 FillPosition;
    /// <summary>
    /// Local Y used for the empty state, separate from the 0% position above.
    /// </summary>
    public float FillEmpty;
    public float AnimateTime = 1.0f;
    public float AnimateDelayTime = 0.25f;
    public float AnimateAmount;
    public EaseType AnimateEase = EaseType.EaseInOutQuad;
    public float AnimateFillTime = 1.0f;
    public EaseType AnimateFillEase = EaseType.EaseInOutQuad;
    public bool SpawnFluid = true;

    [HeaderAttribute("References:")]
    public RectTransform RectRef;
    public RectTransform FillPosRect;
    public RectTransform FluidPos;
    public ColorPopContainerFluidFX FluidFXPrefab;
    public Image[] ColorFills;

    [EditorReadOnly]
    public Color CurrentColor;
    [EditorReadOnly]
    public float CurrentFill;

    private RedTween.Set _animContainer;
    private RedTween.Set _animFillContainer;
    private bool _animating;
    private Vector3 _startPos;
    /// <summary>
    /// Created only when SpawnFluid is on at Awake. Every use checks that flag or null first.
    /// </summary>
    private SpawnPool _fluidSpawnPool;

    public bool IsAnimating
    {
        get { return _animating; }
    }

    private void Awake()
    {
        if (SpawnFluid)
        {
            _fluidSpawnPool = new SpawnPool();
        }
    }

    private void OnDestroy()
    {
        KillAnimations();
        DestroyAllFluidFX();
    }

    private void KillAnimations()
    {
        if (_animContainer != null)
        {
            _animContainer.Kill();
            _animContainer = null;
        }
        if (_animFillContainer != null)
        {
            _animFillContainer.Kill();
            _animFillContainer = null;
        }
    }

    public void SetColor(Color color)
    {
        CurrentColor = color;
        for (int a = 0; a < ColorFills.Length; a++)
        {
            ColorFills[a].color = color;
        }
    }

    /// <summary>
    /// The percent is added to CurrentFill rather than replacing it. Calls made while the container
    /// is sliding are dropped entirely.
    /// </summary>
    public void SetFill(float percent, bool animate = true)
    {
        if (!_animating)
        {
            CurrentFill += percent;
            float range = FillPosition.y - FillPosition.x;
            // Example with FillPosition (-100, 100) and CurrentFill 0.25: range 200 gives posY
            // -50.
            float posY = FillPosition.x + (range * CurrentFill);
            Vector3 endPos = new Vector3(0f, posY, 0f);
            if (animate)
            {
                if (_animFillContainer != null)
                {
                    _animFillContainer.Kill();
                    _animFillContainer = null;
                }
                _animFillContainer = RedTween.LocalMoveTo(FillPosRect.gameObject, endPos, AnimateFillTime, AnimateFillEase, null, AnimateDelayTime);
                SpawnFluidFX();

                int soundMaxLevel = 4;
                // Maps fullness to a sound level: fill 0.25 gives 0, 0.5 gives 1, 1.0 gives 3, and
                // an empty fill clamps up from -1 to 0.
                int level = Mathf.Clamp(Mathf.RoundToInt(soundMaxLevel * CurrentFill) - 1, 0, soundMaxLevel);
                Managers.SoundManager.PlaySound(SoundId.ColorPop_Vial_Fill, level);
            }
            else
            {
                FillPosRect.localPosition = endPos;
            }
        }
    }

    private void SpawnFluidFX()
    {
        if (SpawnFluid)
        {
            // The pool may return nothing, so each step checks the result before configuring the
            // effect.
            GameObject obj = _fluidSpawnPool.Spawn(FluidFXPrefab.gameObject);
            if (obj)
            {
                ColorPopContainerFluidFX controller = obj.GetComponent<ColorPopContainerFluidFX>();
                if (controller)
                {
                    controller.transform.SetParent(FluidPos, false);
                    controller.transform.localPosition = Vector3.zero;
                    controller.SetColor(CurrentColor);
                    // The pool is handed to the effect, which lets it return itself.
                    controller.Setup(_fluidSpawnPool);
                }
            }
        }
    }

    private void DestroyAllFluidFX()
    {
        if (_fluidSpawnPool != null)
        {
            _fluidSpawnPool.DestroyAll();
        }
    }

    /// <summary>
    /// Resets the level and removes any fluid effects. This runs even while the container is
    /// sliding, unlike SetFill.
    /// </summary>
    public void SetEmpty(bool animate = false, float delay = 0f)
    {
        CurrentFill = 0f;
        Vector3 endPos = new Vector3(0f, FillEmpty, 0f);
        DestroyAllFluidFX();
        if (animate)
        {
            RedTween.LocalMoveTo(FillPosRect.gameObject, endPos, AnimateFillTime, AnimateFillEase, null, delay);
            SpawnFluidFX();
        }
        else
        {
            FillPosRect.localPosition = endPos;
        }
    }

    public void Animate(bool animateIn, float delay = 0f)
    {
        _animating = true;
        // The start position is captured lazily on the first slide. A layout exactly at the origin
        // would be captured again on later calls.
        if (_startPos == Vector3.zero)
        {
            _startPos = RectRef.localPosition;
        }
        Vector3 endPos = _startPos;
        if (animateIn)
        {
            // In and out both offset from the same start, so in ends at start + AnimateAmount and
            // out at start - AnimateAmount.
            endPos.x += AnimateAmount;
            _animContainer = RedTween.LocalMoveTo(gameObject, endPos, AnimateTime, AnimateEase, delegate { OnAnimatedIn(); }, delay);
            Managers.SoundManager.PlaySound(SoundId.ColorPop_Vial_Appear);
        }
        else
        {
            endPos.x += -AnimateAmount;
            _animContainer = RedTween.LocalMoveTo(gameObject, endPos, AnimateTime, AnimateEase, delegate { OnAnimatedOut(); }, delay);
        }
    }

    private void OnAnimatedIn()
    {
        _animating = false;
        // Adding zero re-applies the current level with animation, fluid and sound once the vial
        // is in place.
        SetFill(0f);
    }

    private void OnAnimatedOut()
    {
        _animating = false;
        SetEmpty();
        DestroyAllFluidFX();
    }

    /// <summary>
    /// Keeps CurrentFill and snaps the fill rect to it with no tween, sound or fluid, unless a
    /// slide is running.
    /// </summary>
    public void Reset()
    {
        SetFill(0f, false);
        DestroyAllFluidFX();
    }
}
