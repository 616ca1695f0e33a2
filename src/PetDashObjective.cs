/*
 * Shows one crayon objective slot as empty or filled and plays an effect when it is completed.
 * Initialize spawns the effect object once under FXPos. SetObjective(true) on a slot not yet
 * complete runs PlayFX, which shows the effect, waits CompletedDelayTime, starts a scale pulse,
 * swaps to the filled crayon and hides the effect when CompletedFXTime is up. SetObjective(false)
 * resets to the empty crayon, and Terminate destroys the effect and kills the tween.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Red;
using System.Collections.Generic;

public class PetDashObjective : DialogModule
{
    [Header("References:")]
    public Image CrayonEmpty;
    public Image CrayonFill;
    public Transform FXPos;
    public GameObject FXPrefab;

    [EditorReadOnly]
    public int Index = 0;


    [Header("Settings:")]
    public float AnimateScaleTo = 1.1f;
    public float AnimateTime = 0.3f;
    public EaseType AnimateEase = EaseType.EaseInOutQuad;
    public float CompletedDelayTime = 0.28f;
    public float CompletedFXTime = 1f;
    /// <summary>
    /// Applied to each particle renderer in the spawned effect.
    /// </summary>
    public int FXSortOrder = 355;

    private bool _completed = false;
    private RedTween.Set _anim = null;
    private GameObject _fxSpawn = null;


    #region DialogModule Methods

    protected override void Initialize()
	{
        SpawnFX ();
    }

	public override void Terminate()
	{
        if(_fxSpawn != null)
        {
            Destroy(_fxSpawn);
            _fxSpawn = null;
        }

        KillAnimations ();
    }

    #endregion


    #region PetDashObjective Methods

    public void SetColor(Color color)
	{
		CrayonFill.color = color;
    }

    /// <summary>
    /// Only a change from incomplete to complete starts PlayFX; repeated true calls do nothing, and
    /// _completed is updated afterwards in every case.
    /// </summary>
    public void SetObjective(bool completed)
    {
        if(completed && !_completed)
        {
            StartCoroutine(PlayFX());
        }
        else if(!completed)
        {
            CrayonEmpty.gameObject.SetActive(true);
            CrayonFill.gameObject.SetActive(false);

            if(_fxSpawn != null)
            {
                _fxSpawn.SetActive(false);
            }
        }

        _completed = completed;
    }

	void SpawnFX()
    {
        if (_fxSpawn == null)
        {
            _fxSpawn = Instantiate(FXPrefab);
            _fxSpawn.transform.SetParent(FXPos, false);
            _fxSpawn.transform.localPosition = Vector3.zero;
            _fxSpawn.transform.localScale = Vector3.one;

            // GetComponentsInChildren also returns the root's own ParticleSystem, so the root can
            // be listed twice, which only sets its order twice; the null check skips the entry
            // added below when the root has no ParticleSystem.
            var ps = new List<ParticleSystem>(_fxSpawn.GetComponentsInChildren<ParticleSystem>(true));

            ps.Add(_fxSpawn.GetComponent<ParticleSystem>());

            for (int i = 0; i < ps.Count; i++)
            {
                if (ps[i])
                {
                    ParticleSystemRenderer psr = ps[i].GetComponent<ParticleSystemRenderer>();
                    if (psr)
                    {
                        psr.sortingOrder = FXSortOrder;
                    }
                }
            }
        }
    }

    IEnumerator PlayFX()
    {
        if(_fxSpawn == null)
        {
            SpawnFX();
        }

        if(_fxSpawn != null)
        {
            _fxSpawn.SetActive(true);

            yield return new WaitForSeconds(CompletedDelayTime);
            _anim = RedTween.CreateSet("Scale");

            // Each step takes half of AnimateTime, 0.15 s with the default 0.3, scaling up to
            // AnimateScaleTo and back to 1.
            _anim.Track(0, true).AddScaleTo(gameObject, AnimateScaleTo, AnimateTime * 0.5f, AnimateEase);
            _anim.Track(0, true).AddScaleTo(gameObject, 1f, AnimateTime * 0.5f, AnimateEase);
            _anim.Play();

            CrayonEmpty.gameObject.SetActive(false);
            CrayonFill.gameObject.SetActive(true);

            // Waits out the rest of the effect time, 1 − 0.28 = 0.72 s with the defaults, so the
            // effect hides CompletedFXTime after it appeared.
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

    #endregion
}
