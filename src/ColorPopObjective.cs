/*
 * Drives one objective icon. Setup tilts it at random, and SetObjective either resets it to empty
 * at once or plays a completion sequence. That sequence spawns a reusable effect under FXPos,
 * waits, pulses the scale, swaps the empty image for the completed one and then hides the effect.
 * Terminate destroys the effect and stops the pulse.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Red;

public class ColorPopObjective : DialogModule
{
    [Header("Settings:")]
    public Vector2 RotationRange;

    [Header("References:")]
    public Image Empty;
    public Image Completed;
    public Transform FXPos;
    public GameObject FXPrefab;

    [HideInInspector]
    public int Index;

    public float AnimateScaleTo = 1.2f;
    public float AnimateTime = 0.5f;
    public EaseType AnimateEase = EaseType.EaseInOutQuad;

    public float CompletedDelayTime = 0.5f;
    public float CompletedFXTime = 1.2f;

    private RedTween.Set _anim;
    private GameObject _fxSpawn;

    protected override void Initialize() { }

    public override void Terminate()
    {
        if (_fxSpawn != null)
        {
            Destroy(_fxSpawn);
            _fxSpawn = null;
        }

        KillAnimations();
    }

    public void Setup()
    {
        // Even indices tilt into RotationRange and odd ones into its negation, so neighbours lean
        // opposite ways; with a range of (5, 10), index 3 gets a z angle between -5 and -10.
        this.Rect.localRotation = Quaternion.Euler(Index % 2 == 0 ? new Vector3(0, 0, Random.Range(RotationRange.x, RotationRange.y)) : new Vector3(0, 0, Random.Range(-RotationRange.x, -RotationRange.y)));
    }

    public void SetObjective(bool completed)
    {
        if(completed)
            StartCoroutine(PlayFX());
        else
        {
            Empty.gameObject.SetActive(!completed);
            Completed.gameObject.SetActive(completed);

            if (_fxSpawn != null)
                _fxSpawn.SetActive(false);
        }
    }

    private IEnumerator PlayFX()
    {
        // The effect instance is created once and reused by later completions.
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

            _anim = RedTween.CreateSet("Scale");
            // Two half-length steps on one track, up to AnimateScaleTo and then back to 1, take
            // AnimateTime in all.
            _anim.Track(0).AddScaleTo(this.gameObject, AnimateScaleTo, AnimateTime * 0.5f, AnimateEase);
            _anim.Track(0).AddScaleTo(this.gameObject, 1, AnimateTime * 0.5f, AnimateEase);
            _anim.Play();

            Empty.gameObject.SetActive(false);
            Completed.gameObject.SetActive(true);

            // The effect stays up until CompletedFXTime after it appeared; with the defaults, 1.2
            // - 0.5 leaves 0.7 seconds after the image swap.
            yield return new WaitForSeconds(CompletedFXTime - CompletedDelayTime);
            _fxSpawn.SetActive(false);
        }
    }

    private void KillAnimations()
    {
        if (_anim != null)
        {
            _anim.Kill();
            _anim = null;
        }
    }
}
