/*
 * A full-screen loading dialog. On entering, a half-second tween raises the background material's
 * "_FadeAmount" from -0.05 to 1.1 while the spinner fades in. On exiting, the reverse tween runs,
 * the open sound is scheduled 0.2 s later and the spinner fades out; Entered and Exited fire when
 * each tween ends. Every frame it spins the spinner and, while the progress group is visible,
 * copies the asset-bundle download progress into the slider and swaps in a random tip string every
 * DownloadTextTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;
using Red;

public class LoadingScreen_Ctrl : DialogController
{
    public GameObject Background;
    public GameObject Spinner;
    public GameObject ProgressGrp;
    public Slider ProgressBar;
    public Text ProgressText;
    public string[] ProgressDownloadText;

    /// <summary>
    /// A per-dialog copy of the background material, so setting _FadeAmount here does not change
    /// the shared asset.
    /// </summary>
    private Material _backgroundMat;
    private Vector3 _spinEulers = Vector3.zero;
    /// <summary>
    /// Starts far in the past, so the first Update with the progress group shown picks new text at
    /// once: Time.time plus 1000 is at least 4.
    /// </summary>
    private float _lastTextTime = -1000f;
    private GradientEffect _gradientEffect = null;

    /// <summary>
    /// The dissolve parameter runs slightly beyond 0 and 1 at both ends of the tween.
    /// </summary>
    private const float _dissolveMin = -0.05f;
    private const float _dissolveMax = 1.1f;

    public float DownloadTextTime = 4f;


    protected override bool OnInitialize()
    {
        Image backgroundImg = Background.GetComponent<Image>();
        if (backgroundImg != null)
        {
            // Instantiate copies the material, and assigning the copy back makes this Image render
            // with it.
            _backgroundMat = Instantiate(backgroundImg.material);
            backgroundImg.material = _backgroundMat;
        }

        _gradientEffect = Background.GetComponent<GradientEffect>();

        return true;
    }

    protected override void OnTerminate()
    {

    }

    protected override void OnEnter()
    {
        RedTween.Set tween = RedTween.CreateSet("LoadingEnterAnim");

        tween.Track().AddStepFunction((percent) =>
        {
            if (_backgroundMat != null)
            {
                // Example: at percent 0.5 the fade amount is -0.05 + 0.5 × 1.15 = 0.525.
                float dissolveAmount = Mathf.Lerp(_dissolveMin, _dissolveMax, percent);
                _backgroundMat.SetFloat("_FadeAmount", dissolveAmount);
            }

            // ForceEnd stops the tween rather than letting it keep animating a deactivated dialog.
            if (!gameObject.activeInHierarchy)
            {
                tween.ForceEnd();
            }
        }, 0.5f, EaseType.EaseOutQuart);

        tween.SetEndAction(Entered);

        tween.Play();

        SpinnerShow();
    }

    protected override void OnExit()
    {
        RedTween.Set tween = RedTween.CreateSet("LoadingExitAnim");

        tween.Track().AddStepFunction((percent) =>
        {
            if (_backgroundMat != null)
            {
                float dissolveAmount = Mathf.Lerp(_dissolveMax, _dissolveMin, percent);
                _backgroundMat.SetFloat("_FadeAmount", dissolveAmount);
            }

            if (!gameObject.activeInHierarchy)
            {
                tween.ForceEnd();
            }
        }, 0.5f, EaseType.EaseInQuart);

        tween.SetEndAction(Exited);

        tween.Play();

        // Unity cannot start a coroutine on an inactive GameObject, so the sound is skipped when
        // the dialog is hidden.
        if(gameObject.activeInHierarchy)
        { 
            StartCoroutine(DelayPlaySound(0.2f, SoundId.General_LoadingOpen));
        }

        SpinnerHide();
    }

    private System.Collections.IEnumerator DelayPlaySound(float delay, SoundId sfx)
    {
        yield return new WaitForSeconds(delay);
        Managers.SoundManager.PlaySound(sfx);
    }

    // Use this for initialization
    void Start()
    {
        SetRandomDownloadText();
    }

    void Update()
    {
        if (ProgressGrp.gameObject.activeInHierarchy)
        { 
            float progress = AssetBundleManager.DownloadProgressFromSnapshot();
            ProgressBar.value = progress;
            Debug.Log("----- DOWNLOADING... " + Mathf.RoundToInt(ProgressBar.value*100));
            if(Time.time - _lastTextTime >= DownloadTextTime)
            {
                _lastTextTime = Time.time;
                SetRandomDownloadText();
            }
        }

        // The spinner turns six degrees per frame. After -360 the next step gives -366, which
        // fails the bound check and resets to 0, so the stored angle stays between -360 and 0.
        _spinEulers.z -= 6f;
        if (_spinEulers.z < -360f)
        {
            _spinEulers.z = 0f;
        }
        Quaternion spinQuat = Spinner.transform.localRotation;
        spinQuat.eulerAngles = _spinEulers;
        Spinner.transform.localRotation = spinQuat;        


    }


    private void SetRandomDownloadText()
    {
        // Random.Range with int bounds excludes the maximum, so it picks an index from 0 to
        // Length-1; the chosen line is shown upper-cased.
        ProgressText.text = ProgressDownloadText[UnityEngine.Random.Range (0, ProgressDownloadText.Length)].ToUpper ();
    }

    public void SetGradient(Gradient gradient)
    {
        // Ignores the call when OnInitialize found no GradientEffect or when the gradient is null.
        if(_gradientEffect != null && gradient != null)
        {
            _gradientEffect.EffectGradient = gradient;
        }
    }

    private void EnterAnim()
    {
    
    }

    private void ExitAnim()
    {
    
    }

    private void SpinnerShow()
    {
        // Snaps the spinner to transparent, waits 0.25 s, then fades it in over 0.25 s;
        // SpinnerHide mirrors this, starting fully opaque.
        Graphic spinGraphic = Spinner.GetComponent<Graphic>();

        RedTween.Set showAnim = RedTween.CreateSet("SpinnerShow");

        // Hide it first.
        showAnim.Track().AddUIFadeTo(spinGraphic, 0f, 0f);

        showAnim.Track().AddWait(0.25f);

        showAnim.Track().AddUIFadeTo(spinGraphic, 1f, 0.25f); 

        showAnim.Play();
    }

    private void SpinnerHide()
    {
        Graphic spinGraphic = Spinner.GetComponent<Graphic>();

        RedTween.Set showAnim = RedTween.CreateSet("SpinnerHide");

        showAnim.Track().AddUIFadeTo(spinGraphic, 1f, 0f);

        showAnim.Track().AddWait(0.25f);

        showAnim.Track().AddUIFadeTo(spinGraphic, 0f, 0.25f); 

        showAnim.Play();
    }
}
