using Red;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Animates a dissolve shader value on a per-instance copy of a material over FadeTime with easing,
/// then invokes OnComplete. Fading in runs the value from -0.05 to 1.1, and fading out runs it the
/// other way.
/// </summary>
public class UIFadeDissolve : MonoBehaviour
{
	[Header("References:")]
	public Image					BackgroundImage;
	public Material					LoaderDissolveMat;
	public UnityEvent				OnComplete;

	private Material				_backgroundMat;

	private const float				_dissolveMin = -0.05f;
	private const float				_dissolveMax = 1.1f;

	[Header("Settings:")]
	public bool						PlayOnEnable = true;
	public float					FadeTime = 1.0f;
	public bool						FadeIn = true;
	public EaseType					FadeInEase = EaseType.EaseOutQuart;
	public EaseType					FadeOutEase = EaseType.EaseInQuart;

	public string					DissolveShaderFadeName = "_FadeAmount";

	private void OnEnable ()
	{
		if (PlayOnEnable)
		{
			Play();
		}
	}

	public void Play ()
	{
		if (BackgroundImage != null && _backgroundMat == null)
		{
			// The copy is made only once per component, and later Play calls reuse it.
			_backgroundMat = UnityEngine.Object.Instantiate(LoaderDissolveMat); //We need to instantiate a copy of the material so that each instance dissolves independently
			BackgroundImage.material = _backgroundMat;
		}

		RedTween.StepFunction((percent) => 
			{
				// With no BackgroundImage there is no material, so the steps change nothing, but
				// OnComplete still runs.
				if (_backgroundMat != null)
				{
					// For example, at percent 0.5 while fading in, the value is -0.05 + 1.15 × 0.5
					// = 0.525.
					float dissolveValue = FadeIn ? Mathf.Lerp(_dissolveMin, _dissolveMax, percent) : Mathf.Lerp(_dissolveMax, _dissolveMin, percent);
					_backgroundMat.SetFloat (DissolveShaderFadeName, dissolveValue);
				}
			}, FadeTime, FadeIn ? FadeInEase : FadeOutEase, () => { if (OnComplete != null) { OnComplete.Invoke(); } });

	}
}
