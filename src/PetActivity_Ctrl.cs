/*
 * Runs an expandable activity menu. The main pet button toggles a panel that grows a background,
 * rotates an arrow, lengthens four drip graphics and pops in the activity buttons; contracting
 * reverses this. _busy is set while a tween set plays and blocks SelectActivity, and _open changes
 * only in each set's end action. Choosing any other activity sets _busy and forwards the choice to
 * the environment map passed to SetEnvironment. Expanding also focuses the closest pet, and
 * contracting unfocuses it.
 */
using System.Collections.Generic;
using Red;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class PetActivity_Ctrl : DialogController
{
    /// <summary>
    /// These are the collapsed heights of drips 0 to 3, so Drips needs at least four entries.
    /// </summary>
    private const float    Drip0Reset = 60;
    private const float    Drip1Reset = 90;
    private const float    Drip2Reset = 80;
    private const float    Drip3Reset = 70;

    /// <summary>
    /// These are the expanded heights of the drips. Drip3Full also serves as the arrow's final
    /// rotation in degrees.
    /// </summary>
    private const float    Drip0Full = 200;
    private const float    Drip1Full = 290;
    private const float    Drip2Full = 120;
    private const float    Drip3Full = 180;

    /// <summary>
    /// These are the background heights when collapsed and when expanded.
    /// </summary>
    private const float    BkgReset = 210;
    private const float    BkgFull = 1130;

    /// <summary>
    /// The panel starts this far above its resting place; OnEnter slides it down by the same
    /// amount.
    /// </summary>
    private const float    SlideAmount = 350;

    public ActivityNavButton       MainPet;
    public List<ActivityNavButton> PetActivities;

    public RectTransform Container;
    public RectTransform Background;
    
    public Image         ArrowTab;
    public List<Graphic> Drips;
    public RectTransform Arrow;

    private bool    _open;
    private bool    _busy;

    private EnvironmentMap _env;

    public bool     IsOpen { get { return _open; } }
    public bool     IsBusy { get { return _busy; } }

	protected override bool OnInitialize()
	{
        MainPet.Init(this, true);

        for (int i = 0; i < PetActivities.Count; ++i) {
            PetActivities[i].Init(this, false);
        }

        // On phone and X aspect screens the panel is enlarged by 1.2 and nudged left.
        if (Managers.Game.ScreenType == ScreenAspectType.Phone ||
            Managers.Game.ScreenType == ScreenAspectType.X) {
            Container.localScale = Vector3.one * 1.2f;
            Container.anchoredPosition = new Vector3(-10, 0, 0);
        }
  
        for (int i = 0; i < Drips.Count; ++i)
        {
            Drips[i].gameObject.SetActive(true);
            // The drips stay active but fully transparent, so the fade tracks can reveal them.
            Drips[i].color = new Color(1, 1, 1, 0);
        }

        Drips[0].rectTransform.sizeDelta = new Vector2(Drips[0].rectTransform.sizeDelta.x, Drip0Reset);
        Drips[1].rectTransform.sizeDelta = new Vector2(Drips[1].rectTransform.sizeDelta.x, Drip1Reset);
        Drips[2].rectTransform.sizeDelta = new Vector2(Drips[2].rectTransform.sizeDelta.x, Drip2Reset);
        Drips[3].rectTransform.sizeDelta = new Vector2(Drips[3].rectTransform.sizeDelta.x, Drip3Reset);

        ArrowTab.gameObject.SetActive(true);
        ArrowTab.color = Color.white;

        Arrow.localEulerAngles = Vector3.zero;

        // Combined with SlideDown in OnEnter, this brings the panel down from offscreen.
        MoveBy(Container.gameObject, new Vector3(0, SlideAmount, 0));

        Background.sizeDelta = new Vector2(Background.sizeDelta.x, BkgReset);

        return true;
	}

    public void SetEnvironment(EnvironmentMap env)
    {
        _env = env;
    }

    protected override void OnTerminate()
    {
        
    }

    protected override void OnEnter()
    {
        SlideDown(Container.gameObject, SlideAmount, 0.5f, Entered, 0, EaseType.EaseOutQuad);
    }
    
    protected override void OnExit()
    {
        SlideUp(Container.gameObject, SlideAmount, 0.5f, Exited, 0, EaseType.EaseOutQuart);
    }
    private void Start()
    {
	}
	
    private void Update()
    {
		
	}
    
    public void Expand()
    {
        if (_open) {
            return;
        }

        _busy = true;

        RedTween.Set set = RedTween.CreateSet("Expand");

        // Tracks run in parallel. The background and arrow take 0.5 seconds, the tab fades out and
        // the drips fade in over 0.15 seconds, drips 0 and 2 grow over 0.75 seconds, and drips 1
        // and 3 grow over 1 second.
        set.Track(0).AddStepFunction(ExpandStep, 0.5f);
        set.Track(1).AddUIFadeTo(ArrowTab, 0, 0.15f, EaseType.EaseInOutQuad);
        set.Track(2).AddUIFadeTo(Drips, 1f, 0.15f, EaseType.EaseInOutQuad);
        set.Track(3).AddStepFunction(DripStep, 0.75f, EaseType.EaseInOutCubic);
        set.Track(4).AddStepFunction(DripStepTwo, 1f, EaseType.EaseOutCubic);
        for (int i = 0; i < PetActivities.Count; ++i) {
            // The loop index is copied because the lambda would otherwise capture the shared loop
            // variable and see its final value, PetActivities.Count, which is out of range. For
            // three activities the buttons pop in at 0.1, 0.2 and 0.3 seconds, each on its own
            // track from 5 up.
            int idx = i;
            set.Track(i + 5).AddWait(0.1f + (idx * 0.1f), ()=> { PetActivities[idx].PopIn(); } );
        }

        // _open becomes true only when every track finishes, so SelectActivity is blocked until
        // then.
        set.SetEndAction(()=> { _busy = false; _open = true; });

        set.Play();
    }

    public void ExpandStep(float val)
    {
        float bkg = Mathf.Lerp(BkgReset,    BkgFull,   val);
        // The arrow turns from 0 to 180 degrees. At val 0.5 the background is 670 tall and the
        // arrow is at 90 degrees.
        float arr = Mathf.Lerp(0,           Drip3Full, val);

        Background.sizeDelta = new Vector2(Background.sizeDelta.x, bkg);
        Arrow.localEulerAngles = new Vector3(0, 0, arr);
    }

    public void DripStep(float val)
    {
        float d0 = Mathf.Lerp(Drip0Reset, Drip0Full, val);
        float d2 = Mathf.Lerp(Drip2Reset, Drip2Full, val);

        Drips[0].rectTransform.sizeDelta = new Vector2(Drips[0].rectTransform.sizeDelta.x, d0);
        Drips[2].rectTransform.sizeDelta = new Vector2(Drips[2].rectTransform.sizeDelta.x, d2);
    }
    
    public void DripStepTwo(float val)
    {
        float d1 = Mathf.Lerp(Drip1Reset, Drip1Full, val);
        float d3 = Mathf.Lerp(Drip3Reset, Drip3Full, val);
        
        Drips[1].rectTransform.sizeDelta = new Vector2(Drips[1].rectTransform.sizeDelta.x, d1);
        Drips[3].rectTransform.sizeDelta = new Vector2(Drips[3].rectTransform.sizeDelta.x, d3);
    }

    public void Contract()
    {
        if (!_open) {
            return;
        }

        // Any leftover Expand tweens are stopped so they cannot fight the contraction.
        RedTween.KillTweensWithTag("Expand");

        _busy = true;

        // The last two activity buttons pop out at once, so at least two activities are required.
        PetActivities[PetActivities.Count - 1].PopOut();
        PetActivities[PetActivities.Count - 2].PopOut();

        RedTween.Set set = RedTween.CreateSet("Contract");

        set.Track(0).AddStepFunction(ContractStep, 0.3f);
        set.Track(1).AddWait(0.1f);
        set.Track(1).AddUIFadeTo(ArrowTab, 1, 0.1f, EaseType.EaseInOutQuad);
        set.Track(2).AddWait(0.1f);
        set.Track(2).AddUIFadeTo(Drips, 0f, 0.1f, EaseType.EaseInOutQuad);
        int count = 1;
        // The remaining buttons pop out in reverse order, 0.05 seconds apart. With five
        // activities, indices 2, 1 and 0 pop out at 0.05, 0.1 and 0.15 seconds.
        for (int i = PetActivities.Count - 3; i >= 0; --i)
        {
            int idx = i;
            set.Track(i + 5).AddWait(0.05f * count, ()=> { PetActivities[idx].PopOut(); } );
            count++;
        }

        set.SetEndAction(()=> { _busy = false; _open = false; });

        set.Play();
    }

    public void ContractStep(float val)
    {
        // A single 0.3-second step shrinks the background and all four drips and turns the arrow
        // back to 0 together.
        float bkg = Mathf.Lerp(BkgFull,     BkgReset,  val);
        float arr = Mathf.Lerp(Drip3Full,   0,         val);

        Background.sizeDelta = new Vector2(Background.sizeDelta.x, bkg);
        Arrow.localEulerAngles = new Vector3(0, 0, arr);

        float d0 = Mathf.Lerp(Drip0Full, Drip0Reset, val);
        float d2 = Mathf.Lerp(Drip2Full, Drip2Reset, val);

        Drips[0].rectTransform.sizeDelta = new Vector2(Drips[0].rectTransform.sizeDelta.x, d0);
        Drips[2].rectTransform.sizeDelta = new Vector2(Drips[2].rectTransform.sizeDelta.x, d2);

        float d1 = Mathf.Lerp(Drip1Full, Drip1Reset, val);
        float d3 = Mathf.Lerp(Drip3Full, Drip3Reset, val);
        
        Drips[1].rectTransform.sizeDelta = new Vector2(Drips[1].rectTransform.sizeDelta.x, d1);
        Drips[3].rectTransform.sizeDelta = new Vector2(Drips[3].rectTransform.sizeDelta.x, d3);
    }

    public void SelectActivity(PetActivityType activity)
    {
        if (_busy) {
            return;
        }

        if (activity == PetActivityType.MainActivity) {
            if (_open) {
                Contract();

                if (_env != null) {
                    _env.UnFocusPet(false);
                }
            } else {
                Expand();

                if (_env != null) {
                    // This focuses the character closest to the environment camera within a
                    // distance of 1000.
                    Character pet = _env.GetClosestCharacter(_env.EnvCam.transform.position, 1000f, false);
                    if (pet != null) {
                        _env.FocusPet(pet, null);
                    }
                }
            }
        } else {
            Debug.Log("SelectedActivity: " + activity);
            // _busy stays set after this call; nothing in SelectActivity clears it.
            _busy = true;

            if (_env != null) {
                _env.SelectActivity(activity);
            }
        }
    }
}
