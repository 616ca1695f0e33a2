/*
 * Holds a static entry point and the abstract base for pixel filters. BaseImageProcess.Process
 * stores the input PixelArray as Original and then calls the subclass's RunProcess, which in the
 * subclasses shown here writes Filtered. Width and Height read Original, and the result properties
 * read Filtered.
 */
using UnityEngine;

public static class ImageProcessor
{
	public static void Process(Texture2D image, ImageFilter filterType)
	{
		
	}
}
//===================================================================================

public abstract class BaseImageProcess
{
	// PRIVATE && PROTECTED VARS ==================================
	protected PixelArray Original;
	protected PixelArray Filtered;

	// PUBLIC PROPERTIES ==========================================
	public int Width
	{
		get { return Original.W; }
	}
	public int Height
	{
		get { return Original.H; }
	}
	public Texture2D ResultTexture
	{
		// Calls Filtered.CreateTexture on every read, so callers that need the texture often
		// should keep the returned one.
		get { return Filtered.CreateTexture(); }
	}
	public PixelArray ResultPixels
	{
		get { return Filtered; }
	}

	// PUBLIC FUNCTIONS ===========================================
	public void Process(PixelArray img, FilterSettings settings)
	{
		// Original must be set before RunProcess, since subclasses read Width, Height and
		// Original.Pixels during it.
		Original = img;
		RunProcess(settings);
	}

	protected abstract void RunProcess(FilterSettings settings);
}
