/*
 * Slide-in navigation panel whose expand button opens a stack of options, with a growing
 * background, a rotating arrow and four drip graphics. Expand and Contract each build a RedTween
 * set with several tracks. The set's end action clears _busy and sets _open, so _open changes only
 * once an animation completes. When an EnvironmentMap has been set, expanding focuses the closest
 * pet and contracting unfocuses it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameTools;
using GameTools.DataHub;
using Red;

public class ExpandableNav_Ctrl : DialogController
{
    /// <summary>
    /// Drip heights in UI units while closed (Reset) and fully expanded (Full). Drip3Full also
    /// serves as the arrow's open rotation of 180 degrees.
    /// </summary>
    const float Drip0Reset = 60f;
    const float Drip1Reset = 90f;
    const float Drip2Reset = 80f;
    const float Drip3Reset = 70f;

    const float Drip0Full = 200f;
    const float Drip1Full = 290f;
    const float Drip2Full = 120f;
    const float Drip3Full = 180f;

    const float BkgReset = 210f;

    const float SlideAmount = 350f;

    public bool OpenOnEnter {get;set;}
    public bool IsOpen {get {return _open;}}
    public bool IsBusy {get{return _busy;}}
    /// <summary>
    /// The open background height grows with the option count: three options give 240 + 3 × 190 =
    /// 810, against 210 closed.
    /// </summary>
    public float BkgFull
    {
        get {
            return 240 + (Options.Count * 190);
        }
    }

    public ExpandableNavOption ExpandButton;
    public List<ExpandableNavOption> Options;
    public RectTransform Container;
    public RectTransform Background;
    public Image ArrowTab;
    public List<Graphic> Drips;
    public RectTransform Arrow;

    protected bool _open;
    protected bool _busy;

    EnvironmentMap _env;
    protected override bool OnInitialize ()
	{
        Debug.Log("Initializing Generic Expandable Nav");
        
        ExpandButton.Init(this, true);

		for(int i = 0; i < Options.Count; i++)
		{
			Options[i].Init(this, false);
		}

        // Drips stay active but fully transparent until Expand fades them in. Indices 0 to 3 are
        // sized, so at least four drips are needed.
        for(int i = 0; i < Drips.Count; i++)
        {
            Drips[i].gameObject.SetActive(true);
            Drips[i].color = new Color(1f, 1f, 1f, 0f);
        }
    
        Drips[0].rectTransform.sizeDelta = new Vector2(Drips[0].rectTransform.sizeDelta.x, Drip0Reset);
        Drips[1].rectTransform.sizeDelta = new Vector2(Drips[1].rectTransform.sizeDelta.x, Drip1Reset);
        Drips[2].rectTransform.sizeDelta = new Vector2(Drips[2].rectTransform.sizeDelta.x, Drip2Reset);
        Drips[3].rectTransform.sizeDelta = new Vector2(Drips[3].rectTransform.sizeDelta.x, Drip3Reset);

        ArrowTab.gameObject.SetActive(true);
        ArrowTab.color = Color.white;
        Arrow.localEulerAngles = Vector3.zero;

        // Container starts SlideAmount above its layout position, and OnEnter slides it down by
        // the same amount.
        MoveBy(Container.gameObject, new Vector3(0f, SlideAmount, 0f));
        Background.sizeDelta = new Vector2(Background.sizeDelta.x, BkgReset);
        
        return true;
	}

    public void SetEnvironment(EnvironmentMap env)
    {
        _env = env;
    }

    protected override void OnTerminate ()
	{

	}

    protected override void OnEnter ()
	{
        // OpenOnEnter is checked only after the slide finishes, so expansion starts once the panel
        // is in place.
        SlideDown(Container.gameObject, SlideAmount, 0.5f, ()=>{
            Entered();
            if(OpenOnEnter)
            {
                Expand();
            }
        }, 0f, EaseType.EaseOutQuad);
	}
	
	protected override void OnExit ()
	{
        if(_open)
            Contract();

        // Cleared so the next entry starts closed unless it is set again.
        OpenOnEnter = false;

		SlideUp(Container.gameObject, SlideAmount, 0.5f, Exited, 0f, EaseType.EaseOutQuart);
	}



    public virtual void SelectExpand()
    {
        if(_open)
        {
            Contract();

            if(_env != null){
                _env.UnFocusPet(false);
            }
        }
        else
        {
            Expand();

            if(_env != null)
            {
                Character closestChar = _env.GetClosestCharacter(_env.EnvCam.transform.position);
                if(closestChar != null)
                {
                    _env.FocusPet(closestChar);
                }
            }
        }

    }

    /// <summary>
    /// The base version only logs and marks the panel busy; later calls return at once while _busy
    /// stays set.
    /// </summary>
    public virtual void SelectActivity(string option)
    {
        if(_busy)
            return;

        Debug.Log("SelectedActivity: " + option);

        _busy = true;
    }

    protected void Expand()
    {
        if(_open)
            return;

        _busy = true;

        RedTween.Set set = RedTween.CreateSet("Expand");
        // Track 0 grows the background and turns the arrow over 0.5 s. Tracks 1 and 2 fade the
        // arrow tab out and the drips in. Tracks 3 and 4 stretch drips 0 and 2 over 0.75 s and
        // drips 1 and 3 over 1 s.
        set.Track(0).AddStepFunction(ExpandStep, 0.5f, EaseType.EaseOutQuad);
        set.Track(1).AddUIFadeTo(ArrowTab, 0f, 0.15f, EaseType.EaseInOutQuad);
        set.Track(2).AddUIFadeTo(Drips, 1f, 0.15f, EaseType.EaseInOutQuad);
        set.Track(3).AddStepFunction(DripStep, 0.75f, EaseType.EaseInOutCubic);
        set.Track(4).AddStepFunction(DripStepTwo, 1f, EaseType.EaseOutCubic);

        for(int i = 0; i < Options.Count; i++)
        {
            // index is copied each iteration so every closure pops in its own option. Option i
            // appears after 0.1 + 0.1·i s, so three options appear at 0.1, 0.2 and 0.3 s.
            int index = i;
            set.Track(index + 5).AddWait(0.1f + (index * 0.1f), ()=>{
                Options[index].PopIn();
            });
        }

        set.SetEndAction(()=>{
            _busy = false;
            _open = true;
        });

        set.Play();
    }

    void ExpandStep(float val)
    {
        // val is the step's progress from 0 to 1. At 0.5 with three options, the background is 210
        // + 0.5 × 600 = 510 and the arrow sits at 90 degrees.
        float y = Mathf.Lerp(BkgReset, BkgFull, val);
        Background.sizeDelta = new Vector2(Background.sizeDelta.x, y);

        float rot = Mathf.Lerp(0f, Drip3Full, val);
        Arrow.localEulerAngles = new Vector3(0f, 0f, rot);
    }

    void DripStep(float val)
    {
        float y = Mathf.Lerp(Drip0Reset, Drip0Full, val);
        Drips[0].rectTransform.sizeDelta = new Vector2(Drips[0].rectTransform.sizeDelta.x, y);

        float y2 = Mathf.Lerp(Drip2Reset, Drip2Full, val);
        Drips[2].rectTransform.sizeDelta = new Vector2(Drips[2].rectTransform.sizeDelta.x, y2);
    }

    void DripStepTwo(float val)
    {
        float y = Mathf.Lerp(Drip1Reset, Drip1Full, val);
        Drips[1].rectTransform.sizeDelta = new Vector2(Drips[1].rectTransform.sizeDelta.x, y);

        float y2 = Mathf.Lerp(Drip3Reset, Drip3Full, val);
        Drips[3].rectTransform.sizeDelta = new Vector2(Drips[3].rectTransform.sizeDelta.x, y2);
    }

    protected void Contract()
    {
        if(!_open)
            return;

        RedTween.KillTweensWithTag("Expand");

        _busy = true;

        // The last two options pop out at once, so Contract needs at least two options.
        Options[Options.Count - 1].PopOut();
        Options[Options.Count - 2].PopOut();

        RedTween.Set set = RedTween.CreateSet("Contract");
        set.Track(0).AddStepFunction(ContractStep, 0.3f, EaseType.EaseOutQuad);
        set.Track(1).AddWait(0.1f);
        set.Track(1).AddUIFadeTo(ArrowTab, 1f, 0.1f, EaseType.EaseInOutQuad);
        set.Track(2).AddWait(0.1f);
        set.Track(2).AddUIFadeTo(Drips, 0f, 0.1f, EaseType.EaseInOutQuad);

        int counter = 1;
        // The remaining options pop out from the end backwards, 0.05 s apart. With four options,
        // option 1 leaves at 0.05 s and option 0 at 0.1 s.
        for(int i = Options.Count - 3; i >= 0; i--)
        {
            int index = i;
            set.Track(5 + i).AddWait(0.05f * counter, ()=>{
                Options[index].PopOut();
            });
            counter++;
        }

        set.SetEndAction(()=>{
            _busy = false;
            _open = false;
        });

        set.Play();
    }

    /// <summary>
    /// Reverses ExpandStep and both drip steps in one pass, so every drip shrinks over the same 0.3
    /// s.
    /// </summary>
    void ContractStep(float val)
    {
        float y = Mathf.Lerp(BkgFull, BkgReset, val);
        Background.sizeDelta = new Vector2(Background.sizeDelta.x, y);

        float rot = Mathf.Lerp(Drip3Full, 0f, val);
        Arrow.localEulerAngles = new Vector3(0f, 0f, rot);

        float y0 = Mathf.Lerp(Drip0Full, Drip0Reset, val);
        Drips[0].rectTransform.sizeDelta = new Vector2(Drips[0].rectTransform.sizeDelta.x, y0);

        float y2 = Mathf.Lerp(Drip2Full, Drip2Reset, val);
        Drips[2].rectTransform.sizeDelta = new Vector2(Drips[2].rectTransform.sizeDelta.x, y2);

        float y1 = Mathf.Lerp(Drip1Full, Drip1Reset, val);
        Drips[1].rectTransform.sizeDelta = new Vector2(Drips[1].rectTransform.sizeDelta.x, y1);

        float y3 = Mathf.Lerp(Drip3Full, Drip3Reset, val);
        Drips[3].rectTransform.sizeDelta = new Vector2(Drips[3].rectTransform.sizeDelta.x, y3);
    }
}
