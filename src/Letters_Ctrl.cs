/*
 * Drives the letter-drawing dialog's colour picker. Setup stores the location and spawns one spray
 * bottle per supplied colour, plus a final white rainbow bottle, under the SprayBottles container.
 * Picking a bottle, by click or through SelectBottle, sends its colour and rainbow flag to the
 * location and moves the selected state onto that bottle. The bottle tray and the next-letter
 * button slide in and out with tweens measured from positions captured in Load, so Load must run
 * before any show or hide call. Unload kills both tweens.
 */
using UnityEngine;
using UnityEngine.UI;

public class Letters_Ctrl : DialogController
{
    [Header("References:")]
    public CanvasGroup          DialogGrp;
    public Button               NextLetterButton;
    public LettersSprayBottle   SprayBottlePrefab;
    public RectTransform        SprayBottles;
    public GameObject           DrawBlockers;
    public UIFadeDissolve       TransitionBG;

    /// <summary>
    /// Receives brush colour and next-letter requests; it is null until Setup, and while null those
    /// calls are skipped.
    /// </summary>
    private LettersLocation         _location;
    private Red.RedTween.Set        _animateBottles;
    private Red.RedTween.Set        _animateNextButton;
    /// <summary>
    /// Last requested state of the next button, which ToggleNextButton uses to ignore repeat
    /// requests.
    /// </summary>
    private bool                    _nextButtonShown;

    private System.Collections.Generic.List<LettersSprayBottle> _sprayBottles = new System.Collections.Generic.List<LettersSprayBottle>();
    /// <summary>
    /// Resting local positions captured in Load. Every show and hide target is computed from these
    /// rather than from the current position, so repeated toggles do not drift.
    /// </summary>
    private Vector3 _bottlesStartPos = Vector3.zero;
    private Vector3 _nextButtonStartPos = Vector3.zero;

    /*****************************************************************
    * BaseDialogController methods:
    *****************************************************************/

    protected override bool OnInitialize()
    {
        Load();
        return true;
    }

