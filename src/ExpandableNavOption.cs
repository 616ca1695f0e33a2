/*
 * A pressable option in an expandable navigation bar that reports clicks to its
 * ExpandableNav_Ctrl. Touch shrinks the pressed object with a short tween. Release restores its
 * scale and clicks, waiting for the shrink to finish if it is still running. Cancel restores the
 * scale without clicking. A click either expands the nav (main option) or selects the activity
 * named by OptionId. PopIn and PopOut scale the option in and out, and GiveNewBadge plays a
 * temporary badge effect.
 */
using UnityEngine;
using Red;

public class ExpandableNavOption : MonoBehaviour {
    public GameSection Section;
    public string OptionId;
    public bool IsMain;
    public RectTransform BackPanel;
    public RectTransform Icon;
    public GameObject BadgeContainer;
    public GameObject NewBadgeEffect;
    public NewContentBadge Badge;

    private ExpandableNav_Ctrl _control;
    private bool _touching;
    private GameObject _touched;
    private Red.RedTween.Set _press;
    private Vector3 _originalScale;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    ////////////////////////////////////

    public void Init(ExpandableNav_Ctrl ctrl, bool visible) {
        // Init must run before any touch, because Touch and Click dereference the stored
        // controller.
        _control = ctrl;
        // set visibility
        this.gameObject.SetActive(visible);
    }

    public void OnDestory() {
    }

    public void Touch() {
        Debug.Log("Touch: " + OptionId);
        // busy?
        if (_control.IsBusy) return;
        _touching = true;

        // An option with id "None" pressed while the nav is closed shrinks the whole container
        // instead of itself.
        if (OptionId == "None" && !_control.IsOpen) {
            _touched = _control.Container.gameObject;
        }
        else {
            _touched = gameObject;
        }

        // The scale before pressing is kept so Release and Cancel can restore it.
        _originalScale = _touched.transform.localScale;
        _press = RedTween.CreateSet("press");
        // Shrinks to 80% of the original scale over 0.08 seconds.
        _press.Track(0).AddScaleTo(_touched, _originalScale * 0.8f, 0.08f, EaseType.EaseOutQuad);
        // Clearing _press tells Release whether the shrink is still running.
        _press.SetEndAction(() => {
            _press = null;
        });
        _press.Play();
        Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
    }

    public void Release() {
        Debug.Log("Release: " + OptionId);
        if (_touching) {
            _touching = false;
            if (_press != null) {
                // The shrink is still running: the restore and the click are deferred to its end,
                // replacing the action that would have cleared _press.
                _press.SetEndAction(() => {
                    RedTween.ScaleTo(_touched, _originalScale, 0.1f, EaseType.EaseOutQuad);
                    Click();
                });
            }
            else {
                RedTween.ScaleTo(_touched, _originalScale, 0.1f, EaseType.EaseOutQuad);
                Click();
            }
            Managers.SoundManager.PlaySound(SoundId.General_Button_Release);
        }
    }

    private void Click() {
        if (IsMain) {
            _control.SelectExpand();
        }
        else {
            _control.SelectActivity(OptionId);
        }
    }

    public void Cancel() {
        Debug.Log("Cancel: " + OptionId);
        _touching = false;
        // Restores the object chosen by the last Touch, and does not click.
        RedTween.ScaleTo(_touched, _originalScale, 0.1f, EaseType.EaseOutQuad);
    }

    public void PopIn() {
        // Both parts start at zero scale so the pop grows them from nothing.
        BackPanel.transform.localScale = Vector3.zero;
        Icon.transform.localScale = Vector3.zero;

        this.gameObject.SetActive(true);

        Badge.Initialize(true);

        RedTween.Set pop = RedTween.CreateSet("pop");
        // Track 0 overshoots the back panel to 1.1 in 0.15s and settles to 1 in another 0.15s;
        // track 1 runs in parallel and overshoots the icon to 1.2 with 0.2s steps.
        pop.Track(0).AddScaleTo(BackPanel.gameObject, Vector3.one * 1.1f, 0.15f, EaseType.EaseInQuad);
        pop.Track(0).AddScaleTo(BackPanel.gameObject, Vector3.one, 0.15f, EaseType.EaseOutQuad);

        pop.Track(1).AddScaleTo(Icon.gameObject, Vector3.one * 1.2f, 0.2f, EaseType.EaseInQuad);
        pop.Track(1).AddScaleTo(Icon.gameObject, Vector3.one, 0.2f, EaseType.EaseOutQuad);
        pop.Play();
    }

    public void PopOut() {
        RedTween.ScaleTo(BackPanel.gameObject, Vector3.zero, 0.1f, EaseType.EaseOutQuad);
        RedTween.ScaleTo(Icon.gameObject, Vector3.zero, 0.1f, EaseType.EaseOutQuad);
        this.gameObject.SetActive(false);

        Badge.Hide(false);
    }

    public void GiveNewBadge() {
        // The effect copy is parented to BadgeContainer and destroyed after 1.2 seconds.
        var fx = Instantiate(NewBadgeEffect, BadgeContainer.transform);
        fx.SetActive(true);

        RedTween.Wait(1.2f, () => { GameObject.Destroy(fx); });
        Badge.Pop();
    }
}
