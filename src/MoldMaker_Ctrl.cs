/*
 * The mold-maker dialog, showing a shake progress bar and Restart and Done buttons that forward to
 * the current MoldMakerLocation. SetShakeProgress moves the progress marker along an x range, and
 * only one move tween runs at a time. OnAnimateShakeBarDone commits the reached value and chases
 * any higher target set meanwhile. At 100% it colors the check mark and plays the completion
 * sound. ToggleDoneButton slides the Done button between its rest position and 300 units to the
 * right. Unload stops both tweens and resets progress.
 */
using UnityEngine;
using UnityEngine.UI;
using Red;

public class MoldMaker_Ctrl : DialogController {
    [Header("References:")]
    public CanvasGroup DialogGrp;
    
    public Button RestartButton;
    public Button DoneButton;

    public GameObject ShakeBar;
    public GameObject ShakeBarProgress;
    public Image ShakeBarCheck;
    [Header("Settings:")]
    public Vector2 ShakeBarPosition = new Vector2(-480, 10);
    public float ShakeBarAnimateTime = 0.2f;
    public EaseType ShakeBarAnimateEase = EaseType.EaseInOutBounce;
    public Color BarCheckCompletedColor = Color.green;
    
    private MoldMakerLocation _location;
    private RedTween.Set _animateHandShake;
    private RedTween.Set _animateBar;
    private bool _animating;
    private float _targetProgress;
    private float _animatedProgress;
    public float CurrentProgress {
        get { return _currentProgress; }
    }
    private float _currentProgress;
    private bool _completed;

    private RedTween.Set _animateDoneButton;
    private bool _doneButtonShown;
    private Vector3 _doneButtonStartPos = Vector3.zero;

    #region Implemented Methods:
    protected override bool OnInitialize() {
        this.Load();
        return true;
    }

    protected override void OnTerminate() {
        this.Unload();
    }

    protected override void OnEnter() {
        Entered();
    }

    protected override void OnExit() {
        Exited();
    }
    #endregion // End - Implemented Methods

    // =========================================================
    #region Class Methods:
    private void Load() {
        _location = Managers.LocationManager.GetCurrentLocation<MoldMakerLocation>();

        // The rest position is recorded before any toggle moves the button, so both slide
        // positions are derived from it.
        _doneButtonStartPos = this.DoneButton.transform.localPosition;
    }

    private void Unload() {
        this.StopAnimatingBar();
        this.StopAnimatingNextButton();
    }

    public void Restart() {
        _location.Restart();
    }

    public void Done() {
        _location.Done();
    }

    public void ToggleBar(bool show) {
        this.ShakeBar.SetActive(show);
    }

    public void SetShakeProgress(float percent, bool animate = true) {
        _targetProgress = percent;
        // Every update turns the check white again until completion is reached once more.
        this.ShakeBarCheck.color = Color.white;
        // While a tween runs, only the target is stored; OnAnimateShakeBarDone catches up
        // afterwards.
        if (_animating) {
            return;
        }

        var dif = (this.ShakeBarPosition.y - this.ShakeBarPosition.x);
        // With the defaults -480 and 10, the range is 490, so 0.5 gives x = -480 + 245 = -235.
        var currentX = this.ShakeBarPosition.x + (dif * _targetProgress);
        var pos = new Vector3(currentX, 0, 0);
        _animatedProgress = _targetProgress;

        if (animate) {
            _animating = true;
            _animateBar = RedTween.LocalMoveTo(this.ShakeBarProgress, pos, ShakeBarAnimateTime, ShakeBarAnimateEase, OnAnimateShakeBarDone);
        }
        else {
            this.ShakeBarProgress.transform.localPosition = pos;
            this.OnAnimateShakeBarDone();
        }
        
    }

    private void OnAnimateShakeBarDone() {
        _animating = false;
        _currentProgress = _animatedProgress;

        // Only a higher target set during the tween starts a new move; a lower one is not animated
        // back.
        if (_currentProgress < _targetProgress) {
            this.SetShakeProgress(_targetProgress);
            this.ShakeBarCheck.color = Color.white;
        }
        else if (_currentProgress >= 1f) {
            this.ShakeBarCheck.color = BarCheckCompletedColor;
            // _completed makes the completion sound play only the first time progress reaches 1.
            if (_completed == false) {
                _completed = true;
                Managers.SoundManager.PlaySound(SoundId.General_ObjectiveComplete);
            }
        }
    }

    private void StopAnimatingBar() {
        if (_animateBar != null) {
            _animateBar.Kill();
            _animateBar = null;
        }

        // Resetting all three values means the next SetShakeProgress starts from zero.
        _currentProgress = _targetProgress = _animatedProgress = 0;
        _animating = false;
    }

    //

    public void ToggleDoneButton(bool show, bool instant = false) {
        // An instant call skips this guard, so the button can be snapped into place even when its
        // state is unchanged.
        if (_doneButtonShown == show && instant == false) {
            return;
        }
        _doneButtonShown = show;
        
        this.DoneButton.interactable = show;
        this.StopAnimatingNextButton();

        var regPos = _doneButtonStartPos;
        var endPos = _doneButtonStartPos;
        // The hidden position is 300 units to the right of the rest position.
        endPos.x += 300;

        // The button is placed at the opposite end before tweening, so a show slides in from the
        // right and a hide slides out; instant uses a 0-second tween.
        this.DoneButton.transform.localPosition = show ? endPos : regPos;
        this.DoneButton.gameObject.SetActive(true);
        _animateDoneButton = RedTween.LocalMoveTo(this.DoneButton.gameObject, show ? regPos : endPos, instant ? 0 : 0.35f, EaseType.EaseInOutQuad);
    }

    private void StopAnimatingNextButton() {
        if (_animateDoneButton != null) {
            _animateDoneButton.Kill();
            _animateDoneButton = null;
        }
    }
    #endregion // End - Class Methods
}