    protected override void OnTerminate()
    {
        Unload();
    }

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }

    /*****************************************************************
    * Setup methods:
    *****************************************************************/

    void Load()
    {
        _bottlesStartPos = SprayBottles.transform.localPosition;
        _nextButtonStartPos = NextLetterButton.transform.localPosition;
        // Snaps the button to hidden. Instant is needed to get past the same-state check, because
        // _nextButtonShown already starts false.
        ToggleNextButton(false, true);
    }

    void Unload()
    {
        StopAnimatingBottles();
        StopAnimatingNextButton();
    }

    public void Setup(LettersLocation location, Color[] colors)
    {
        _location = location;
        SpawnSprayBottles(colors);
    }

    /*****************************************************************
    * Common methods:
    *****************************************************************/

    public void NextLetter()
    {
        if (_location)
        {
            _location.NextDrawLetter();
        }
    }

    public void PlayTransition(bool fadeIn = true)
    {
        // The dialog group is forced fully visible so the transition can be seen; FadeIn sets the
        // direction the background plays in.
        DialogGrp.alpha = 1f;
        TransitionBG.gameObject.SetActive(true);
        TransitionBG.FadeIn = fadeIn;
        TransitionBG.Play();
    }

    /*****************************************************************
    * Spray bottle methods:
    *****************************************************************/

    void SpawnSprayBottles(Color[] colors)
    {
        // Removes bottles left from an earlier Setup and snaps the tray to its hidden position
        // before refilling it.
        DestroySprayBottles();
        ShowHideBottles(false, true);

        for (int i = 0; i < colors.Length; ++i)
        {
            _sprayBottles.Add(SpawnSprayBottle(colors[i]));
        }
        
        // The rainbow bottle is always added last and carries white as its colour. SelectBottle
        // finds it by IsRainbow, not by colour.
        _sprayBottles.Add(SpawnSprayBottle(Color.white, true));
    }

    LettersSprayBottle SpawnSprayBottle(Color color, bool isRainbow = false)
    {
        // A null instance is still returned and added to the list; every list loop skips null
        // entries.
        LettersSprayBottle bottle = Instantiate(SprayBottlePrefab);
        if (bottle)
        {
            bottle.transform.SetParent(SprayBottles, false);
            bottle.SetColor(color, isRainbow);
            bottle.OnSelect += OnSelectSprayBottle;
        }

        return bottle;
    }

    public void SelectBottle(Color color, bool isRainbow = false)
    {
        for (int i = 0; i < _sprayBottles.Count; ++i)
        {
            if (_sprayBottles[i])
            {
                // Colour lookups use ColorUtils.CompareColors and take the first match. If nothing
                // matches, no bottle is selected.
                if (!isRainbow)
                {
                    if (ColorUtils.CompareColors(color, _sprayBottles[i].SprayColor))
                    {
                        OnSelectSprayBottle(_sprayBottles[i]);
                        break;
                    }
                }
                else
                {
                    if (_sprayBottles[i].IsRainbow)
                    {
                        OnSelectSprayBottle(_sprayBottles[i]);
                        break;
                    }
                }
            }
        }
    }

    void OnSelectSprayBottle(LettersSprayBottle bottle)
    {
        if (_location)
        {
            // The location gets the new colour before the visual selection changes.
            _location.SetBrushColor(bottle.SprayColor, bottle.IsRainbow);
        }

        DeselectSprayBottles();
        bottle.Select();
    }

    void DeselectSprayBottles()
    {
        for (int i = 0; i < _sprayBottles.Count; ++i)
        {
            if (_sprayBottles[i])
            {
                // Stops at the first selected bottle found, which is enough because
                // OnSelectSprayBottle only ever selects one bottle at a time.
                if (_sprayBottles[i].IsSelected)
                {
                    _sprayBottles[i].Deselect();
                    break;
                }
            }
        }
    }

    void DestroySprayBottles()
    {
        for (int i = 0; i < _sprayBottles.Count; ++i)
        {
            if (_sprayBottles[i])
            {
                // The handler is removed before the bottle is destroyed, so no subscription to a
                // destroyed bottle remains.
                _sprayBottles[i].OnSelect -= OnSelectSprayBottle;
                Destroy(_sprayBottles[i].gameObject);
            }
        }

        _sprayBottles.Clear();
    }

    public void ShowHideBottles(bool show, bool instant = false)
    {
        StopAnimatingBottles();
        Vector3 pos = _bottlesStartPos;
        // Hidden means 350 units below the start position. The move takes 1 second, or 0 seconds
        // when instant.
        if (!show) { pos.y -= 350f; }
        _animateBottles = Red.RedTween.LocalMoveTo(SprayBottles.gameObject, pos, (instant) ? 0f : 1f, Red.EaseType.EaseInOutBack);
    }

    void StopAnimatingBottles()
    {
        if (_animateBottles != null)
        {
            _animateBottles.Kill();
            _animateBottles = null;
        }
    }

    /*****************************************************************
    * Next button methods:
    *****************************************************************/

    public void ToggleNextButton(bool show, bool instant = false)
    {
        // A request for the current state is ignored, unless it is instant, which always
        // re-applies the state.
        if (_nextButtonShown == show && !instant)
        {
            return;
        }

        _nextButtonShown = show;
        NextLetterButton.interactable = show;
        StopAnimatingNextButton();
        Vector3 pos = _nextButtonStartPos;
        Vector3 hidePos = _nextButtonStartPos;
        hidePos.x += 300f;
        // The button is first placed at the opposite end, so showing slides it in from 300 units
        // to the right and hiding slides it out to there. It stays active the whole time and is
        // only made non-interactable while hidden.
        NextLetterButton.transform.localPosition = (show) ? hidePos : pos;
        NextLetterButton.gameObject.SetActive(true);
        _animateNextButton = Red.RedTween.LocalMoveTo(NextLetterButton.gameObject, (show) ? pos : hidePos, (instant) ? 0f : 0.35f, Red.EaseType.EaseInOutQuad);

        if (show)
        {
            // Plays on every show, including instant ones.
            Managers.SoundManager.PlaySound(SoundId.Letters_Spray_ContinueButtonAppear);
        }
    }

    void StopAnimatingNextButton()
    {
        if (_animateNextButton != null)
        {
            _animateNextButton.Kill();
            _animateNextButton = null;
        }
    }
}
