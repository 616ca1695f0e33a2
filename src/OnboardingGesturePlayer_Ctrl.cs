/*
 * Plays onboarding hand gestures. PlaySequence takes a list of prompts, each naming a gesture,
 * world positions, a duration, a start delay and an optional callback; it converts the positions
 * into the canvas rect's local space and starts the first prompt. PlayPrompt builds one tween set
 * that moves the hand and switches the Spine skeleton between press, release, flip or shake
 * animations, whose lengths come from AnimSettings. The last step of each set runs the prompt's
 * callback and then NextPrompt, which advances the index with wrap-around, so the sequence repeats
 * until StopSequence kills the active tween.
 */
using UnityEngine;
using UnityEngine.UI;

using Spine;
using Spine.Unity;

using System.Collections;

[System.Serializable]
public class OnboardingGesturePrompt {
    public OnboardingGesture Gesture;
    public Vector3[] Positions;
    /// <summary>
    /// Read only as the DRAG move duration; the other gestures take their timing from AnimSettings.
    /// </summary>
    public float Time = 1f;
    public float Delay = 0f;
    public System.Action Callback;

    public OnboardingGesturePrompt(OnboardingGesture gesture, Vector3[] positions, float time = 1f, float delay = 0f, System.Action callback = null) {
        Gesture = gesture;
        Positions = positions;
        Time = time;
        Delay = delay;
        Callback = callback;
    }
}

[System.Serializable]
public class OnboardingGestureAnimSetting {
    /// <summary>
    /// The Spine animation name that GetAnimSetting matches exactly; Time is how long that
    /// animation is held before the next step.
    /// </summary>
    public string Animation;
    public float Time;
}

public class OnboardingGesturePlayer_Ctrl : DialogController {
    public OnboardingGestureAnimSetting[] AnimSettings;

    public Camera CameraRef;
    public Canvas CanvasRef;
    public CanvasScaler CanvasScalerRef;
    public RectTransform RectRef;
    public CanvasGroup CanvasGrp;

    public SkeletonGraphic SpineSkeleton;

    public bool IsPlaying {
        get { return _playing; }
    }
    private bool _playing = false;
    /// <summary>
    /// The tween for the prompt in progress; StopSequence kills it and clears the reference.
    /// </summary>
    private Red.RedTween.Set _animateHand;

    /// <summary>
    /// PlaySequence sets this to -1, so the first NextPrompt lands on 0.
    /// </summary>
    private int _promptIndex = 0;
    private OnboardingGesturePrompt[] _prompts;
    /// <summary>
    /// The delay of the prompt after the current one. Gesture steps hide the hand at their end when
    /// it is positive, so the hand is not left showing through the next prompt's wait.
    /// </summary>
    private float _nextPromptDelayTime;

    protected override bool OnInitialize()
    {
        return true;
    }

    protected override void OnTerminate()
    {

    }

    protected override void OnEnter()
    {

    }

    protected override void OnExit()
    {

    }

    public void ToggleShow(bool show)  {
        // Only the alpha changes and the object stays active, so tweens and coroutines keep
        // running while it is hidden.
        CanvasGrp.alpha = show ? 1 : 0;

        if (!show) {
            ClearAnimation();
        }
    }

    public void PlaySequence(OnboardingGesturePrompt[] gesturePrompts) {
        // Stops any running sequence first, so two tween sets never drive the hand at once.
        StopSequence();

        if (gesturePrompts != null  &&  gesturePrompts.Length > 0) {
            _promptIndex = -1;

            _prompts = gesturePrompts;

            // Convert Positions
            for (int i = 0; i < _prompts.Length; i++) {
                for (int j = 0; j < _prompts[i].Positions.Length; j++) {
                    _prompts[i].Positions[j] = ConvertPosition(_prompts[i].Positions[j]);
                }
            }

            NextPrompt();
        }
    }

    private void NextPrompt() {
        _promptIndex++;
        // Example: with 3 prompts the index goes 0, 1, 2 and then back to 0, so the sequence
        // loops.
        _promptIndex = _promptIndex >= _prompts.Length ? 0 : _promptIndex;

        if (_prompts != null  &&  _prompts.Length > 0  &&  _promptIndex < _prompts.Length) {
            int nextIndex = _promptIndex + 1;
            // Example: when the current index is 2 of 3, the lookahead wraps to 0 and reads the
            // first prompt's delay.
            nextIndex = nextIndex >= _prompts.Length ? 0 : nextIndex;
            _nextPromptDelayTime = _prompts[nextIndex].Delay;

            StartCoroutine(PlayPrompt(_prompts[_promptIndex]));
        }
        else {
            StopSequence();

            ToggleShow(false);
        }
    }

