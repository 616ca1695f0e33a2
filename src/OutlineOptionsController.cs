/*
 * Drives the outline and shadow passes from a panel of sliders. Initialize stores both process
 * objects and copies the source texture's pixels once. After that, Update compares every slider
 * and the edge-averaging flag with the values last processed. On any change it reruns both passes
 * on that same copy and records the new values. Start caches the histogram images and their sizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutlineOptionsController : MonoBehaviour
{
	public IntSlider LumWhitePointSlider;
	public IntSlider LumBlackPointSlider;
	public IntSlider ColorWhitePointSlider;
	public IntSlider ColorBlackPointSlider;
	/// <summary>
	/// Not a slider: read straight from this field and pushed to OutlineProcess before each run.
	/// </summary>
	public bool AverageEdgeDirections = true;
	public IntSlider PosterizationSlider;
	public IntSlider ShadWhitePointSlider;
	public IntSlider LightWhitePointSlider;
	public IntSlider ShadBlackPointSlider;
	public IntSlider LightBlackPointSlider;
	public IntSlider ShadBlackOutputSlider;
	public IntSlider LightWhiteOutputSlider;
	public RectTransform SatHistogramRect;
	public RectTransform HistogramRect;

	private OutlineProcess _process;
	private ShadowProcess _shadowsProcess;
	/// <summary>
	/// Pixel copy made once in Initialize; both passes read it as their Original and neither writes
	/// back to it.
	/// </summary>
	private PixelArray _original;
	private RawImage _lumHistogramImage;
	private Vector2 _lumHistDims;
	private RawImage _colorHistogramImage;
	private Vector2 _colorHistDims;
	private RawImage _satHistogramImage;
	private Vector2 _satHistDims;
	/// <summary>
	/// Set by Initialize; Update does nothing until then.
	/// </summary>
	private bool _initialized = false;

	/// <summary>
	/// Values of the last processed run, compared every frame in Update. They start at 0 and false,
	/// so the first frame after Initialize reprocesses unless every slider reads 0 and
	/// AverageEdgeDirections is false.
	/// </summary>
	private int OldLumWhitePoint;
	private int OldLumBlackPoint;
	private int OldColorWhitePoint;
	private int OldColorBlackPoint;
	private int OldShadWhitePoint;
	private int OldShadBlackPoint;
	private int OldLightWhitePoint;
	private int OldLightBlackPoint;
	private int OldShadBlackOutput;
	private int OldLightWhiteOutput;
	private int OldPosterization;
	private bool OldAverageEdgeDirections;

	/// <summary>
	/// Each property reads its slider's current value on every access.
	/// </summary>
	public int LumWhitePoint
	{
		get { return LumWhitePointSlider.Value; }
	}
	public int LumBlackPoint
	{
		get { return LumBlackPointSlider.Value; }
	}
	public int ColorWhitePoint
	{
		get { return ColorWhitePointSlider.Value; }
	}
	public int ColorBlackPoint
	{
		get { return ColorBlackPointSlider.Value; }
	}
	public int ShadWhitePoint
	{
		get { return ShadWhitePointSlider.Value; }
	}
	public int ShadBlackPoint
	{
		get { return ShadBlackPointSlider.Value; }
	}
	public int LightWhitePoint
	{
		get { return LightWhitePointSlider.Value; }
	}
	public int LightBlackPoint
	{
		get { return LightBlackPointSlider.Value; }
	}
	public int LightWhiteOutput
	{
		get { return LightWhiteOutputSlider.Value; }
	}
	public int ShadBlackOutput
	{
		get { return ShadBlackOutputSlider.Value; }
	}
	public int PosterizationLevels
	{
		get { return PosterizationSlider.Value; }
	}

	void Start()
	{
		// sizeDelta is read only once here, so later resizing of these rects is not picked up.
		_lumHistogramImage = HistogramRect.gameObject.GetComponent<RawImage>();
		_lumHistDims = HistogramRect.sizeDelta;
		_satHistogramImage = SatHistogramRect.gameObject.GetComponent<RawImage>();
		_satHistDims = SatHistogramRect.sizeDelta;
	}
	public void Initialize(OutlineProcess process, ShadowProcess shadows, Texture2D source, RawImage destination, bool twoPass)
	{
		_process = process;
		_shadowsProcess = shadows;
		// The texture's pixels are read only here; every later rerun works from this copy, not
		// from the texture.
		_original = new PixelArray(source.GetPixels(), new IntVec2(source.width, source.height));
		_initialized = true;
	}
	/// <summary>
	/// Runs both passes without updating the stored last-processed values, so Update may run them
	/// again on the next frame if any slider differs from those values.
	/// </summary>
	public void Process()
	{
		ProcessImage();
	}
		
	void Update()
	{
		if (!_initialized)
			return;
	
		bool doUpdate = false;
		if (LumWhitePoint != OldLumWhitePoint)
			doUpdate = true;
		if (ColorWhitePoint != OldColorWhitePoint)
			doUpdate = true;
		if (LumBlackPoint != OldLumBlackPoint)
			doUpdate = true;
		if (ColorBlackPoint != OldColorBlackPoint)
			doUpdate = true;
		if (AverageEdgeDirections != OldAverageEdgeDirections)
			doUpdate = true;
		if (ShadWhitePoint != OldShadWhitePoint)
			doUpdate = true;
		if (LightWhitePoint != OldLightWhitePoint)
			doUpdate = true;
		if (ShadBlackPoint != OldShadBlackPoint)
			doUpdate = true;
		if (LightBlackPoint != OldLightBlackPoint)
			doUpdate = true;
		if (ShadBlackOutput != OldShadBlackOutput)
			doUpdate = true;
		if (LightWhiteOutput != OldLightWhiteOutput)
			doUpdate = true;
		if (PosterizationLevels != OldPosterization)
			doUpdate = true;

		if (!doUpdate)
			return;
		ProcessImage();


		// Recorded only after ProcessImage returns; if it throws, the old values stay and the next
		// frame tries again.
		OldLumBlackPoint = LumBlackPoint;
		OldLumWhitePoint = LumWhitePoint;
		OldColorWhitePoint = ColorWhitePoint;
		OldColorBlackPoint = ColorBlackPoint;
		OldShadBlackPoint = ShadBlackPoint;
		OldShadWhitePoint = ShadWhitePoint;
		OldShadBlackOutput = ShadBlackOutput;
		OldLightBlackPoint = LightBlackPoint;
		OldLightWhitePoint = LightWhitePoint;
		OldLightWhiteOutput = LightWhiteOutput;
		OldPosterization = PosterizationLevels;
		OldAverageEdgeDirections = AverageEdgeDirections;
	}
	/// <summary>
	/// Both passes run synchronously on the same copy. Each slider value is divided by 255, so a
	/// ShadWhitePoint slider at 51 reaches ShadowProcess as 0.2.
	/// </summary>
	private void ProcessImage()
	{
		// RunProcess reads this flag inside its edge scan, so it must be set before Process is
		// called.
		_process.AverageEdgeDirections = AverageEdgeDirections;
		// Contrasts below the white point draw white and those from the black point on draw black.
		_process.Process(_original, new EdgeSettings { LowContrastCutOff = LumWhitePoint, WhitePoint = LumWhitePoint, BlackPoint = LumBlackPoint });
		// Runs on the same original as the outline pass, not on its output, so the two results are
		// independent layers. The level sliders count 0 to 255, as the shadow pass's histogram does.
		_shadowsProcess.Process(_original, new ShadowSettings
		{
			PosterizeLevels = PosterizationLevels,
			ShadWhitePoint = ShadWhitePoint / 255f,
			ShadBlackPoint = ShadBlackPoint / 255f,
			ShadBlackOutput = ShadBlackOutput / 255f,
			LightWhitePoint = LightWhitePoint / 255f,
			LightBlackPoint = LightBlackPoint / 255f,
			LightWhiteOutput = LightWhiteOutput / 255f
		});
		DemoGame.Inst.LastView();
		Debug.Log("Processing Image...");
	}
	public void ChangeLuminenceWhitePoint(int i)
	{
		
	}
	public void ChangeLuminenceBlackPoint(int i)
	{
		
	}
	public void ChangeSatWhitePoint(int i)
	{
		
	}
	public void ChangeSatBlackPoint(int i)
	{
		
	}
}
