/*
 * Shows one objective inside a dialog as either pending or completed. SetObjective(true) starts a
 * coroutine that spawns or reuses an effect under FXPos, waits CompletedDelayTime, pulses the
 * module's scale while swapping to the completed image, then hides the effect. SetObjective(false)
 * stops that coroutine and restores the pending image. Terminate destroys the effect and kills the
 * pulse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorBotsObjective : DialogModule
{
    [Header("References:")]
    public Image Completed;
    public Image Objective;
    public Transform FXPos;
    public GameObject FXPrefab;
    Red.RedTween.Set _anim;
    GameObject _fxSpawn;
    Coroutine _playFX;

    [Header("Settings:")]
    public float AnimateScaleTo = 1.2f;
    public float AnimateTime = .5f;
    public Red.EaseType AnimateEase = Red.EaseType.EaseInOutQuad;
    public float CompletedDelayTime = .5f;
    public float CompletedFXTime = 1.2f;
    [EditorReadOnly] public int Index = -1;

    protected override void Initialize()
    {

    }

    public override void Terminate()
    {
        if (_fxSpawn != null)
        {
            Destroy(_fxSpawn);
            _fxSpawn = null;
        }

        KillAnimations();
    }

    public void SetObjective(bool completed = false)
    {
        if (completed)
        {
            _playFX = StartCoroutine(PlayFX());
        }
        else
        {
            // Stopping the coroutine keeps whatever images it already set, so both are set again
            // below.
            if (_playFX != null)
            {
                StopCoroutine(_playFX);
                _playFX = null;
            }

            Objective.gameObject.SetActive(true);
            Completed.gameObject.SetActive(false);

            if (_fxSpawn != null)
            {
                _fxSpawn.SetActive(false);
            }
        }
    }

    IEnumerator PlayFX()
    {
        if (_fxSpawn == null)
        {
            _fxSpawn = Instantiate(FXPrefab);
            _fxSpawn.transform.SetParent(FXPos, false);
            _fxSpawn.transform.localPosition = Vector3.zero;
            _fxSpawn.transform.localScale = Vector3.one;
        }

        if (_fxSpawn != null)
        {
            _fxSpawn.SetActive(true);

            yield return new WaitForSeconds(CompletedDelayTime);

            _anim = Red.RedTween.CreateSet("Scale");
            // Each half of the pulse takes half of AnimateTime: with .5 seconds, it spends 0.25
            // growing to 1.2 scale and 0.25 returning to 1.
            _anim.Track(0, true).AddScaleTo(this.gameObject, AnimateScaleTo, AnimateTime * .5f, AnimateEase);
            _anim.Track(0, true).AddScaleTo(this.gameObject, 1, AnimateTime * .5f, AnimateEase);
            _anim.Play();

            Objective.gameObject.SetActive(false);
            Completed.gameObject.SetActive(true);

            // Subtracting the delay keeps the effect up for CompletedFXTime in all: with 1.2 and
            // .5, it hides 0.7 seconds after the swap.
            yield return new WaitForSeconds(CompletedFXTime - CompletedDelayTime);

            _fxSpawn.SetActive(false);
        }
    }

    void KillAnimations()
    {
        if (_anim != null)
        {
            _anim.Kill();
            _anim = null;
        }
    }
}
