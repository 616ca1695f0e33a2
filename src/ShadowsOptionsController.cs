/*
 * Reruns ShadowProcess whenever its public shadow and highlight fields change. Initialize copies
 * the source pixels once, sets the starting values and processes immediately. Update compares each
 * float with Mathf.Approximately, and the level count exactly, against the values saved by the
 * last ProcessImage. These fields are already on the 0 to 1 scale that ShadowProcess uses.
 */
using UnityEngine;

public class ShadowsOptionsController : MonoBehaviour
{
	public int PosterizeLevels;
	public float ShadWhitePoint;
	public float ShadBlackPoint;
	public float ShadBlackOutput;
	public float LightWhitePoint;
	public float LightBlackPoint;
	public float LightWhiteOutput;
	/// <summary>
	/// Each _old field holds the value of the field it is assigned from in ProcessImage, whatever
	/// its own name says.
	/// </summary>
	private float _oldWhitePoint;
	private float _oldGreyPoint;
	private float _oldBlackOutput;
	private int _oldPosterizelevels;
	private float _oldLightWhitePoint;
	private float _oldLightBlackPoint;
	private float _oldLightWhiteOutput;

	private ShadowProcess _process;
	private PixelArray _original;

	public void Initialize(ShadowProcess process, Texture2D source)
	{
		_process = process;
		_original = new PixelArray(source.GetPixels(), new IntVec2(source.width, source.height));
		// Values are set before the first ProcessImage, which then records them as the last
		// processed.
		SetInitialValues();
		ProcessImage();
	}
	
	private void SetInitialValues()
	{
		// These starting values differ from ShadowProcess's own null-settings defaults, for
		// example 24 levels against 32 and 0.2 against 0.19.
		PosterizeLevels = 24;
		ShadWhitePoint = 0.2f;
		ShadBlackPoint = 0f;
		ShadBlackOutput = 0.3f;
		LightWhitePoint = 1f;
		LightBlackPoint = 0.6f;
		LightWhiteOutput = 0.7f;
	}
	void Start()
	{
		
	}
	
	void Update()
	{
		// Needs Initialize to have run first, because ProcessImage uses the _process and _original
		// it sets.
		bool processImage = false;
		if (!Mathf.Approximately(ShadWhitePoint, _oldWhitePoint))
			processImage = true;
		if (!Mathf.Approximately(ShadBlackOutput, _oldGreyPoint))
			processImage = true;
		if (!Mathf.Approximately(ShadBlackPoint, _oldBlackOutput))
			processImage = true;
		if (!Mathf.Approximately(LightBlackPoint, _oldLightBlackPoint))
			processImage = true;
		if (!Mathf.Approximately(LightWhitePoint, _oldLightWhitePoint))
			processImage = true;
		if (!Mathf.Approximately(LightWhiteOutput, _oldLightWhiteOutput))
			processImage = true;
		if (_oldPosterizelevels != PosterizeLevels)
			processImage = true;
		if(processImage)
			ProcessImage();
	}
	
	private void ProcessImage()
	{
		_process.Process(_original, new ShadowSettings
		{
			PosterizeLevels = PosterizeLevels,
			ShadWhitePoint = ShadWhitePoint,
			ShadBlackPoint = ShadBlackPoint,
			ShadBlackOutput = ShadBlackOutput,
			LightWhitePoint = LightWhitePoint,
			LightBlackPoint = LightBlackPoint,
			LightWhiteOutput = LightWhiteOutput
		});
		DemoGame.Inst.LastView();
		// Stored only after the run; if Process throws, nothing is recorded and Update retries on
		// the next frame.
		_oldWhitePoint = ShadWhitePoint;
		_oldGreyPoint = ShadBlackOutput;
		_oldBlackOutput = ShadBlackPoint;
		_oldPosterizelevels = PosterizeLevels;
		_oldLightBlackPoint = LightBlackPoint;
		_oldLightWhitePoint = LightWhitePoint;
		_oldLightWhiteOutput = LightWhiteOutput;
	}
}
