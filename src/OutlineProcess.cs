/*
 * Turns an image into a dark-on-white outline drawing. RunProcess casts the settings and zeroes a
 * per-pixel contrast grid. ScanThree then measures grayscale contrast around each interior pixel
 * and buckets it into whole numbers. EvaluateContrastPass lifts weak pixels between strong,
 * similar neighbours into ContrastVariance, and MakeResult maps that grid to gray values in
 * Filtered. SelectedPixel is painted red in the result and has its pass values logged. LumTexture
 * rebuilds the same gray map on demand and needs an earlier Process call.
 */
using UnityEngine;

public class OutlineProcess : BaseImageProcess
{
	// PRIVATE VARS ===============================================
	private int[,] ContrastVariance;
	private EdgeSettings _settings;

	// RUNTIME VARS ===============================================
	public IntVec2 SelectedPixel;
	/// <summary>
	/// Number of buckets a 0 to 1 contrast is spread across. Buckets run from 0 to ContrastValues -
	/// 1, and the cut-off and black point from EdgeSettings are compared on this same scale.
	/// </summary>
	public int ContrastValues = 200;
	public int ContrastTolerance = 0;
	public bool AverageEdgeDirections = true;
	/// <summary>
	/// False only while RunProcess is running; it turns true again only if the run finishes without
	/// throwing.
	/// </summary>
	public bool ProcessComplete = true;