    private IEnumerator PlayPrompt(OnboardingGesturePrompt prompt) {
        _playing = true;

        // On the first prompt of each cycle the hand is parked off screen at twice the screen
        // width and its Spine pose is reset before the tween places it.
        if (_promptIndex == 0) {
            transform.position = new Vector3(Screen.width * 2, 0f, 0f);
            ToggleShow(true);
            ClearAnimation();
        }

        ToggleShow(true);

        yield return new WaitForEndOfFrame();


        _animateHand = Red.RedTween.CreateSet("AnimateHand");

        // Delay the Prompt.
        if (prompt.Delay > 0f) {
            ToggleShow(false);
            _animateHand.Track().AddWait(prompt.Delay, () => { 
                ToggleShow(true);
            });
        }

        switch (prompt.Gesture) {
            case OnboardingGesture.TAP:
                // For each position it adds an instant move with the press animation, a wait of
                // the press length, the release animation, and a wait of the release length.
                for (int i = 0; i < prompt.Positions.Length; i++) {
                    _animateHand.Track().AddLocalMoveTo(this.gameObject, prompt.Positions[i], 0f, Red.EaseType.EaseInOutQuad, () => { 
                        PlayAnimation("press");
                        ToggleShow(true);
                    });
                    _animateHand.Track().AddWait(GetAnimSetting("press").Time, () => { 
                        PlayAnimation("release");
                    });
                    _animateHand.Track().AddWait(GetAnimSetting("release").Time, () => { 
                        if (_nextPromptDelayTime > 0f) {
                            ToggleShow(false);
                        }
                    });
                }
                break;

            case OnboardingGesture.FLIP:
            case OnboardingGesture.SHAKE:
                if (prompt.Positions.Length >= 1) {
                    // The animation name is the lower-cased enum name, so FLIP gives "flip";
                    // AnimSettings and the Spine skeleton need entries under that name.
                    string anim = prompt.Gesture.ToString().ToLower();
                    for (int i = 0; i < prompt.Positions.Length; i++) {
                      _animateHand.Track().AddLocalMoveTo(this.gameObject, prompt.Positions[i], 0f, Red.EaseType.EaseInOutQuad, () => { 
                            PlayAnimation(anim);
                            ToggleShow(true);
                        });
                        _animateHand.Track().AddWait (GetAnimSetting(anim).Time, () => { 
                            if (_nextPromptDelayTime > 0f) {
                                ToggleShow(false);
                            }
                        });
                    }
                }
                else {
                    Debug.LogErrorFormat("{0}: Not enough hand positions defined for {1} gesture!", this, prompt.Gesture);
                    // Ending the coroutine here skips Play, so no callback runs and the sequence
                    // stops on this prompt with _playing still true.
                    yield break;
                }
                break;

            case OnboardingGesture.DRAG:
                // DRAG uses only the first two positions: it jumps to the first with the press
                // pose, waits 0.25 s, moves to the second over prompt.Time and releases there.
                if (prompt.Positions.Length > 1) {
                    _animateHand.Track().AddLocalMoveTo(this.gameObject, prompt.Positions[0], 0f, Red.EaseType.EaseInOutQuad, () => { 
                        PlayAnimation("press");
                        ToggleShow(true);
                    });
                    _animateHand.Track().AddWait(0.25f);
                    _animateHand.Track().AddLocalMoveTo(this.gameObject, prompt.Positions[1], prompt.Time, Red.EaseType.EaseInOutQuad, () => {
                        PlayAnimation("release");
                    });
                    _animateHand.Track().AddWait(GetAnimSetting("release").Time);
                }
                else {
                    Debug.LogErrorFormat("{0}: Not enough hand positions defined for {1} gesture!", this, prompt.Gesture);
                    yield break;
                }
                break;
        }

        // This zero-length wait is added last, after every gesture step, and it holds the callback
        // and the advance to the next prompt.
        _animateHand.Track().AddWait(0f, () => {
            // Fire off the prompt animation's callback if necessary.
            if (prompt.Callback != null) {
                prompt.Callback();
            }

            NextPrompt();
        });

        _animateHand.Play();
    }

    public void StopSequence() {
        if (_animateHand != null) {
            _animateHand.Kill();
            _animateHand = null;
        }

        // Clears the flag read by IsPlaying and resets the skeleton.
        _playing = false;
        ClearAnimation();
    }

    void OnDestroy() {
        // Stops the tween when the object is destroyed, since its step callbacks reference this
        // component.
        StopSequence();
    }

    private Vector3 ConvertPosition(Vector3 position) {
        // Falls back to the main camera when no camera is assigned.
        Camera cam = CameraRef != null ? CameraRef : Camera.main;

        Vector3 viewportPos = cam.WorldToViewportPoint(position);
        // For an overlay canvas the viewport point is scaled by screen size, so (0.5, 0.25) on a
        // 1080×1920 screen gives (540, 480). In other modes the canvas camera does the conversion.
        Vector3 screenPos = CanvasRef.renderMode == RenderMode.ScreenSpaceOverlay ? new Vector3(viewportPos.x * Screen.width, viewportPos.y * Screen.height, viewportPos.z) : CanvasRef.worldCamera.ViewportToScreenPoint(viewportPos);
        Vector2 localPos = Vector2.zero;
        // Overlay canvases need a null camera here. The result is relative to RectRef's pivot and
        // is returned with a z of 0.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(RectRef, screenPos, CanvasRef.renderMode == RenderMode.ScreenSpaceOverlay ? null : CanvasRef.worldCamera, out localPos);

        return localPos;
    }

    private OnboardingGestureAnimSetting GetAnimSetting(string anim) {
        // A linear search in which the first setting whose name equals the argument wins; a miss
        // logs an error and returns null.
        for (int i = 0; i < AnimSettings.Length; i++) {
            if (AnimSettings[i].Animation.Equals(anim)) {
                return AnimSettings[i];
            }
        }

        Debug.LogErrorFormat("{0}: No animation setting found for: {1}", this, anim);
        return null;
    }

    private void PlayAnimation(string anim) {
        // Clearing first removes the tracks and pose left by the previous animation; the new one
        // then loops on track 0.
        ClearAnimation();
        SpineSkeleton.AnimationState.SetAnimation(0, anim, true);
    }

    private void ClearAnimation() {
        SpineSkeleton.AnimationState.ClearTracks();
        SpineSkeleton.Skeleton.SetToSetupPose();
    }
}
