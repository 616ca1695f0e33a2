/*
 * Coordinates two prototype scenes through a lazily created singleton. It loads the drawing or
 * photo-filter scene additively, remembers which one is open through two flags, and unloads it on
 * return. Once the managers report readiness, it subscribes its pointer and key handlers to
 * InputManager and KeystrokeManager. Key A sends the image named by ImageToProcess to the
 * PhotoSceneControl, which must already be assigned in the inspector or through
 * ActivatePhotoScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GameTools;

public class DemoGame : MonoBehaviour, InputInterfaces.IDownListener, InputInterfaces.IKeyListener, InputInterfaces.IUpListener, InputInterfaces.IDragListener {


	public string ImageToProcess;

    private static DemoGame s_instance;

    private bool drawingMode = false;
    private bool photoMode = false;
    private TestBrush TB;
    private ArtCanvas _page;

    private Texture2D _originImage;
    public PhotoSceneControl PhotoScene;

	/// <summary>
	/// Menu buttons reach this object only through Inst. If nothing has registered yet, a bare
	/// GameInstance object is created with a fresh component, so inspector fields such as
	/// PhotoScene and ImageToProcess start unset on it.
	/// </summary>
	public static DemoGame Inst
	{
	    get
	    {
	        if (s_instance == null)
	        {
	            GameObject go = new GameObject("GameInstance");
	            s_instance = go.AddComponent<DemoGame>();
	        }
	        return s_instance;
	    }
	}

    void Awake()
    {
        // A later DemoGame does not replace the first one registered; it keeps running, but Inst
        // never returns it.
        if (s_instance == null)
        {
            s_instance = this;
        }
        Application.targetFrameRate = 60;
    }

	// Use this for initialization
	void Start () {

	}

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Handlers are registered only here, so until this is called OnDown, OnUp and OnKeyDown
    /// receive no input.
    /// </summary>
    public void ManagersInitializationComplete()
    {
        Debug.Log("Initialization Complete!");
        RegisterForInputs();
    }

    private void RegisterForInputs()
    {
        ManagerDirector.Inst.GetManager<InputManager>().AddDownListener(OnDown);
        ManagerDirector.Inst.GetManager<InputManager>().AddUpListener(OnUp);
        // Drag events go through the IDragListener interface on this object, while down, up and
        // key events register the methods as delegates.
        ManagerDirector.Inst.GetManager<InputManager>().AddDragListener(this);
        ManagerDirector.Inst.GetManager<KeystrokeManager>().AddKeyListener(OnKeyDown);
    }

    public void OnDown(Vector3 position)
    {
        Debug.Log("Touch Detected: " + position);
        // Nothing sets _page, so it can be null.
        if (_page != null)
        {
            _page.SelectPoint(position);
        }
    }

    public void OnDragStart(Vector3 position)
    {
    }

    public void OnDragUpdate(Vector3 position, Vector3 delta)
    {
    }

    public void OnDragEnd(Vector3 position)
    {
    }

    public void OnUp(Vector3 position)
    {
        // Nothing sets TB, so it can be null.
        if (TB != null)
        {
            TB.EndDraw(position);
        }
    }

    public void OnKeyDown(Keystroke key)
    {
        Debug.Log("Touch Detected: " + key);
        if (key == Keystroke.A)
        {
            LoadImageForProcessing(ImageToProcess);
        }
        else if (key == Keystroke.B || key == Keystroke.V)
        {
        }
        else if (key == Keystroke.Q)
        {
            ReturnToMain();
        }
        else if (key == Keystroke.C)
        {

        }
    }

    public void LoadImageForProcessing(string image)
    {
        // Resources.Load looks the name up under a Resources folder and returns null when no
        // Texture2D matches; the result is passed on unchecked.
        _originImage = Resources.Load<Texture2D>(image);
        PhotoScene.CapturePhoto(_originImage);
    }

    public void LoadImageForProcessing(Texture2D image)
    {
        _originImage = image;
        PhotoScene.CapturePhoto(_originImage);
    }

    public void LastView()
    {
        PhotoScene.ViewLast();
    }

    public void LoadPhotoFilterProto()
    {
        // Additive loading keeps the main scene open underneath; photoMode tells ReturnToMain
        // which scene to unload.
        SceneManager.LoadScene("PhotoFilterTest", LoadSceneMode.Additive);
        photoMode = true;
    }

    public void LoadDrawingProto()
    {
        SceneManager.LoadScene("BrushProtoType", LoadSceneMode.Additive);
        drawingMode = true;
    }

    /// <summary>
    /// Only one scene is unloaded per call, and the drawing scene is checked first. If both
    /// prototypes were loaded, the first call unloads BrushProtoType and a second call unloads
    /// PhotoFilterTest; with neither flag set it does nothing.
    /// </summary>
    public void ReturnToMain()
    {
        if (drawingMode)
        {
            SceneManager.UnloadSceneAsync("BrushProtoType");
            drawingMode = false;
        }
        else if(photoMode)
        {
            SceneManager.UnloadSceneAsync("PhotoFilterTest");
            photoMode = false;
        }
    }

    public void ActivatePhotoScene(PhotoSceneControl ctrl)
    {
        PhotoScene = ctrl;
    }
}
