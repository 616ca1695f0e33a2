/*
 * Runs the reward meter dialog: a bar whose width tracks the reward manager's fill percent, a
 * chest that drops in and squashes, sparkles sized to the fill, and rainbow tiles that scroll each
 * frame while the dialog is active. FillMeter clamps a gain and fires a burst, then timers animate
 * the bar, and MeterFillComplete commits the new fill. GiveReward squashes the chest, opens the
 * reward dialog and hides the meter. Reset drains the bar back to the stored fill and then removes
 * the reward dialog. Tweens carry the tags "chest" and "meterFill" so that exit and terminate can
 * kill them as groups.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Red;

public class RewardFill_Ctrl : DialogController
{
    //DESIGN VARIABLES
    public RectTransform Container;

    public Animator     ChestAnim;
    public ParticleSystem Sparkles;

    public RectTransform        Fill;
    public Image                FillShadow;

    public Transform ChestContainer;
    public Transform ChestRot;

    public List<RectTransform> Rainbows = new List<RectTransform>();
    public bool     ScrollLeft;
    public float    ScrollSpeed = 6;

    public GameObject CreativityParticles;
    public RectTransform GlowTip;

    public RainbowBurst Burst;
    
    public GameObject InputBlock;

    public Button   TapMeter;

    public float        TimeBeforeFillingMeter;
    public float        TimeBeforeRemovingSparkles;
    
    //PRIVATE
    private bool    _active = false;

    /// <summary>
    /// Tile spacing is each rainbow's width less 4, so neighbouring tiles overlap by 4 units.
    /// </summary>
    private float   _rainbowWidth;
    /// <summary>
    /// Bar width in units is RoundToInt(SIZE * percent); for example, 0.25 gives 160.
    /// </summary>
    private int     _currentFill;
    private float   _percentFill;
    private Color   _shadowColor;

    /// <summary>
    /// This is the running fill or drain tween, kept so OnExit can force it to its end.
    /// </summary>
    private RedTween.Set     _fillAnim;
    private RedTween.Set     _chestAnim;

    /// <summary>
    /// The world position the chest drops to in OnEnter, captured in OnInitialize before the chest
    /// is lifted 200 units.
    /// </summary>
    private Vector3 _chestDest1;

    /// <summary>
    /// The units the current FillMeter call adds, clamped so that the sum with _currentFill stays
    /// within SIZE.
    /// </summary>
    private int      _amountToFill;

    private RectTransform   _rect;
    private Camera          _cam;

    private bool       _isActivityMap;
    

    /// <summary>
    /// The width of a full bar; fill widths, the sparkle radius (30 at a full bar) and FillMeter's
    /// clamp are all scaled against it.
    /// </summary>
    const int SIZE = 640;

    //OVERRIDES
    protected override void OnEnter()
    {
        Debug.Log("Enter Reward Fill Dialog");
        
        ReInit();
        
        Container.anchoredPosition = new Vector2(0, 250);
        SlideDown(Container.gameObject, 250, .5f, () => { Entered(); });
        Managers.SoundManager.PlaySound(SoundId.TreasureChest_MeterOpen);

        // The chest falls to its captured position in 0.35 s while track 1 waits 0.32 s and then
        // squashes and stretches the rotated child, so the bounce starts just before landing.
        _chestAnim = RedTween.CreateSet("chest");
        _chestAnim.Track(0).AddMoveTo(ChestContainer.gameObject, _chestDest1, .35f, EaseType.EaseInCubic);
        _chestAnim.Track(1).AddWait(.32f);
        _chestAnim.Track(1).AddScaleTo(ChestRot.gameObject, new Vector3(1.2f,.6f,1.2f), .2f, EaseType.EaseOutQuad);
        _chestAnim.Track(1).AddScaleTo(ChestRot.gameObject, new Vector3(.95f,1.2f,.95f), .15f, EaseType.EaseInOutQuad);
        _chestAnim.Track(1).AddScaleTo(ChestRot.gameObject, Vector3.one, .1f, EaseType.EaseInOutQuad);
        _chestAnim.Play();

        // The tap button only shows when the dialog opens over the activity map, and OnTapMeter
        // checks the same flag.
        _isActivityMap = Managers.LocationManager.CurrentLocationName.Equals("ActivityMap");
        TapMeter.gameObject.SetActive(_isActivityMap);
    }

    protected override void OnExit()
    {
        // A fill or drain that is still running is ended, and the reference is dropped, before the
        // dialog slides out.
        if (_fillAnim != null)
        {
            _fillAnim.ForceEnd();
            _fillAnim = null;
        }

        // _active stays true, which keeps the rainbows scrolling, until the slide-up finishes.
        SlideUp(Container.gameObject, 250, .5f, () => { _active = false; Exited(); });

        // The entry chest tweens are killed before the "chest" tag is reused for the lift, which
        // moves the chest 250 units up alongside the container.
        RedTween.KillTweensWithTag("chest");

        _chestAnim = RedTween.CreateSet("chest");
        _chestAnim.Track(1).AddLocalMoveBy(ChestContainer.gameObject, new Vector3(0, 250, 0), .5f, EaseType.EaseOutQuad);
        _chestAnim.Play();
    }

    protected override bool OnInitialize()
    {
        ScrollSpeed = 6;
        
        InputBlock.SetActive(false);

        GlowTip.gameObject.SetActive(false);
        CreativityParticles.SetActive(false);

        // The resting position is captured first, then the chest is lifted 200 units so OnEnter
        // can drop it back.
        _chestDest1 = ChestContainer.position;
        ChestContainer.localPosition += new Vector3(0, 200, 0);

        // The container starts 250 units up, matching the slide-down distance in OnEnter.
        MoveBy(Container.gameObject, new Vector3(0, 250, 0));

        _percentFill = Managers.RewardManager.PercentFill; 
        _currentFill = Mathf.RoundToInt(SIZE * _percentFill);

        _rect = gameObject.GetComponent<RectTransform>();

        CanvasControl canvas = Managers.DialogManager.GetCanvasControl(Canvas);
        if (canvas != null)
        {
            _cam = canvas.MyCanvas.worldCamera;
            
        }

        Fill.sizeDelta = new Vector2(_currentFill, 0f);

        var pss = Sparkles.shape;
        var pse = Sparkles.emission;

        // The sparkle radius is the fill's share of 30, and emission is twice the radius: a
        // 160-unit fill gives radius 7.5, shape offset 7.5 and 15 particles per second.
        float rad = (_currentFill / (float)SIZE) * 30f;
        pss.radius = rad;
        pss.position = new Vector3(rad, 0f, 0f);

        pse.rateOverTime = rad * 2f;

        _shadowColor = FillShadow.color;
        // An empty meter hides the bar and makes the shadow transparent; AnimateMeterFill shows
        // them again on the first fill.
        if (_currentFill == 0)
        {
            Fill.gameObject.SetActive(false);
            FillShadow.color = new Color(_shadowColor.r, _shadowColor.g, _shadowColor.b, 0f);
        }

        ResetRainbows();

        _active = true;

        return true;
    }

    //Create tween to push the meter into the screen
    public void SetUpFill()
    {
        // This blocks input and ramps rainbow speed from 6 to 25 over 0.6 s ahead of a fill; input
        // stays blocked until 0.75 s after MeterFillComplete.
        InputBlock.SetActive(true);

        RedTween.StepFunction(
            (value)=>
            {
                float amt = Mathf.Lerp(6f, 25f, value); 
                ScrollSpeed = amt;
            },
            .6f, EaseType.EaseInSine, null, 0f, "meterFill");
    }

    protected override void OnTerminate()
    {
        // Both tag groups this dialog uses are killed, so a pending fill, drain or chest move is
        // cancelled.
        RedTween.KillTweensWithTag("chest");
        RedTween.KillTweensWithTag("meterFill");
    }

    //METHODS
    private void ReInit()
    {
        // This restores the start-of-entry state: the fill is re-read from the reward manager,
        // scroll speed returns to base, the container sits 250 units up, and the chest sits 200
        // units above its drain target with its fixed tilt and unit scales.
        InputBlock.SetActive(false);

        _percentFill = Managers.RewardManager.PercentFill;
        _currentFill = Mathf.RoundToInt(SIZE * _percentFill);

        ScrollSpeed = 6;

        Container.anchoredPosition = new Vector3(0f, 250f, 0f);
        ChestContainer.localPosition = new Vector3(305, 585 + 200, -41);
        ChestRot.localEulerAngles = new Vector3(28f, 236f, 27.7f);
        ChestContainer.localScale = Vector3.one;
        ChestRot.localScale = Vector3.one;
    }

    /// <summary>
    /// This re-reads the percent and resizes the bar at once, without animation.
    /// </summary>
    public void RefreshFill()
    {
        _percentFill = Managers.RewardManager.PercentFill;
        _currentFill = Mathf.RoundToInt(SIZE * _percentFill);
        
        Fill.sizeDelta = new Vector2(_currentFill, 0f);
    }
    
    void Start()
    {
        
    }

    void Update()
    {
        // Rainbows scroll only from OnInitialize or Reset until the exit slide ends or HideMeter
        // runs.
        if (!_active)
            return;
        
        ScrollFill();
    }

    //Restart the Reward - Mostly for debugging
    public void Reset()
    {
        // This replays the ending: input is blocked, the layout is reset, the container slides
        // from 250 units up to rest over 0.5 s, and then the bar drains.
        InputBlock.SetActive(true);

        ReInit();
        
        _active = true;
        RedTween.StepFunction(SlideUpdate, 0.5f, EaseType.EaseOutQuad, 
            ()=> { AnimateMeterEmpty(); }, 0f, "chest");
    }

    private void SlideUpdate(float val)
    {
        // val runs from 0 to 1 through the step tween; for example, 0.5 puts the container at y
        // 125.
        Vector3 pos = Vector3.Lerp(new Vector3(0f, 250f, 0f), Vector3.zero, val);

        Container.anchoredPosition = pos;
    }
    
    //Activate the Fill Animation
    public void FillMeter(float percent)
    {
        Debug.Log("RewardFill: Fill Meter by: " + percent);

        // The gain in units is clamped so the bar stops at SIZE: with 500 filled and percent 0.3,
        // 192 becomes 140 and the full-meter sound plays.
        _amountToFill = Mathf.RoundToInt(percent * SIZE);
        
        if (_amountToFill + _currentFill >= SIZE)
        {
            _amountToFill = SIZE - _currentFill;

            Managers.SoundManager.PlaySound(SoundId.TreasureChest_EarnPointsFull);
        }
        else
        {
            Managers.SoundManager.PlaySound(SoundId.TreasureChest_EarnPoints);
        }
        
        CreativityParticles.SetActive(true);
        GlowTip.gameObject.SetActive(true);
        // The glow tip starts at the bar's current end, and the burst uses its world position.
        GlowTip.anchoredPosition = new Vector2(_currentFill, 0f);
        Burst.Burst(GlowTip.transform.position, percent);

        // Both timers share the "meterFill" tag, so OnTerminate cancels a pending fill.
        RedTween.Wait(TimeBeforeRemovingSparkles, () => { CreativityParticles.SetActive(false); },"meterFill");
        RedTween.Wait(TimeBeforeFillingMeter, AnimateMeterFill, "meterFill");
    }

    private void ResetRainbows()
    {
        // Tiles are spaced by w, their width minus 4. Scrolling left, they start at 0, w, 2w.
        // Scrolling right, they run leftward from 700 - w; for example, width 204 gives w 200 and
        // positions 500, 300, 100.
        _rainbowWidth = Rainbows[0].sizeDelta.x - 4;

        for (int i = 0; i < Rainbows.Count; ++i)
        {
            if (ScrollLeft)
            {
                Rainbows[i].anchoredPosition = new Vector2(_rainbowWidth * i, 0f);
            }
            else
            {
                float offset = 700 - _rainbowWidth;

                Rainbows[i].anchoredPosition = new Vector2(offset + (_rainbowWidth * -i), 0f);
            }
        }
    }
    
    //ANIMATE METER
    private void AnimateMeterFill()
    {
        ChestAnim.SetInteger("Anim", 1);

        var ps = Sparkles.shape;

        // The bar widens from _currentFill to _currentFill + _amountToFill in 0.5 s while the
        // sparkle radius grows by the gain's share of 30. Width and radius are cast to int at each
        // step, and the glow tip follows the bar's end.
        float startRad = ps.radius;
        float radAmt = (_amountToFill / (float)SIZE) * 30f;

        // ParticleSystem modules are accessors, so setting ps and ps1 inside the step updates
        // Sparkles itself.
        var ps1 = Sparkles.emission;

        _fillAnim = RedTween.StepFunction((float value) =>
        {
            int amt = (int)Mathf.Lerp(_currentFill, (_currentFill + _amountToFill), value);
            Fill.sizeDelta = new Vector2(amt, 0f);

            int rad = (int)Mathf.Lerp(startRad, startRad + radAmt, value);
            ps.radius = rad;
            ps.position = new Vector3(rad, 0f, 0f);

            ps1.rateOverTime = rad * 2f;

            GlowTip.anchoredPosition = new Vector2(amt, 0f);

        },0.5f,EaseType.EaseOutQuad, MeterFillComplete, 0f,"meterFill");

        // When filling from empty, the hidden bar is shown and its shadow fades in over 0.15 s
        // alongside the growth.
        if (_currentFill == 0)
        {
            Fill.gameObject.SetActive(true);

            RedTween.StepFunction((value) =>
            {
                FillShadow.color = new Color(_shadowColor.r, _shadowColor.g, _shadowColor.b, value);
            }, 0.15f, EaseType.Linear, null, 0f, "meterFill");
        }
    }

    private void MeterFillComplete()
    {
        // The gain is committed only once the tween finishes; for example, 160 + 140 gives 300
        // units, a fraction of 0.46875.
        _currentFill += _amountToFill;
        _percentFill = _currentFill / (float)SIZE;
        _fillAnim = null;
        
        // The glow tip hides and input unblocks 0.75 s later; meanwhile the manager is told the
        // fill is done and rainbow speed ramps back from 25 to 6.
        RedTween.Wait(.75f, () => { GlowTip.gameObject.SetActive(false); InputBlock.SetActive(false); }, "chest");

        Managers.RewardManager.FinishMeterFill();

        RedTween.StepFunction(
            (value) =>
            {
                float amt = Mathf.Lerp(25f, 6f, value);
                ScrollSpeed = amt;
            },
            0.6f, EaseType.EaseInSine, null, 0f, "meterFill");
    }

    private void AnimateMeterEmpty()
    {
        // The drain runs from a full bar down to _currentFill over 1.5 s, shrinking sparkles from
        // radius 30 to the fill's share of 30; its completion ends the reward.
        float radAmt = ((_currentFill) / (float)SIZE) * 30f;

        var ps = Sparkles.shape;

        var ps1 = Sparkles.emission;

        _fillAnim = RedTween.StepFunction((float value) =>
            {
                int amt = (int)Mathf.Lerp(SIZE, _currentFill, value);
                Fill.sizeDelta = new Vector2(amt, 0f);

                int rad = (int)Mathf.Lerp(30f, radAmt, value);
                ps.radius = rad;
                ps.position = new Vector3(rad, 0f, 0f);

                ps1.rateOverTime = rad * 2f;
                

            }, 1.5f, EaseType.EaseOutQuad, MeterEmptyComplete, 0f, "meterFill");

        // Meanwhile the chest drops 200 units to its local rest in 0.25 s, and track 1 squashes
        // the container as it lands.
        _chestAnim = RedTween.CreateSet("chest");
        _chestAnim.Track(0).AddLocalMoveTo(ChestContainer.gameObject, new Vector3(305f, 585, -41), .25f,EaseType.EaseInQuad);
        _chestAnim.Track(1).AddWait(.25f);
        _chestAnim.Track(1).AddScaleTo(ChestContainer.gameObject, new Vector3(1.2f,.6f,1.2f), .2f, EaseType.EaseOutQuad);
        _chestAnim.Track(1).AddScaleTo(ChestContainer.gameObject, new Vector3(.95f,1.2f,.95f), .15f, EaseType.EaseInOutQuad);
        _chestAnim.Track(1).AddScaleTo(ChestContainer.gameObject, Vector3.one, .1f, EaseType.EaseInOutQuad);
        _chestAnim.Play();
    }

    private void MeterEmptyComplete()
    {
        //Reset and hide the Meter
        Debug.Log("Meter EmptyComplete");

        // Input is unblocked, the reward is reported as given, and the dialog opened by GiveReward
        // is closed.
        InputBlock.gameObject.SetActive(false);
        Managers.RewardManager.FinishGiveReward(true);
        Managers.DialogManager.Remove("RewardDialog");
    }

    //GIVE THE REWARD
    public void GiveReward(Reward reward)
    {
        Debug.Log("Begin Reward Sequence");
        InputBlock.SetActive(true);

        // Track 0 squashes the rotated child and then the container, while track 2 waits 0.25 s
        // and moves the chest with offset (0, 30, 0).
        _chestAnim = RedTween.CreateSet("chest");
        _chestAnim.Track(0).AddScaleTo(ChestRot.gameObject, new Vector3(1.2f, .6f, 1.2f), .2f, EaseType.EaseOutQuad);
        _chestAnim.Track(0).AddScaleTo(ChestRot.gameObject, new Vector3(.9f, 1.1f, .9f), .3f, EaseType.EaseOutQuad);
        _chestAnim.Track(0).AddWait(.3f);
        _chestAnim.Track(0).AddScaleTo(ChestContainer.gameObject, new Vector3(1.2f, .6f, 1.2f), .2f, EaseType.EaseOutQuad);
        _chestAnim.Track(0).AddScaleTo(ChestContainer.gameObject, new Vector3(.9f, 1.1f, .9f), .15f, EaseType.EaseOutQuad);
        _chestAnim.Track(0).AddScaleTo(ChestContainer.gameObject, new Vector3(1f, .9f, 1f), .1f, EaseType.EaseOutQuad);
        _chestAnim.Track(0).AddScaleTo(ChestContainer.gameObject, Vector3.one, .1f, EaseType.EaseOutQuad);

        _chestAnim.Track(2).AddWait(.25f);

        // When that move ends, "RewardDialog" opens through ShowAsync with the reward handed to
        // its Reward_Ctrl, and one second later the meter is hidden.
        _chestAnim.Track(2).AddMoveToModifier(ChestContainer.gameObject, new Vector3(0f, 30f, 0f), .25f, EaseType.EaseOutCubic, () =>
        {
            Debug.Log("Show Reward Dialog");

            StartCoroutine(Managers.DialogManager.ShowAsync<Reward_Ctrl>("RewardDialog", "Perspective",
                (ctrl) => { ctrl.SetData(reward); }, null, null));
            
            RedTween.Wait(1f, HideMeter);
        });

        _chestAnim.Play();

        Managers.SoundManager.PlaySound(SoundId.TreasureChest_TapTheChest);
    }

    public void HideMeter()
    {
        // The container snaps up without animation and the rainbow scroll stops; the dialog itself
        // stays open.
        Container.anchoredPosition = new Vector3(0f, 250f, 0f);
        _active = false;
    }

    private void ScrollFill()
    {
        // Speed is in units per second, signed by direction. If any tile passes -w going left or
        // 700 going right, every tile snaps back to the ResetRainbows layout.
        float delta = Time.deltaTime;
        float scroll = (ScrollLeft ? -1 : 1) * ScrollSpeed * delta;

        for (int i = 0; i < Rainbows.Count; ++i)
        {
            Rainbows[i].Translate(new Vector3(scroll, 0f, 0f));

            if (ScrollLeft)
            {
                if (Rainbows[i].anchoredPosition.x < -_rainbowWidth)
                {
                    ResetRainbows();
                }
            } 
            else
            {
                if (Rainbows[i].anchoredPosition.x > 700)
                {
                    ResetRainbows();
                }
            }

        }
    }

    public void OnTapMeter()
    {
        if (_isActivityMap)
        {
            // Any playing copy is stopped before the sound is played again on each tap.
            Managers.SoundManager.StopSounds(SoundId.MainMenu_PlayActivities);
            
            Managers.SoundManager.PlaySound(SoundId.MainMenu_PlayActivities);
        }
    }
}