	// PUBLIC PROPERTIES ==========================================
	public Texture2D LumTexture
	{
		// Needs ContrastVariance and _settings from an earlier Process. Gives the same gray map as
		// MakeResult, but without the red marker.
		get
		{
			var lumImage = new PixelArray(new IntVec2(Width, Height), Color.white);
			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < Height; j++)
				{
					// Normalized Luminence value
					float lumVal = 1f - GetNormalizedContrastValue(ContrastVariance[i,j], _settings.LowContrastCutOff, _settings.BlackPoint);
					lumImage.Pixels[i,j] = new Color(lumVal, lumVal, lumVal);
				}
			}
			return lumImage.CreateTexture();
		}
	}

	protected override void RunProcess(FilterSettings settings)
	{
		ProcessComplete = false;
		ProcessSettings(settings);
		// Cells the scans never reach, the outer two columns and rows, keep 0 and so draw white
		// whenever the cut-off is 0 or more.
		ContrastVariance = new int[Width,Height];
		for (int i = 0; i < Width; i++)
		{
			for(int j = 0; j < Height; j++)
			{
				ContrastVariance[i,j] = 0;
			}
		}

		// ScanThree must run before MakeResult, because MakeResult reads the ContrastVariance that
		// ScanThree's second pass writes.
		ScanThree();
		MakeResult();
		ProcessComplete = true;
	}

	private void ProcessSettings(FilterSettings settings)
	{
		// settings must be an EdgeSettings; any other FilterSettings type makes this cast throw.
		_settings = (EdgeSettings) settings;
	}

	// Scan for high-contrast regions
	private void ScanThree()
	{
		// A three-pixel border is left at 0, because EvaluateLumEdge reads up to three pixels away
		// in each direction.
		int[,] contrastBucket = new int[Width,Height];

		for (int i = 3; i < Width - 3; i++)
		{
			for (int j = 3; j < Height - 3; j++)
			{
				float contrast = EvaluateLumEdge(i,j);

				// Primary Evaluation Data
				int eval = CalculateContrastBucket(contrast);
				contrastBucket[i,j] = eval;
			}
		}

		EvaluateContrastPass(contrastBucket);
	}
	private float EvaluateLumEdge(int col, int row)
	{
		float lowContrastTolerance = 0.075f;
		float highContrastTolerance = 0.5f;

		// Pixels
		float left = Original.Pixels[col - 1, row].grayscale;
		float right = Original.Pixels[col + 1, row].grayscale;
		float left2 = Original.Pixels[col - 2, row].grayscale;
		float right2 = Original.Pixels[col + 2, row].grayscale;
		float left3 = Original.Pixels[col - 3, row].grayscale;
		float right3 = Original.Pixels[col + 3, row].grayscale;
		float below = Original.Pixels[col, row - 1].grayscale;
		float above = Original.Pixels[col, row + 1].grayscale;
		float below2 = Original.Pixels[col, row - 2].grayscale;
		float above2 = Original.Pixels[col, row + 2].grayscale;
		float below3 = Original.Pixels[col, row - 3].grayscale;
		float above3 = Original.Pixels[col, row + 3].grayscale;

		// Plain edge strength: the grayscale change across the pixel, horizontally and vertically.
		float horizDiff = Mathf.Abs(left - right);
		float vertDiff = Mathf.Abs(below - above);

		if (AverageEdgeDirections)
		{
			// Means of the three pixels on each side, each taken with a factor of 0.33.
			float leftAvg = Mathf.Abs((left + left2 + left3) * 0.33f - (right + right2 + right3) * 0.33f);
			float aboveAvg = Mathf.Abs((below + below2 + below3) * 0.33f - (above + above2 + above3) * 0.33f);

			// When the wider means barely differ (below 0.075) and the close difference is under
			// 0.5, the difference is damped by multiplying it by itself plus 0.25, a factor under
			// 0.75. For example, 0.2 becomes 0.2 * 0.45 = 0.09. A difference of 0.5 or more, or
			// one backed by the wider means, passes unchanged.
			if (leftAvg < lowContrastTolerance && horizDiff < highContrastTolerance)
			{
				horizDiff *= horizDiff + 0.25f;
			}
			if (aboveAvg < lowContrastTolerance && vertDiff < highContrastTolerance)
			{
				vertDiff *= vertDiff + 0.25f;
			}
		}

		// Return
		return Mathf.Max(horizDiff, vertDiff);
	}

	void ShowSelected()
	{
	}

	/// <summary>
	/// Second pass over the buckets. A pixel takes the rounded mean of its left and right, or its
	/// below and above, neighbours when three things hold: both are above 15, both exceed the
	/// pixel's bucket plus 5, and they differ by less than 5 plus half their mean. Example: left
	/// 40, right 50 and bucket 10 give current 15 and mean 45; the difference of 10 is under 27.5,
	/// so the pixel becomes 45. If both directions qualify, the larger mean wins.
	/// </summary>
	private void EvaluateContrastPass(int[,] C)
	{
		int contrastCutoff = 15;
		int tol = 5;
		// Starts two in from each edge so that neighbours at plus or minus one stay inside the
		// grid; the bucket grid holds 0 wherever the first pass skipped.
		for (int col = 2; col < Width - 2; col++)
		{
			for (int row = 2; row < Height - 2; row++)
			{
				// The +5 means a neighbour counts as stronger only when it beats this pixel's
				// bucket by more than 5.
				int current = C[col,row] + 5;

				// Horizontal
				int tempLeft = C[col - 1, row];
				int tempRight = C[col + 1, row];
				int horizVal = Mathf.RoundToInt((tempLeft + tempRight) * 0.5f);
				int horizDiff = Mathf.Abs(tempLeft - tempRight);
				float horizLimit = tol + horizVal * 0.5f;
				bool useHorizGrad = (tempLeft > contrastCutoff &&
									tempRight > contrastCutoff &&
									tempLeft > current &&
									tempRight > current &&
									horizDiff < horizLimit);

				// Vertical
				int tempBelow = C[col, row - 1];
				int tempAbove = C[col, row + 1];
				int vertVal = Mathf.RoundToInt((tempBelow + tempAbove) * 0.5f);
				int vertDiff = Mathf.Abs(tempBelow - tempAbove);
				float vertLimit = tol + vertVal * 0.5f;
				bool useVertGrad = (tempBelow > contrastCutoff &&
									tempAbove > contrastCutoff &&
									tempBelow > current &&
									tempAbove > current &&
									vertDiff < vertLimit);

				// Output
				if (useHorizGrad && useVertGrad)
				{
					ContrastVariance[col, row] = Mathf.Max(horizVal, vertVal);
				}
				else if (useHorizGrad)
				{
					ContrastVariance[col, row] = horizVal;
				}
				else if (useVertGrad)
				{
					ContrastVariance[col, row] = vertVal;
				}
				else
				{
					// No neighbors, average with current pixel
					if (horizVal - current > 50)
					{
						// Applies when the horizontal neighbour mean beats current by more than
						// 50: a mean of 100 and a bucket of 25 give current 30, a gap of 70, and a
						// result of 65. The vertical mean is checked only if this fails. Otherwise
						// the pixel keeps its own bucket, without the +5.
						ContrastVariance[col, row] = Mathf.RoundToInt((horizVal + current) * 0.5f);
					}
					else if (vertVal - current > 50)
					{
						ContrastVariance[col, row] = Mathf.RoundToInt((vertVal + current) * 0.5f);
					}
					else
						ContrastVariance[col, row] = C[col, row];
				}

				// Debug trace for the single pixel at SelectedPixel, which MakeResult also paints
				// red.
				if (col == SelectedPixel.x && row == SelectedPixel.y)
				{
					Debug.Log(	"Selected Pixel: " + current +
								"\nLeft Px: " + tempLeft.ToString() + " - Right Px: " + tempRight.ToString() +
								"\nUseHorz: " + useHorizGrad.ToString() + " Horz Val: " + horizVal + " Horz Diff: " + horizDiff + " Horz Lim: " + horizLimit +
								"\nBelow Px: " + tempBelow.ToString() + " - Above Px: " + tempAbove.ToString() + 
								"\nUseVert: " + useVertGrad.ToString() + " Vert Val: " + vertVal + " Vert Diff: " + vertDiff + " Vert Lim: " + vertLimit + "\n");
				}
			}
		}
	}

	// Turns the normalized luminence difference value into a whole number for bucketing
	private int CalculateContrastBucket(float contrast)
	{
		// With ContrastValues at 200, a contrast of 0.09 gives bucket 18, while a contrast of 1
		// gives 200 and is clamped to 199.
		float conVal = contrast * ContrastValues;
		int bucket = Mathf.RoundToInt(conVal);
		if (bucket >= ContrastValues)
			bucket = ContrastValues - 1;
		if (bucket < 0)
			bucket = 0;
		return bucket;
	}

	void MakeResult()
	{
		Filtered = new PixelArray(new IntVec2(Width, Height), Color.white);
		for (int i = 0; i < Width; i++)
		{
			int cutOff = _settings.LowContrastCutOff;
			for (int j = 0; j < Height; j++)
			{
				// Normalized Luminence value
				float lumVal = GetNormalizedContrastValue(ContrastVariance[i,j], cutOff, _settings.BlackPoint);
				// Inverted so that strong contrast draws dark. With a cut-off of 20 and a black
				// point of 60, a value of 40 draws mid gray, and any value at or above 60 draws
				// black.
				float res = 1f - lumVal;
				Color c = new Color(res, res, res, 1f);
				Filtered.Pixels[i,j] = c;

				if (i == SelectedPixel.x && j == SelectedPixel.y)
				{
					Filtered.Pixels[i,j] = Color.red;
				}
			}
		}
	}
	/// <summary>
	/// Clamps the value into min to max and scales it to 0 to 1: a value of 40 with min 20 and max
	/// 60 gives 20 / 40 = 0.5. Values at or below min give 0, and values at or above max give 1.
	/// </summary>
	private float GetNormalizedContrastValue(int actualValue, int min, int max)
	{
		int clampedVal = Mathf.Clamp(actualValue, min, max);
		float result = (float)(clampedVal - min) / (float)(max - min);

		return result;
	}
}
