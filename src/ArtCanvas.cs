/*
 * Runs a photo through outline and shadow processing and shows the original, an intermediate stage
 * or a composited result in BackgroundImage. ProcessImage creates new OutlineProcess and
 * ShadowProcess objects and hands them, with the image, to OutlinesController. It can first seed
 * the sliders from values stored by SetDefaults, then runs the controller, and only after that do
 * the View methods have data to show. Each View method swaps BackgroundImage.texture, records
 * LastView so ViewLast can replay it, and moves the green highlight across ViewButtons. The
 * composite views rebuild their PixelArrays on every call by chaining the Merge methods pixel by
 * pixel over the outline result's width and height.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ArtCanvas : MonoBehaviour
{
    public RawImage			BackgroundImage;
	public Canvas			MyCanvas;
	public RectTransform	PageRect;
    public OutlineOptionsController OutlinesController;
    public ShadowsOptionsController ShadowController;
    public List<Button> ViewButtons;

    /// <summary>
    /// Kept by ProcessImage so ViewOriginal can show the unprocessed image again after other views.
    /// </summary>
    Texture2D                       OriginalTexture;
    OutlineProcess                  LineProcess;
    ShadowProcess                   Shadows;
    /// <summary>
    /// Activate resets this to None, which ViewLast treats the same as the original view.
    /// </summary>
    ViewType                        LastView = ViewType.None;
    /// <summary>
    /// Index into ViewButtons of the button currently tinted green; starting at 0 means the first
    /// HighlightButton call whitens button 0.
    /// </summary>
    int                             _highlighted = 0;

    /// <summary>
    /// Gates ButtonView: ProcessImage and ViewLast set it, Deactivate clears it.
    /// </summary>
    bool processComplete = false;

    /// <summary>
    /// Slider defaults stored by SetDefaults; they reach the sliders only when ProcessImage runs
    /// with SetSettings true.
    /// </summary>
    int _LWP;
    int _LBP;
    int _CWP;
    int _CBP;
    int _PL;
    int _SWP;
    int _SBP;
    int _SBO;
    int _HWP;
    int _HBP;
    int _HWO;
    /// <summary>
    /// Written by SelectPoint and copied into the OutlineProcess that the next ProcessImage call
    /// creates.
    /// </summary>
    IntVec2 _selectedPixel;


    /// <summary>
    /// Only stores the values, so it must be called before ProcessImage for them to take effect
    /// there.
    /// </summary>
    public void SetDefaults(int LWP, int LBP, int CWP, int CBP, int PL, int SWP, int SBP, int SBO, int HWP, int HBP, int HWO)
    {
        _LWP = LWP;
        _LBP = LBP;
        _CWP = CWP;
        _CBP = CBP;
        _PL  = PL;
        _SWP = SWP;
        _SBP = SBP;
        _HWP = HWP;
        _HBP = HBP;
        _SBO = SBO;
        _HWO = HWO;
    }

    /// <summary>
    /// Maps each stored value to one slider: the L pair to the luminance points, the C pair to the
    /// colour points, PL to posterization, the S and H pairs to the shadow and light points, and
    /// SBO and HWO to the two output sliders.
    /// </summary>
    private void ApplySettings()
    {
        OutlinesController.LumWhitePointSlider.ChangeDefaultValue(_LWP);
        OutlinesController.LumBlackPointSlider.ChangeDefaultValue(_LBP);

        OutlinesController.ColorWhitePointSlider.ChangeDefaultValue(_CWP);
        OutlinesController.ColorBlackPointSlider.ChangeDefaultValue(_CBP);

        OutlinesController.PosterizationSlider.ChangeDefaultValue(_PL);

        OutlinesController.ShadWhitePointSlider.ChangeDefaultValue(_SWP);
        OutlinesController.ShadBlackPointSlider.ChangeDefaultValue(_SBP);
        OutlinesController.LightWhitePointSlider.ChangeDefaultValue(_HWP);
        OutlinesController.LightBlackPointSlider.ChangeDefaultValue(_HBP);

        OutlinesController.ShadBlackOutputSlider.ChangeDefaultValue(_SBO);
        OutlinesController.LightWhiteOutputSlider.ChangeDefaultValue(_HWO);
    }

	void Start()
    {
    }
	
	void Update()
    {
	}

	public void Activate()
	{
		gameObject.SetActive(true);
        Debug.Log("Initializing Art Canvas");
        LastView = ViewType.None;
    }

    /// <summary>
    /// Clearing processComplete makes ButtonView ignore clicks until the next ProcessImage or
    /// ViewLast.
    /// </summary>
    public void Deactivate()
    {
        gameObject.SetActive(false);

        processComplete = false;
    }

    public void Initialize()
    {
        Debug.Log("Initializing Art Canvas");
    }

    /// <summary>
    /// Order matters here: SelectedPixel must be on the new OutlineProcess before
    /// OutlinesController.Initialize receives it, and ApplySettings must change the slider defaults
    /// before Process runs so that run uses them. Each call replaces LineProcess and Shadows, so
    /// earlier results are no longer reachable from the View methods.
    /// </summary>
    public void ProcessImage(Texture2D image, bool twoPass, bool SetSettings, bool scale)
    {
        if(scale)
            ScaleImage(image);
        OriginalTexture = image;

        LineProcess = new OutlineProcess();
        Shadows = new ShadowProcess();
        LineProcess.SelectedPixel = _selectedPixel;

		OutlinesController.Initialize(LineProcess, Shadows, image, BackgroundImage, twoPass);
        if (SetSettings)
        {
            ApplySettings();
        }
		OutlinesController.Process ();
        processComplete = true;
    }

    static void ScaleImage(Texture2D img)
    {
    }

    /// <summary>
    /// Whitens the previously highlighted button before greening button i; i must be a valid index
    /// into ViewButtons and each button needs an Image component.
    /// </summary>
    public void HighlightButton(int i)
    {
        ViewButtons[_highlighted].gameObject.GetComponent<Image>().color = Color.white;
        ViewButtons[i].gameObject.GetComponent<Image>().color = Color.green;
        _highlighted = i;
    }

    /// <summary>
    /// Button numbers start at 1 while HighlightButton indices start at 0, so button 4 lands in
    /// ViewOutlines, which highlights index 3. Any number outside 1 to 9, including 0, falls
    /// through to ViewCompositeFinal. The calls go through DemoGame.Inst.PhotoScene.FilterDialog
    /// rather than straight to this instance.
    /// </summary>
    public void ButtonView(int btn)
    {
        // The View methods read LineProcess and Shadows, so clicks before processing has finished
        // are dropped.
        if (!processComplete)
            return;

        switch (btn)
        {
            case 1:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewOriginal();
                break;
            case 2:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewLumOutlines();
                break;
            case 3:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewColorOutlines();
                break;
            case 4:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewOutlines();
                break;
            case 5:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewShadows();
                break;
            case 6:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewHighlights();
                break;
            case 7:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewCompositeShadows();
                break;
            case 8:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewCompositeFinal();
                break;
            case 9:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewCompositeCrayon();
                break;
            default:
                DemoGame.Inst.PhotoScene.FilterDialog.ViewCompositeFinal();
                break;
        }
    }

    public void ViewOriginal()
    {
        Debug.Log("View Original");
        BackgroundImage.texture = OriginalTexture;
        LastView = ViewType.Original;
        HighlightButton(0);
    }

    public void ViewLumOutlines()
    {
        Debug.Log("View Outlines");

        BackgroundImage.texture = LineProcess.LumTexture;
        LastView = ViewType.LumOutline;
        HighlightButton(1);
    }

    public void ViewColorOutlines()
    {
        Debug.Log("View Outlines");

        LastView = ViewType.ColorOutline;
        HighlightButton(2);
    }

    public void ViewOutlines()
    {
        Debug.Log("View Outlines");

        BackgroundImage.texture = LineProcess.ResultTexture;
        LastView = ViewType.Outline;
        HighlightButton(3);
    }

    public void ViewShadows()
    {
        Debug.Log("View Shadows");

        BackgroundImage.texture = Shadows.ResultTexture;
        LastView = ViewType.Shadow;
        HighlightButton(4);
    }

    public void ViewHighlights()
    {
        Debug.Log("View Highlights");

        // Builds a new texture from the highlight pixels on every call.
        BackgroundImage.texture = Shadows.Highlights.CreateTexture();
        LastView = ViewType.Highlight;
        HighlightButton(5);
    }

    public void ViewCompositeShadows()
    {
        // The multiply pass is recomputed each time this view is shown.
        PixelArray preColor = MergeShadows();
        BackgroundImage.texture = preColor.CreateTexture();
        LastView = ViewType.CompositeShadow;
        HighlightButton(6);
    }

    public void ViewCompositeFinal()
    {
         // Shadows are multiplied in first, then the highlights are screened over that result.
         PixelArray preColor = MergeShadows();
         PixelArray Final = MergeHighlights(preColor);

         BackgroundImage.texture = Final.CreateTexture();
         LastView = ViewType.CompositeFinal;
        HighlightButton(7);
    }

    public void ViewCompositeCrayon()
    {
        // Four passes in order: multiply shadows, screen highlights, multiply by the Crayon
        // texture, then soft-light the highlights again; each pass allocates a new PixelArray.
        PixelArray preColor = MergeShadows();
        PixelArray preCrayon = MergeHighlights(preColor);
        PixelArray preCrayon2 = MergeColor(preCrayon);
        PixelArray Final = MergeColorHighlights(preCrayon2);

        BackgroundImage.texture = Final.CreateTexture();
        LastView = ViewType.CompositeFinal;
        HighlightButton(8);
    }

    /// <summary>
    /// Also marks processing complete, so ButtonView responds again after Deactivate without a new
    /// ProcessImage. A LastView of None, as left by Activate, falls to ViewOriginal.
    /// </summary>
    public void ViewLast()
    {
        processComplete = true;

        switch (LastView)
        {
            case ViewType.Original:
                ViewOriginal();
                break;
            case ViewType.LumOutline:
                ViewLumOutlines();
                break;
            case ViewType.ColorOutline:
                ViewColorOutlines();
                break;
            case ViewType.Outline:
                ViewOutlines();
                break;
            case ViewType.Shadow:
                ViewShadows();
                break;
            case ViewType.Highlight:
                ViewHighlights();
                break;
            case ViewType.CompositeShadow:
                ViewCompositeShadows();
                break;
            case ViewType.CompositeFinal:
                ViewCompositeFinal();
                break;
            default:
                ViewOriginal();
                break;
        }
    }

    public void ChangeImage()
    {
        DemoGame.Inst.PhotoScene.ChangeImage();
    }

    // Shadow multiplied with image process
    public PixelArray MergeShadows()
    {
        // The output takes the outline result's size; Shadows.ResultPixels must be at least that
        // large, or the indexing below fails.
        PixelArray resultArray = new PixelArray(
            new IntVec2(LineProcess.Width, LineProcess.Height));


        for (int i = 0; i < LineProcess.Width; i++)
        {
            for (int y = 0; y < LineProcess.Height; y++)
            {
                Color outlinePixel = LineProcess.ResultPixels.Pixels[i, y];
                Color shadowPixel = Shadows.ResultPixels.Pixels[i, y];
                Color resultPixel = ImageUtil.Multiply(outlinePixel, shadowPixel);
                resultArray.Pixels[i, y] = resultPixel;
            }
        }

        return resultArray;
    }

    public PixelArray MergeColor(PixelArray shadowPass)
    {
        PixelArray resultArray = new PixelArray(
            new IntVec2(LineProcess.Width, LineProcess.Height));
        // The Crayon texture is loaded from Resources on every call. It must be readable for
        // GetPixels and at least as large as the outline result, because it is indexed with the
        // same coordinates.
        Texture2D crayon = Resources.Load("Crayon") as Texture2D;
        PixelArray crayonArray = new PixelArray(crayon.GetPixels(), new IntVec2(crayon.width,crayon.height));

        for (int i = 0; i < LineProcess.Width; i++)
        {
            for (int y = 0; y < LineProcess.Height; y++)
            {
                Color shadowPixel = shadowPass.Pixels[i, y];
                Color crayonPixel = crayonArray.Pixels[i, y];
                Color resultPixel = ImageUtil.Multiply(shadowPixel, crayonPixel);
                resultArray.Pixels[i, y] = resultPixel;
            }
        }

        return resultArray;
    }

    public PixelArray MergeColorHighlights(PixelArray pass)
    {
        PixelArray resultArray = new PixelArray(
            new IntVec2(LineProcess.Width, LineProcess.Height));


        for (int i = 0; i < LineProcess.Width; i++)
        {
            for (int y = 0; y < LineProcess.Height; y++)
            {
                Color HighPixel = Shadows.Highlights.Pixels[i, y];
                Color crayonPixel = pass.Pixels[i, y];
                // The crayon pass is the first argument and the highlight layer the second, with
                // .25f as the third.
                Color resultPixel = ImageUtil.SoftLight(crayonPixel, HighPixel, .25f);
                resultArray.Pixels[i, y] = resultPixel;
            }
        }

        return resultArray;
    }

    // Highlight screened with shadow pass
    public PixelArray MergeHighlights(PixelArray shadowPass)
    {
        PixelArray resultArray = new PixelArray(
            new IntVec2(LineProcess.Width, LineProcess.Height));


        for (int i = 0; i < LineProcess.Width; i++)
        {
            for (int y = 0; y < LineProcess.Height; y++)
            {
                // Despite the names, HighPixel holds the incoming shadow pass and shadowPixel
                // holds the highlight layer screened over it.
                Color HighPixel = shadowPass.Pixels[i, y];
                Color shadowPixel = Shadows.Highlights.Pixels[i, y];
                Color resultPixel = ImageUtil.Screen(HighPixel, shadowPixel);
                resultArray.Pixels[i, y] = resultPixel;
            }
        }

        return resultArray;
    }
    /// <summary>
    /// Floors the point and subtracts a fixed offset of (124, 268): a point at (300.7, 400.2)
    /// becomes pixel (176, 132). The result can be negative, and it only reaches the outline
    /// process at the next ProcessImage call.
    /// </summary>
    public void SelectPoint(Vector3 point)
    {
        //adjust for canvas pos
        int x = Mathf.FloorToInt(point.x);
        int y = Mathf.FloorToInt(point.y);

        IntVec2 _canvasPos = new IntVec2(124, 268);
        int _x = x - _canvasPos.x;
        int _y = y - _canvasPos.y;
        IntVec2 selpos = new IntVec2(_x, _y);

        _selectedPixel = selpos;
    }
}
