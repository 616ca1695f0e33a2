/*
 * Produces a shadow layer, and optionally a highlight layer, from an image's grayscale. RunProcess
 * fills the desaturated and posterized grids first, because the histogram and both level steps
 * read them. It then counts a 256-bucket histogram of the unposterized gray and maps posterized
 * shadows into Filtered. It builds Highlights only when EvaluateHighlights is set, and otherwise
 * leaves the previous Highlights in place. GetHistogram needs a completed run.
 */
using UnityEngine;

public class ShadowProcess : BaseImageProcess
{
	// PRIVATE VARS ===============================================
	private Color[,] _desaturated;
	/// <summary>
	/// These grids are Width by Height and are reallocated on every run.
	/// </summary>
	private Color[,] _posterized;
	private Color[,] _levelsAdjusted;
	private PixelArray _highlights;
	/// <summary>
	/// 256 buckets counting unposterized gray levels, filled by AnalyzeLevelsDistribution.
	/// </summary>
	private int[] _levelsHist;
	private ShadowSettings _settings;

	// PUBLIC VARS ================================================
	public bool ProcessComplete = true;
	
	// PUBLIC PROPERTIES ==========================================
	public PixelArray Highlights
	{
		// Null until a run with EvaluateHighlights set; a later run without that flag keeps the
		// older layer.
		get { return _highlights; }
	}
	
	// PROTECTED METHODS ==========================================
	protected override void RunProcess(FilterSettings settings)
	{
		ProcessComplete = false;
		ProcessSettings(settings);
		_desaturated = new Color[Width,Height];
		_posterized = new Color[Width, Height];
		_levelsAdjusted = new Color[Width, Height];

		Posterize();
		AnalyzeLevelsDistribution();
		AdjustShadowLevels();
		if (_settings.EvaluateHighlights)
		{
			AdjustHighlightLevels();
		}

		// Filtered wraps the shadow grid only; the highlight layer is reachable only through
		// Highlights.
		Filtered = new PixelArray(_levelsAdjusted, new IntVec2(Width, Height));
		ProcessComplete = true;
	}

	private void ProcessSettings(FilterSettings settings)
	{
		_settings = (ShadowSettings) settings;
		// Null settings fall back to fixed defaults.
		if (_settings == null)
		{
			_settings = new ShadowSettings();
			_settings.PosterizeLevels = 32;
			_settings.ShadWhitePoint = 0.19f;
			_settings.ShadBlackPoint = 0.1f;
			_settings.ShadBlackOutput = 0.29f;
			_settings.LightWhitePoint = 0.99f;
			_settings.LightBlackPoint = 0.59f;
			_settings.LightWhiteOutput = 0.7f;
		}
	}


	// PUBLIC METHODS =============================================
	public Texture2D GetHistogram()
	{
		Texture2D texture = ImageUtil.GetHistogramAsTexture(_levelsHist, new IntVec2(100, 256), Color.white, Color.red);
		return texture;
	}
	private void AnalyzeLevelsDistribution()
	{
		_levelsHist = new int[256];
		for (int i = 0; i < Width; i++)
		{
			for (int j = 0; j < Height; j++)
			{
				// Get 256bit value for each pixel in the desaturated image
				float f = _desaturated[i,j].r * 256f;
				// Scaling by 256 and flooring puts a gray of 0.5 in bucket 128; pure white gives
				// 256, which the clamp moves into bucket 255.
				int j2 = Mathf.FloorToInt(f);
				j2 = Mathf.Clamp(j2, 0, 255);

				// Add to histogram bucket
				_levelsHist[j2]++;
			}
		}

	}

	// PRIVATE METHODS ==========================================
	private void Posterize()
	{
		// Step between the allowed grays. With 32 levels the step is 0.03125, so a gray of 0.1
		// floors to 3 steps, 0.09375, while a gray of 1 stays 1. That gives levels plus one
		// possible values.
		float posterDivStep = 1f / _settings.PosterizeLevels;
		// Create a finite set of grey values
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				// Values 0 - 1
				float gray = Original.Pixels[x,y].grayscale;
				// The unposterized gray is kept for the histogram.
				_desaturated[x, y] = new Color(gray, gray, gray, 1f);
				int _grayInt = Mathf.FloorToInt(gray / posterDivStep);
				float val = posterDivStep * _grayInt;
				_posterized[x, y] = new Color(val, val, val, 1f);
			}
		}
	}
	private void AdjustShadowLevels()
	{
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				// Anything above the shadow white point counts as no shadow and draws white.
				if (_posterized[x,y].r > _settings.ShadWhitePoint)
				{
					_levelsAdjusted[x, y] = Color.white;
				}
				else
				{
					float posterizedValue = _posterized[x,y].r;
					// InverseLerp clamps to 0 to 1, so every gray at or below ShadBlackPoint lands
					// on ShadBlackOutput, the darkest shade this layer draws. With the defaults
					// 0.1, 0.19 and 0.29, a gray of 0.15625 gives t of 0.625 and an output of
					// about 0.734.
					float lerpValue = Mathf.InverseLerp(_settings.ShadBlackPoint, _settings.ShadWhitePoint, posterizedValue);
					float colorVal = Mathf.Lerp(_settings.ShadBlackOutput, 1f, lerpValue);
					_levelsAdjusted[x, y] = new Color(colorVal, colorVal, colorVal, 1f);
				}
			}
		}
	}
	private void AdjustHighlightLevels()
	{
		_highlights = new PixelArray(new IntVec2(Width, Height), Color.white);
		for (int x = 0; x < Width; x++)
		{
			for (int y = 0; y < Height; y++)
			{
				// Grays below LightBlackPoint are not highlight and draw black.
				if (_posterized[x,y].r < _settings.LightBlackPoint)
				{
					_highlights.Pixels[x, y] = Color.black;
				}
				else
				{
					float posterizedValue = _posterized[x,y].r;
					// Highlights rise from black up to LightWhiteOutput and never past it. With
					// the defaults 0.59, 0.99 and 0.7, a gray of 0.8125 gives t of about 0.556 and
					// an output of about 0.389.
					float lerpValue = Mathf.InverseLerp(_settings.LightBlackPoint, _settings.LightWhitePoint, posterizedValue);
					float colorVal = Mathf.Lerp(0f, _settings.LightWhiteOutput, lerpValue);
					_highlights.Pixels[x,y] = new Color(colorVal, colorVal, colorVal, 1f);
				}
			}
		}
	}
}
