/*
 * Shows a countdown bar and raises OnComplete when the time runs out. StartTimer resets the bar,
 * tweens it to full with an ease, and then shrinks it linearly over the given time while
 * publishing Progress from 1 down to 0. Pausing shifts the effective start time so paused frames
 * do not count. _timer and _animate are the two handles that the stop methods and the loop check
 * to cancel each other.
 */
using System.Collections;
using Red;
using UnityEngine;

public class ColorBotsTimer : MonoBehaviour
{
    public SpriteRenderer Fill;

    public float AnimateTime = 1.5f;
    /// <summary>
    /// X is the bar's full width and Y its empty width along local scale x.
    /// </summary>
    public Vector2 FillXScale = new Vector2(4.0f, 0.0f);

    [EditorReadOnly]
    public float Progress = 1f;
    
    private float _waitTime = 10f;
    private IEnumerator _timer;
    private RedTween.Set _animate;
    private float _targetScale;
    private bool _paused;

    public delegate void TimerCompleteDelegate();
    public event TimerCompleteDelegate OnComplete;

    private void OnDestroy()
    {
        StopAnimatingProgBar();
    }

    public void Reset()
    {
        StopTimer();
        AnimateToPercent(0f);
        Progress = 1f;
    }

    public void StartTimer(float time)
    {
        _waitTime = time;
        StopTimer();
        Reset();
        _timer = Timer(_waitTime);
        StartCoroutine(_timer);
    }

    private IEnumerator Timer(float time)
    {
        AnimateToPercent(1f);
        yield return new WaitForSeconds(AnimateTime);
        StopAnimatingProgBar();
        float startTime = Time.time;
        float pausedTime = 0f;
        float percent = 0f;
        Vector3 scale = Fill.transform.localScale;
        scale.x = FillXScale.x;
        // The loop ends when time is up, when a new bar tween has started (_animate set again), or
        // when the object is deactivated. OnComplete fires in every one of these cases.
        while (Time.time - (startTime + pausedTime) < time && _animate == null && gameObject.activeInHierarchy)
        {
            // Example with time 10 and 2.5 seconds elapsed: percent 0.25, scale.x 4 + (0 - 4) *
            // 0.25 = 3, and Progress 0.75.
            percent = (Time.time - (startTime + pausedTime)) / time;
            scale.x = FillXScale.x + (FillXScale.y - FillXScale.x) * percent;
            Fill.transform.localScale = scale;
            Progress = 1f - percent;
            yield return new WaitForEndOfFrame();
            while (_paused && gameObject.activeInHierarchy)
            {
                // Paused frames are added to pausedTime, which moves the effective start later so
                // the countdown resumes where it stopped.
                pausedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }
        // A handler may restart the timer, which replaces _timer. The field is cleared only when
        // it still points at this run, so a new countdown is not stopped.
        IEnumerator current = _timer;
        if (OnComplete != null)
        {
            OnComplete();
        }
        if (_timer == current)
        {
            StopTimer();
        }
    }

    private void AnimateToPercent(float percent)
    {
        // Skipped when inactive, which leaves _animate null, so the countdown loop is not blocked
        // by a tween that never started.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StopAnimatingProgBar();
        // Converts a fill percent to a scale target. With the defaults, 1 gives 4 (full) and 0
        // gives 0 (empty).
        _targetScale = FillXScale.x + (FillXScale.y - FillXScale.x) * (1f - percent);
        // The tween clears its own handle when done, which is what the countdown loop waits for
        // after its fixed AnimateTime delay.
        _animate = RedTween.StepFunction(UpdateProgressBar, AnimateTime, EaseType.EaseInOutBack, StopAnimatingProgBar);
    }

    private void UpdateProgressBar(float percent)
    {
        Vector3 scale = Fill.transform.localScale;
        // Scales from zero toward the target by the eased value, which may overshoot past the
        // target with a back ease.
        scale.x = _targetScale * percent;
        Fill.transform.localScale = scale;
    }

    private void StopAnimatingProgBar()
    {
        if (_animate != null)
        {
            _animate.Kill();
            _animate = null;
        }
    }

    public void StopTimer()
    {
        if (_timer != null)
        {
            StopCoroutine(_timer);
            _timer = null;
        }
    }

    public void PauseTimer()
    {
        _paused = true;
    }

    public void UnpauseTimer()
    {
        _paused = false;
    }
}
