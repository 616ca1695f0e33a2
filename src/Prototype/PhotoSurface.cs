/*
 * Turns a live device-camera feed into a processed preview and, on request, a captured still, and
 * also holds a touch-painting prototype and filter setting groups. Once initialised and activated,
 * PhotoSurface draws each camera frame into a 4:3 render texture, blurs it twice and blends the
 * two blurs through a copy of DiffOfGaussiansMaterial for display. A capture request makes the
 * next pass also copy the result into a readable Texture2D and close the camera. PaintInputHandler
 * smooths touch points with Catmull-Rom curves and passes them to PaintCanvas, which spaces
 * tapered brush dabs along the path and draws them into a screen-sized render texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SuperBlur;

/// <summary>
/// Drives the camera-to-preview pipeline from Update. Initialize must run first, then Activate
/// opens the camera. Each frame, while the camera is open and no pass is running, Update starts
/// either a live pass or, after HandleCapture, one full capture.
/// </summary>
public class PhotoSurface : MonoBehaviour
{
    [Header("CORE")]
    public DeviceCamera DeviceCam = null;
    public RawImage CameraFeed = null;
    public RectTransform Rect = null;
    public Image Cover = null;
    public Image Flash = null;
    public RectTransform Frame = null;

    public Image Loading = null;

    public SuperBlurBase Blur = null;
    public SuperBlurBase Blur2 = null;

    public Material DiffOfGaussiansMaterial = null;

    /// <summary>
    /// When assigned, ProcessFilters draws this texture instead of the camera image, still applying
    /// the camera's rotation and mirroring.
    /// </summary>
    public Texture TestTexture2D = null;

    [Header("PREVIEWS")]
    [Header("SETTINGS")]
    public ShadowSettings ShadeSettings = null;
    public EdgeSettings EdgeSettings = null;

    /// <summary>
    /// Written only by full captures. It starts as a 0×0 texture made in OnCameraOpen and is
    /// resized to the preview size on the first capture.
    /// </summary>
    public Texture2D FinalTexture { get { return _finalTexture; } }
    public bool CaptureSuccess { get { return _capture; } }

    private Texture2D _capturedTexture = null;
    private Texture2D _finalTexture = null;

    private Image ScannedImage = null;

    /// <summary>
    /// _initialized and _active both gate Update. _cameraOpened is set by the open callback in
    /// Activate and cleared by the camera close event.
    /// </summary>
    private bool _initialized = false;
    private bool _active = false;
    private bool _cameraOpened = false;

    private OutlineProcess EdgeFilter = null;
    private ShadowProcess ShadowsFilter = null;


    /// <summary>
    /// Stops a new pass from starting while one is running. Each path that starts ProcessFilters
    /// sets it, and either its end callback or StopImageProcess clears it.
    /// </summary>
    private bool _processing = false;
    private RenderTexture _previewRenderTexture = null;
    private RenderTexture _intermediateRenderTexture = null;
    private RenderTexture _intermediateRenderTexture2 = null;

    private Texture2D _previewTexture2D = null;

    /// <summary>
    /// Set by HandleCapture. While it is true, Update stops refreshing the camera, and the next
    /// idle frame runs CaptureFullPhoto instead of a live pass.
    /// </summary>
    private bool _capture = false;
    
    private System.Action _activateEndAction;
    private System.Action _captureEndAction;

    /// <summary>
    /// _activateComplete makes the activation callback fire once. _processSucceeded records that at
    /// least one ProcessFilters pass has finished since Activate.
    /// </summary>
    private bool _activateComplete = false;
    private bool _processSucceeded = false;


    void Start()
    {
    }

    /// <summary>
    /// Camera updates stop once a capture is requested. A pass starts only when no other pass is
    /// running and the camera has reported open.
    /// </summary>
    void Update ()
    {
        if (!_initialized || !_active) return;


        if (DeviceCam.HasValidCamera && !_capture)
        {
            DeviceCam.UpdateCamera();
        }

        if (!_processing && _cameraOpened)
        {
            if (_capture)
                CaptureFullPhoto();
            else
                LiveProcessImage();
        }
    }
    
    /// <summary>
    /// Closes the current camera, lets DeviceCam pick another and reopens it. onComplete fires
    /// after the first new frame is processed, or at once if opening fails.
    /// </summary>
    public void SwitchCamera(System.Action onComplete)
    {
        Deactivate();

        DeviceCam.SwitchCamera();

        Activate(onComplete);
    }

    /// <summary>
    /// Per-instance copy made in Initialize, so that SetFilterValue and the _BlurredTex binding do
    /// not alter the shared material asset.
    /// </summary>
    [SerializeField]
    private Material _diffOfGaussiansMaterialInstance = null;

    private float _startTime;

    /// <summary>
    /// Must run before Activate and SetFilterValue. It subscribes to the camera open and close
    /// events and creates the material copy that both of those write to.
    /// </summary>
    public void Initialize()
    {
        DeviceCam.onOpen += OnCameraOpen;
        DeviceCam.onClose += OnCameraClose;

        EdgeFilter = new OutlineProcess();
        ShadowsFilter = new ShadowProcess();

        _initialized = true;

        _capture = false;

        _diffOfGaussiansMaterialInstance = Instantiate(DiffOfGaussiansMaterial);
    }

    /// <summary>
    /// Resets all pass flags, hides the cover and flash by zeroing their alpha, shows the feed and
    /// starts opening the camera. The end action fires through FinishActivate: right away if the
    /// camera fails to open, otherwise after the first successful live pass.
    /// </summary>
    public void Activate(System.Action endAction = null)
    {
        _activateEndAction = endAction;

        Cover.color = new Color(1f, 1f, 1f, 0f);
        Flash.color = new Color(1f, 1f, 1f, 0f);

        _processing = false;
        _capture = false;
        _active = true;
        _activateComplete = false;
        _processSucceeded = false;

        _activateEndAction = endAction;

        CameraFeed.gameObject.SetActive(true);

        // DeviceCam.Open runs as a coroutine and calls back once it has finished trying. Update
        // starts passes only if the camera ended up open.
        StartCoroutine(DeviceCam.Open(() => {
            if (DeviceCam.isOpen)
            {
                _cameraOpened = true;
            }
            else
            {
                FinishActivate();
            }
        }));
    }

    /// <summary>
    /// Marks activation done before invoking the callback, so passes that run later do not fire it
    /// again.
    /// </summary>
    public void FinishActivate()
    {
        _activateComplete = true;

        if (_activateEndAction != null)
            _activateEndAction.Invoke();
    }

    /// <summary>
    /// Stops Update work at once. _cameraOpened is cleared separately, when the camera raises its
    /// close event.
    /// </summary>
    public void Deactivate()
    {
        DeviceCam.Close();

        _active = false;
    }

    /// <summary>
    /// Rebuilds the preview render texture for the newly opened camera, releasing any previous one,
    /// and creates the final texture only once.
    /// </summary>
    private void OnCameraOpen()
    {
        Debug.Log("Open Camera");

        Canvas canvas = CameraFeed.canvas;
        Vector2 canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;

        WebCamTexture camTexture = DeviceCam.CameraTexture;

        SetRenderTextureSize(camTexture);

        if (_previewRenderTexture != null)
        {
            _previewRenderTexture.Release();
            _previewRenderTexture = null;
        }

        int inc = 3;

        int width = camTexture.width / inc;
        int height = camTexture.height / inc;

        // The preview is fixed at 1080 high with a 4:3 width, (int)(1080 × 4/3) = 1440, whatever
        // the camera resolution. ProcessFilters crops the camera image to this aspect.
        height = 1080;
        width = (int)(height * (4f / 3f));

        _previewRenderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
        _previewRenderTexture.useMipMap = true;

        bool isRT = true;
        

        // Created at 0×0 only on the first open. ProcessFilters resizes it to the preview size
        // before reading pixels into it.
        if (_finalTexture == null)
            _finalTexture = new Texture2D(0, 0, TextureFormat.ARGB32, isRT);
    }

    private void OnCameraClose()
    {
        _cameraOpened = false;
    }

    //Between 0 and 1. The slider.value is Inverted
    public void SetFilterValue(float val)
    {
        // Splits the inverted value at 0.5 and lerps each half across its own range. The two
        // halves meet at the same values, so the four shader parameters change continuously. For
        // example, slider 0 gives _EdgePow 3, _OriginalStrength 0.8, _Contrast 2 and _Pow 0.8.
        // Slider 0.5 gives 1.5, 0.45, 4 and 0.55. Slider 1 gives 0.75, 0.2, 10 and 0.4.
        val = 1 - val;

        float n1 = 1f;
        float n2 = 1f;
        float n3 = 1f;
        float n4 = 1f;

        if (val > .5f)
        {
            val = (val - .5f) * 2f;

            n1 = Mathf.Lerp(1.5f, 3f, val);
            n4 = Mathf.Lerp(0.55f, 0.8f, val);

            n2 = Mathf.Lerp(0.45f, 0.8f, val);
            n3 = Mathf.Lerp(4f, 2f, val);
        }
        else
        {
            val *= 2f;

            n1 = Mathf.Lerp(0.75f, 1.5f, val);
            n4 = Mathf.Lerp(0.4f, 0.55f, val);

            n2 = Mathf.Lerp(0.2f, 0.45f, val);
            n3 = Mathf.Lerp(10f, 4f, val);
        }

        _diffOfGaussiansMaterialInstance.SetFloat("_EdgePow", n1);
        _diffOfGaussiansMaterialInstance.SetFloat("_OriginalStrength", n2);
        _diffOfGaussiansMaterialInstance.SetFloat("_Contrast", n3);
        _diffOfGaussiansMaterialInstance.SetFloat("_Pow", n4);
    }


    public void SetRenderTextureSize(Texture texture)
    {
    }

    public void HideCameraFeed()
    {
        CameraFeed.gameObject.SetActive(false);
    }

    /// <summary>
    ///  The live process results
    /// </summary>
    private void LiveProcessImage()
    {
        _processing = true;

        _startTime = Time.unscaledTime;

        // Fresh intermediate targets are made each pass with the preview's size and format. The
        // previous ones are released and destroyed first, so GPU textures do not accumulate.
        if (_intermediateRenderTexture != null)
        {
            _intermediateRenderTexture.Release();
            Destroy(_intermediateRenderTexture);
        }

        if (_intermediateRenderTexture2 != null)
        {
            _intermediateRenderTexture2.Release();
            Destroy(_intermediateRenderTexture2);
        }

        _intermediateRenderTexture = new RenderTexture(_previewRenderTexture);
        _intermediateRenderTexture2 = new RenderTexture(_previewRenderTexture);

        // ProcessFilters has no yield before its end, so StartCoroutine runs the whole pass and
        // its callback within this call. The callback finishes a pending activation only after a
        // pass has succeeded, then lets Update start the next pass.
        _imageProcess = StartCoroutine(ProcessFilters(false, () => {
            _imageProcess = null;

            if (!_activateComplete && _processSucceeded)
            {
                FinishActivate();
            }

            _processing = false;
        }));
    }

    /// <summary>
    /// Only sets a flag. The next Update with no pass running performs the capture, and endAction
    /// runs after the camera has been closed.
    /// </summary>
    public void HandleCapture(System.Action endAction)
    {
        _capture = true;
        _captureEndAction = endAction;

        Debug.LogWarning("PRESS CAPTURE AT: " + Time.unscaledTime);
    }

    /// <summary>
    /// Cancels the stored pass if there is one. A caller waiting on Activate still gets its
    /// callback, and Update may start a new pass on the next frame.
    /// </summary>
    public void StopImageProcess()
    {
        if (_imageProcess == null) return;

        StopCoroutine(_imageProcess);
        _imageProcess = null;

        if (!_activateComplete)
        {
            FinishActivate();
        }

        _processing = false;
    }

    Coroutine _imageProcess = null;

    /// <summary>
    /// Reuses the intermediate render textures created by the last live pass, so at least one
    /// LiveProcessImage must have run since the camera opened. It also removes the dialog named
    /// PhotoCaptureDialog through Managers.DialogManager.
    /// </summary>
    public void CaptureFullPhoto()
    {
        _processing = true;

        _startTime = Time.unscaledTime;
        Managers.DialogManager.Remove("PhotoCaptureDialog", null);

        _imageProcess = StartCoroutine(
            ProcessFilters(
                full: true,
                end: EndCapture
            )
        );
    }

    /// <summary>
    /// Closes the camera before invoking the capture callback, then drops the callback, so a later
    /// capture needs a new one from HandleCapture. _capture stays set until the next Activate.
    /// </summary>
    public void EndCapture()
    {
        _imageProcess = null;

        Deactivate();
        _processing = false;

        if (_captureEndAction != null)
            _captureEndAction.Invoke();

        _captureEndAction = null;

        Debug.LogWarning("Full Image Process Time: " + (Time.unscaledTime - _startTime));
    }







    /// <summary>
    /// One synchronous pass. It draws the camera image, rotated, mirrored and cropped to 4:3, into
    /// the preview texture, then blurs that into both intermediates and combines them back into the
    /// preview through the material copy. It shows the result and, when full is true, copies it
    /// into FinalTexture. The preview and intermediate textures must already exist.
    /// </summary>
    public IEnumerator ProcessFilters(bool full, System.Action end)
    {
        RenderTexture.active = _previewRenderTexture;
        GL.PushMatrix();
        // The pixel matrix spans minus half to plus half of the screen size on each axis, with the
        // origin at the centre, so the rotation and flips below pivot about the image's middle.
        GL.LoadPixelMatrix(
            -0.5f * Screen.width, 
            0.5f * Screen.width, 
            0.5f * Screen.height, 
            -0.5f * Screen.height);

        Quaternion rotation = DeviceCam.webCamImageRotation;

        Vector3 rotateScale = Vector3.one;

        // Mirroring is done by negative scale: a vertically mirrored feed flips y, and a
        // front-facing camera flips x.
        if (DeviceCam.webCamVerticallyMirrored)
        {
            rotateScale.y = -rotateScale.y;
        }

        if (DeviceCam.webCamFrontFacing)
        {
            rotateScale.x = -rotateScale.x;
        }

        Matrix4x4 matrix = Matrix4x4.TRS(
            Vector3.zero,
            rotation,
            rotateScale);

        GL.MultMatrix(matrix);

        Texture camTexture = DeviceCam.CameraTexture;
        if (TestTexture2D != null) camTexture = TestTexture2D;

        // The draw rectangle covers the whole projection set above, so the image fills the render
        // target whatever its pixel size.
        Rect drawRect = new Rect(
            -0.5f * Screen.width, 
            -0.5f * Screen.height, 
            Screen.width, 
            Screen.height);

        // Source rectangle in 0–1 UVs that crops the camera image to the preview's aspect.
        Rect cropRectRatio = CalcNormalizedCropRect(
            camTexture.width,
            camTexture.height,
            (float) _previewRenderTexture.width / _previewRenderTexture.height);

        Graphics.DrawTexture(drawRect, camTexture, cropRectRatio, 0, 0, 0, 0);

        GL.PopMatrix();
        RenderTexture.active = null;

        // Both blurs read the same unblurred preview. The first result becomes the blit source,
        // the second is bound as _BlurredTex, and the combined output overwrites the preview.
        Blur.Blur(_previewRenderTexture, _intermediateRenderTexture);
        Blur2.Blur(_previewRenderTexture, _intermediateRenderTexture2);

        _diffOfGaussiansMaterialInstance.SetTexture("_BlurredTex", _intermediateRenderTexture2);

        Graphics.Blit(_intermediateRenderTexture, _previewRenderTexture, _diffOfGaussiansMaterialInstance);

        CameraFeed.texture = _previewRenderTexture;

        // ReadPixels copies from the active render texture into the CPU-side texture, and Apply
        // uploads that copy so FinalTexture can be used as a texture.
        if (full)
        {
            if (_finalTexture.width != _previewRenderTexture.width ||
                _finalTexture.height != _previewRenderTexture.height)
            {
                _finalTexture.Resize(_previewRenderTexture.width, _previewRenderTexture.height);
            }

            RenderTexture.active = _previewRenderTexture;
            _finalTexture.ReadPixels(new Rect(0, 0, _previewRenderTexture.width, _previewRenderTexture.height), 0, 0);
            _finalTexture.Apply();
            RenderTexture.active = null;
        }


        // Set before the callback runs, because LiveProcessImage's callback checks it to finish
        // activation.
        _processSucceeded = true;

        if (end != null)
            end.Invoke();

        yield break;
    }

    /// <summary>
    /// Multiplies the edge and shadow filter results pixel by pixel into a new array sized from
    /// EdgeFilter. The loops run over the edge result's own dimensions, and coordinates outside the
    /// new array are skipped rather than written.
    /// </summary>
    public PixelArray MergeImages()
    {
        PixelArray result = new PixelArray(new IntVec2(EdgeFilter.Width, EdgeFilter.Height));

        for (int x = 0; x < EdgeFilter.ResultPixels.W; x++)
        {
            for (int y = 0; y < EdgeFilter.ResultPixels.H; y++)
            {
                Color edge = EdgeFilter.ResultPixels.Pixels[x, y];
                Color shadow = ShadowsFilter.ResultPixels.Pixels[x, y];

                Color finalPixel = ImageUtil.Multiply(edge, shadow);

                if (x >= result.W || y >= result.H) continue;

                result.Pixels[x, y] = finalPixel;
                
            }
        }

        return result;
    }

    /// <summary>
    /// Returns a UV rectangle that centre-crops an image to the given aspect. A wider source keeps
    /// its full height, narrows the width and shifts right by half the removed part; otherwise the
    /// full width is kept and the height is trimmed. For example, 1920×1080 to 4:3 gives ratio
    /// 1.778, adjust 0.75 and Rect(0.125, 0, 0.75, 1). 1080×1920 gives adjust 0.421875 and Rect(0,
    /// 0.289, 1, 0.422). Equal aspects take the second branch with adjust 1, giving the full
    /// rectangle.
    /// </summary>
    public Rect CalcNormalizedCropRect(float originalWidth, float originalHeight, float aspect)
    {
        float rectWidth = originalWidth / originalHeight; //Aspect
        float rectHeight = 1.0f;

        float width = 1f;
        float height = 1f;
        float nx = 0f;
        float ny = 0f;

        if (rectWidth > aspect)
        {
            float adjust = aspect / rectWidth;
            nx -= 0.5f * (adjust - rectHeight);
            width = adjust;
        }
        else
        {
            float adjust = rectWidth / aspect;
            ny -= 0.5f * (adjust - width);
            height = adjust;
        }

        return new Rect(nx, ny, width, height);
    }
}

namespace Prototype
{
    /// <summary>
    /// Brush parameters in screen pixels. Size is the full dab width, Spacing is a fraction of the
    /// current dab size, and TaperLength is a multiple of Size.
    /// </summary>
    [System.Serializable]
    public class BrushInfo
    {
        public Texture Tip;
        public float Size;
        public float Spacing;
        public float TaperLength;
        public Red.EaseType TaperEaseType;
    }

    /// <summary>
    /// Per-stroke state that CalculateDabs reads and updates across calls, so one stroke can be
    /// painted in many pieces. It holds the distance travelled, the leftover distance toward the
    /// next dab, and the end-taper data.
    /// </summary>
    [System.Serializable]
    public class BrushContext
    {
        public BrushInfo Brush;
        public Material BrushMaterialInstance;
        public Mesh BrushMesh;
        public float SegmentLeftOverDist;
        public float StrokeDist;
        public bool StrokeEnding;
        public bool HaveFirstEndingPoint;
        public Vector2 StrokeEndPoint = Vector2.zero;
        public Vector2 FirstEndingPoint = Vector2.zero;

        public Red.Easing.Function TaperEaseFunc;

        public void Reset()
        {

        }
        /// <summary>
        /// Call at touch-down before painting. It zeroes the running distances and picks the ease
        /// function from the brush's current taper type, so taper changes take effect on the next
        /// stroke.
        /// </summary>
        public void StartStroke()
        {
            StrokeDist = 0f;
            SegmentLeftOverDist = 0f;
            StrokeEnding = false;
            StrokeEndPoint = Vector2.zero;
            HaveFirstEndingPoint = false;
            FirstEndingPoint = Vector2.zero;

            TaperEaseFunc = Red.Easing.EaseFunction(Brush.TaperEaseType);
        }

        /// <summary>
        /// Switches CalculateDabs to tapering toward endPoint. Clearing the first ending point lets
        /// the next dab calculation record where the end taper begins.
        /// </summary>
        public void EndStroke(Vector2 endPoint)
        {
            StrokeEnding = true;
            StrokeEndPoint = endPoint;

            // Clear these for caution # 2
            HaveFirstEndingPoint = false;
            FirstEndingPoint = Vector2.zero;
        }
    }

    /// <summary>
    /// One brush stamp: a position in screen pixels, a rotation, and a scale as a fraction of the
    /// brush size, where 1 is full size.
    /// </summary>
    public class DabInfo
    {
        public Vector2 Pos;
        public float Rot;
        public float Scale;

        public DabInfo()
        {
            Pos = Vector2.zero;
            Rot = 0f;
            Scale = 1f;
        }

        public DabInfo(Vector2 pos, float rot, float scale)
        {
            Pos = pos;
            Rot = rot;
            Scale = scale;
        }
    }

    /// <summary>
    /// Owns the paint render texture and the current brush, turns stroke polylines into dabs and
    /// draws them. Awake creates the brush context, and Start creates the texture and
    /// BrushMaterialInstance, which SetBrushTip, SetBrushPattern and SetBrushColor need.
    /// </summary>
    public class PaintCanvas : MonoBehaviour
    {
        public Color ClearColor = Color.clear;

        public BrushContext CurrentBrushContext;
        public Texture DefaultBrushTexture;
        public Material BrushMaterial;
        public Mesh BrushMesh;

        public Camera BrushCamera;

        private RenderTexture _paintRenderTexture;

        private int _brushMeshLayer;

        private void Awake()
        {
            CurrentBrushContext = new BrushContext();
            CurrentBrushContext.Brush = new BrushInfo();
        }

        private void Start()
        {
            int width = Screen.width;
            int height = Screen.height;
            int depth = 24;
            RenderTextureFormat format = RenderTextureFormat.Default;
            // The render texture matches the screen in pixels and has a 24-bit depth buffer, so
            // stroke points in screen coordinates map straight onto it.
            _paintRenderTexture = new RenderTexture(width, height, depth, format);

            RawImage rawImage = GetComponent<RawImage>();
            if (rawImage != null)
            {
                rawImage.texture = _paintRenderTexture;
            }

            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Assigning through sharedMaterial changes the material used by every renderer
                // that shares it.
                meshRenderer.sharedMaterial.mainTexture = _paintRenderTexture;
            }

            BrushCamera.targetTexture = _paintRenderTexture;
            // An orthographic size of half the screen height, with the camera placed at the screen
            // centre, makes its view span 0 to Screen.width and 0 to Screen.height in world units,
            // matching touch positions in pixels.
            BrushCamera.orthographicSize = Screen.height * 0.5f;

            Vector3 cameraPos = BrushCamera.transform.position;
            cameraPos.x = Screen.width * 0.5f;
            cameraPos.y = Screen.height * 0.5f;
            BrushCamera.transform.position = cameraPos;

            _brushMeshLayer = LayerMask.NameToLayer("BrushLayer");

            ClearCanvas();



            // A material copy, so tip, pattern and colour changes stay with this canvas.
            CurrentBrushContext.BrushMaterialInstance = Instantiate(BrushMaterial);

            // Defaults are a 30-pixel dab, spacing of 0.1 × 30 = 3 pixels at full size, and a
            // taper of 3 × 30 = 90 pixels at each end.
            CurrentBrushContext.Brush.Tip = CurrentBrushContext.BrushMaterialInstance.GetTexture("_MainTex");
            CurrentBrushContext.Brush.Size = 30f; // pixels
            CurrentBrushContext.Brush.Spacing = 0.1f; // * Size
            CurrentBrushContext.Brush.TaperLength = 3f; // * Size
            CurrentBrushContext.Brush.TaperEaseType = Red.EaseType.EaseOutCubic;
            CurrentBrushContext.BrushMesh = BrushMesh;

        }

        public void SetBrushSize(float size)
        {
            CurrentBrushContext.Brush.Size = size;
        }

        public void SetBrushSpacing(float spacing)
        {
            CurrentBrushContext.Brush.Spacing = spacing;
        }

        public void SetBrushTip(Texture tip)
        {
            CurrentBrushContext.Brush.Tip = tip;
            CurrentBrushContext.BrushMaterialInstance.SetTexture("_MainTex", CurrentBrushContext.Brush.Tip);
        }

        public void SetBrushPattern(Texture pattern, float scale, float alpha)
        {
            // Set pattern
            CurrentBrushContext.BrushMaterialInstance.SetTexture("_PatternTex", pattern);

            // Set scale
            CurrentBrushContext.BrushMaterialInstance.SetTextureScale("_PatternTex", new Vector2(scale, scale));

            CurrentBrushContext.BrushMaterialInstance.SetFloat("_AlphaScale", alpha);
        }

        public void SetBrushColor(Color color)
        {
            CurrentBrushContext.BrushMaterialInstance.SetColor("_Color", color);
        }

        public void SetBrushTapering(float taperLength, Red.EaseType taperEaseType)
        {
            CurrentBrushContext.Brush.TaperLength = taperLength;
            CurrentBrushContext.Brush.TaperEaseType = taperEaseType;
        }

        /// <summary>
        /// Paints one piece of a stroke. With no context given it uses CurrentBrushContext, whose
        /// stroke state carries over to the next call.
        /// </summary>
        public void PaintStroke(List<Vector2> strokePoints, BrushContext brushContext = null)
        {
            if (brushContext == null)
                brushContext = CurrentBrushContext;

            List<DabInfo> dabPoints = new List<DabInfo>();
            CalculateDabs(strokePoints, dabPoints, brushContext);
            PaintDabs(dabPoints, brushContext);
        }

        /// <summary>
        /// Walks the polyline and emits a dab each time the distance travelled reaches the dab
        /// spacing, placing dabs along segments rather than at the input points. For example, at
        /// full size 30 with spacing 3, a leftover of 1 and a 10-pixel segment give dabs 2, 5 and 8
        /// pixels in, and the remaining 2 pixels carry over.
        /// </summary>
        private void CalculateDabs(List<Vector2> strokePoints, List<DabInfo> dabs, BrushContext brushContext)
        {
            // A single point has no length to walk, and the stored leftover distance is left as it
            // was.
            if (strokePoints.Count < 2)
            {
                return;
            }

            float segmentLeftOverDist = brushContext.SegmentLeftOverDist;
            // Starting at the first point gives a zero-length first segment. The index advances
            // only when the rest of a segment is shorter than the spacing, so one long segment can
            // yield many dabs.
            Vector2 dabPos = strokePoints[0];
            int index = 0;
            while (index < strokePoints.Count)
            {
                Vector2 endPos = strokePoints[index];
                Vector2 segmentOffset = endPos - dabPos;
                float segmentLength = segmentOffset.magnitude;

                float dabbedSize = brushContext.Brush.Size;
                // Recomputed for each dab because Size can change between calls. The 0.25 floor
                // keeps the taper fractions from dividing by zero.
                float taperLength = Mathf.Max(0.25f, brushContext.Brush.TaperLength * brushContext.Brush.Size);

                // Taping at the start
                float distAlpha = 1.0f;
                // The start taper grows from 0 to 1 over the first taperLength of stroke distance;
                // for example, 45 of 90 pixels gives 0.5.
                if (brushContext.StrokeDist < taperLength)
                {
                    distAlpha = 1 - Mathf.Clamp01((taperLength - brushContext.StrokeDist) / taperLength);
                }

                // Tapering at the end
                if (brushContext.StrokeEnding)
                {
                    // The first dab after EndStroke fixes where the end taper begins. The taper
                    // then spans at most the distance from there to the end point, so a short
                    // final stretch still shrinks to nothing. Taking the minimum with the start
                    // taper keeps short strokes tapered at both ends.
                    if (!brushContext.HaveFirstEndingPoint)
                    {
                        brushContext.FirstEndingPoint = dabPos;
                        brushContext.HaveFirstEndingPoint = true;
                    }
                    Vector2 end = brushContext.StrokeEndPoint;
                    float distToEnd = (dabPos - end).magnitude;
                    float taperLengthEnd = Mathf.Min(taperLength, (end - brushContext.FirstEndingPoint).magnitude);
                    if (distToEnd < taperLengthEnd)
                    {
                        distAlpha = Mathf.Min(distAlpha, 1.0f - Mathf.Clamp01((taperLengthEnd - distToEnd) / taperLengthEnd));
                    }
                }

                // We are within the tapering interval
                if (distAlpha < 1.0f)
                {
                    // The ease function reshapes the linear fraction, and the size is kept at no
                    // less than 0.25 pixel so tapered tips still leave a mark.
                    if (brushContext.TaperEaseFunc != null)
                    {
                        distAlpha = brushContext.TaperEaseFunc(0f, 1f, distAlpha);
                    }

                    dabbedSize = Mathf.Lerp(0f, brushContext.Brush.Size, distAlpha);
                    dabbedSize = Mathf.Max(0.25f, dabbedSize);
                }

                // Spacing scales with the tapered size, so dabs bunch up where the stroke is thin,
                // and the 0.25 floor guarantees progress. At a stroke's very start the size is
                // 0.25, which gives a spacing of 0.25.
                float dabSpacing = Mathf.Max(0.25f, brushContext.Brush.Spacing * dabbedSize);
                // Too short to reach the next dab, so the length is banked and the walk moves to
                // the next point.
                if (segmentLength + segmentLeftOverDist < dabSpacing)
                {
                    segmentLeftOverDist += segmentLength;
                    dabPos = endPos;
                    ++index;
                    continue;
                }

                // Add up to the desired dab spacing
                float distToDabProps = dabSpacing - segmentLeftOverDist;
                // A zero-length segment has no direction, so the dab stays at the current
                // position.
                if (!Mathf.Approximately(segmentLength, 0.0f))
                {
                    dabPos += segmentOffset / segmentLength * distToDabProps;
                }

                // Then produce a dab at this point
                float dabRotation = 0f;
                // Scale is relative to Brush.Size. A zero brush size yields scale 0 instead of
                // dividing by zero.
                float dabScale = (Mathf.Approximately(brushContext.Brush.Size, 0f)) ? 0f : dabbedSize / brushContext.Brush.Size;
                dabs.Add(new DabInfo(dabPos, dabRotation, dabScale));

                // Stroke distance grows by the spacing just used, which feeds the start taper for
                // the next dab.
                brushContext.StrokeDist += dabSpacing;
                segmentLeftOverDist = 0f;
            }

            // Saved so the next PaintStroke call continues the spacing from where this one
            // stopped.
            brushContext.SegmentLeftOverDist = segmentLeftOverDist;
        }




        /// <summary>
        /// Binds the paint texture and submits one brush mesh per dab. Each mesh is scaled
        /// uniformly to the brush size times the dab's scale and placed at the dab's pixel
        /// position.
        /// </summary>
        public void PaintDabs(List<DabInfo> dabPoints, BrushContext brushContext)
        {
            Graphics.SetRenderTarget(_paintRenderTexture);

            GL.PushMatrix();
            GL.LoadPixelMatrix(0, Screen.width, 0, Screen.height);
            foreach (DabInfo dab in dabPoints)
            {
                Matrix4x4 brushMatrix = Matrix4x4.identity;
                float dabSize = brushContext.Brush.Size * dab.Scale;

                // 2D rotation and translation cause who needs 3D
                brushMatrix.SetTRS(dab.Pos, Quaternion.identity, new Vector3(dabSize, dabSize, dabSize));

                // Graphics.DrawMesh queues the mesh on the brush layer for this frame rather than
                // drawing it immediately, so dabs reach the texture through cameras that render
                // that layer.
                Graphics.DrawMesh(
                    brushContext.BrushMesh, // mesh
                    brushMatrix, // matrix
                    brushContext.BrushMaterialInstance, // material
                    _brushMeshLayer                     // render layer
                );
            }
            GL.PopMatrix();
        }

        /// <summary>
        /// Clears both the colour and the depth of the paint texture, setting the colour to
        /// ClearColor.
        /// </summary>
        public void ClearCanvas()
        {
            Graphics.SetRenderTarget(_paintRenderTexture);
            GL.Clear(true, true, ClearColor);
        }

    }

    /// <summary>
    /// Collects touch positions into a stroke buffer and, each frame, sends smoothed or straight
    /// pieces of the stroke to PaintCanvas.
    /// </summary>
    public class PaintInputHandler : MonoBehaviour
    {
        [SerializeField]
        private PaintCanvas PaintCanvas;
        private bool _pointerDown;
        private bool _startingStroke;
        private bool _endingStroke;
        private Vector2 _prevMousePos;
        /// <summary>
        /// Number of steps per curve segment; each segment emits CurveSteps + 1 points, for t from
        /// 0 to 1 inclusive.
        /// </summary>
        public int CurveSteps = 8;

        private List<Vector2> _stroke = new List<Vector2>();

        private void Start()
        {

        }

        /// <summary>
        /// Buffered points are painted in the frame they arrive. A stroke that ends with only 2 or
        /// 3 points is painted as a straight polyline. With 4 or more points, each run of four
        /// consecutive points forms one centripetal Catmull-Rom segment.
        /// </summary>
        private void Update()
        {
            UpdateInput();

            if (_endingStroke && _stroke.Count < 4 && _stroke.Count >= 2)
            {
                List<Vector2> linearStroke = new List<Vector2>(_stroke);
                this.PaintCanvas.PaintStroke(linearStroke, null);
                _stroke.Clear();
            }
            else if (_stroke.Count >= 4)
            {
                Vector2 p0 = Vector2.zero;
                Vector2 p1 = Vector2.zero;
                Vector2 p2 = Vector2.zero;
                Vector2 p3 = Vector2.zero;

                List<Vector2> paintedStroke = new List<Vector2>();

                // The stroke's first point is added once before the curve samples, so
                // CalculateDabs starts walking from it.
                if (_startingStroke)
                {
                    paintedStroke.Add(_stroke[0]);
                    _startingStroke = false;
                }

                // Sliding window: a buffer of n points gives n − 3 segments. For example, 6 points
                // give 3 segments and 3 × 9 = 27 samples with CurveSteps 8.
                for (int index = 0; index <= _stroke.Count - 4; ++index)
                {
                    p0 = _stroke[index + 0];
                    p1 = _stroke[index + 1];
                    p2 = _stroke[index + 2];
                    p3 = _stroke[index + 3];

                    CatmullRomSpline.CubicPoly CubicPolyX = new CatmullRomSpline.CubicPoly();
                    CatmullRomSpline.CubicPoly CubicPolyY = new CatmullRomSpline.CubicPoly();
                    CatmullRomSpline.InitCentripetalCR(p0, p1, p2, p3, CubicPolyX, CubicPolyY);

                    {
                        int steps = CurveSteps;
                        float stepInterval = 1.0f / steps;

                        Vector2 prevPos = p1;
                        for (int stepIndex = 0; stepIndex <= steps; ++stepIndex)
                        {
                            float t = stepIndex * stepInterval;
                            Vector2 finalPos = new Vector2(CubicPolyX.eval(t), CubicPolyY.eval(t));

                            paintedStroke.Add(finalPos);

                            // Scene-view trace of the sampled curve, kept for one second.
                            Debug.DrawLine(prevPos, finalPos, Color.red, 1.0f);
                            prevPos = finalPos;
                        }

                    }
                }

                // At touch-up the final point is appended so the painted path reaches it.
                if (_endingStroke)
                {
                    paintedStroke.Add(p3);
                }

                this.PaintCanvas.PaintStroke(paintedStroke, null);
                _stroke.Clear();

                // While drawing continues, the last three points are kept, so the next frame's
                // first new point completes a window that continues from the last painted segment.
                if (_pointerDown && !_endingStroke)
                {
                    _stroke.Add(p1);
                    _stroke.Add(p2);
                    _stroke.Add(p3);
                }
            }
        }



        /// <summary>
        /// Ignores all touches while the default pointer is over UI. Otherwise it routes each
        /// touch's Began, Ended and Moved phases to the stroke handlers and ignores other phases.
        /// </summary>
        public void UpdateInput()
        {
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            Touch[] touches = Input.touches;
            for (int i = 0; i < touches.Length; ++i)
            {
                // A touch over UI is skipped unless it carries a stroke begun on the canvas, which still ends.
                if (!_pointerDown && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touches[i].fingerId))
                {
                    continue;
                }

                if (touches[i].phase == TouchPhase.Began)
                {
                    HandleBeginDrag(touches[i].position);
                }

                if (touches[i].phase == TouchPhase.Ended)
                {
                    HandleEndDrag(touches[i].position);
                }

                if (touches[i].phase == TouchPhase.Moved)
                {
                    HandleDrag(touches[i].position);
                }
            }
        }

        private void HandleDrag(Vector2 dragPosition)
        {
            if (_pointerDown)
            {
                _stroke.Add(dragPosition);
            }
        }

        /// <summary>
        /// Starts a new stroke. The start position is buffered twice so it can serve as its own
        /// outer control point, and the brush context's distances and taper state are reset.
        /// </summary>
        private void HandleBeginDrag(Vector2 position)
        {
            _pointerDown = true;
            _startingStroke = true;
            _endingStroke = false;

            _stroke.Clear();
            _stroke.Add(position);
            _stroke.Add(position);

            this.PaintCanvas.CurrentBrushContext.StartStroke();
        }

        /// <summary>
        /// Buffers the end position twice for the same reason, starts the end taper at it, and
        /// stops further drag points from being added.
        /// </summary>
        private void HandleEndDrag(Vector2 position)
        {
            _endingStroke = true;
            _stroke.Add(position);
            _stroke.Add(position);

            this.PaintCanvas.CurrentBrushContext.EndStroke(position);
            _pointerDown = false;
        }
    }
}

/// <summary>
/// Shadow filter parameters editable in the Inspector. The Range attributes limit Inspector input
/// only: posterize levels run from 2 to 128 and the level points from 0 to 1.
/// </summary>
[System.Serializable]
public class ShadowSettings : FilterSettings
{
    public bool EvaluateLevels;
    public bool EvaluateHighlights;

    [Range(2, 128)]
    public int PosterizeLevels;


    [Space(10)]

    [Range(0f, 1f)]
    public float ShadWhitePoint;

    [Range(0f, 1f)]
    public float ShadBlackPoint;

    [Range(0f, 1f)]
    public float ShadBlackOutput;


    [Space(10)]

    [Range(0f, 1f)]
    public float LightWhitePoint;

    [Range(0f, 1f)]
    public float LightBlackPoint;

    [Range(0f, 1f)]
    public float LightWhiteOutput;
}

/// <summary>
/// Edge filter parameters. Unlike ShadowSettings, the white and black points use a 0–255 scale.
/// </summary>
[System.Serializable]
public class EdgeSettings : FilterSettings
{
    public bool EvaluateLevels;

    [Space(10)]
    [Range(2, 128)]
    public int LowContrastCutOff;

    [Range(0, 255)]
    public int WhitePoint;

    [Range(0, 255)]
    public int BlackPoint;
}

/// <summary>
/// Common base type for the settings classes; it declares no members.
/// </summary>
public abstract class FilterSettings
{

}
