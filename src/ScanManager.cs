/*
 * Owns the device camera for scanning and is reached through a lazy singleton. Initialize
 * subscribes to the camera's open and close events, marks the manager ready, lets the scan dialog
 * react, and then opens the camera. From then on, Update pumps the camera each frame while it is
 * valid. On open, the camera texture goes to the dialog's feed, and CancelCamera closes the camera
 * and starts a short timed coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ScanManager : MonoBehaviour
{
	// CONSTANTS
	public const string directoryPath = "Assets/Resources/ContourTargets";

	// ContourImage vars
	public DeviceCamera DeviceCam;
	public AudioListener ScannerListener;
	public RenderTexture _feedTexture;
	public ScanDialogController ScanDialog;

	// Control flags
	public bool mInitialized = false;

	private static ScanManager sInstance = null;
	/// <summary>
	/// Looks for a scene object named Scanner and uses its ScanManager. If there is no such object,
	/// or it lacks the component, a new Scanner object with a fresh ScanManager is created. The
	/// result is cached in sInstance for later calls.
	/// </summary>
	public static ScanManager Instance
	{
		get
		{
			if (sInstance == null)
			{
				// Check scene
				GameObject go = GameObject.Find("Scanner");
				if (go != null)
				{
					sInstance = go.GetComponent<ScanManager>();
				}
				
				// Create new instance
				if(sInstance == null)
				{
					go = new GameObject("Scanner");
					sInstance = go.AddComponent<ScanManager>();
				}
			}
			return sInstance;
		}
	}

	private Texture2D CapturedTexture;
	private Texture2D ScannedTexture;
	private Image ScannedImage;
	
	private string mExistingImageName;

	void Update()
	{
		if (!mInitialized)
			return;

		// Update the webcam image
		if(DeviceCam.HasValidCamera)
			DeviceCam.UpdateCamera();
	}


	// -----------------------------------------------
	// Initialization
	// -----------------------------------------------

	public bool Initialize()
	{
		StartStateMachine();


		// Set up delegates
		DeviceCam.onOpen += OnCameraOpen;
		DeviceCam.onClose += OnCameraClose;
		
		// The handlers above are attached before Open is called below, so the open event reaches
		// OnCameraOpen; Update starts pumping the camera once this flag is set.
		mInitialized = true;

		// The dialog checks HasValidCamera before Open is called.
		ScanDialog.Enter();
		DeviceCam.Open(null);
		
		// Always reports true.
		return true;
	}
	
	private void StartStateMachine()
	{
	}


	// -----------------------------------------------
	// Camera Events & Update
	// -----------------------------------------------
	private void OnCameraOpen()
	{
		Debug.Log("Open Camera");

		Canvas canvas = ScanDialog.CameraFeed.canvas;
		Vector2 size = canvas.GetComponent<RectTransform>().sizeDelta;
		
		// The camera's WebCamTexture becomes the dialog's feed texture, sized to the screen and to
		// the texture's aspect.
		WebCamTexture camTex = DeviceCam.CameraTexture;
		ScanDialog.UpdateCameraFeed(camTex);
	}

	private void OnCameraClose()
	{
		
	}
	
	// -----------------------------------------------
	// Dialog Events
	// -----------------------------------------------
	private void CameraExit()
	{
		DeviceCam.Close();
		// The coroutine only waits: it yields once per frame until 0.25 seconds of Time.time have
		// passed.
		StartCoroutine(DelayRemoveDialog(0.25f, "ScanDialog"));
	}

	public void SaveCameraImage()
	{
	}

	public void CancelCamera()
	{
		Debug.Log("Cancel Camera");
		CameraExit();
	}
	
	private IEnumerator DelayRemoveDialog(float delay, string dialog)
	{
		float time = Time.time;
		// Time.time is scaled game time, so with a time scale of 0 this wait does not end.
		while(Time.time - time < delay)
		{
			yield return null;
		}
	}

	// -----------------------------------------------
	// Testing Events
	// -----------------------------------------------
	public void UseSavedImage(Texture2D tex, string name)
	{
		Debug.Log("Processing Saved Image: " + name + " Time = " + Time.time);
		// BeginScan yields a single frame and then finishes.
		StartCoroutine(BeginScan(tex));
	}

	// -----------------------------------------------
	// Capture Events - From device
	// -----------------------------------------------
	public void CaptureImage()
	{
		Debug.Log("Capture Image: Time = " + Time.time);
	}

	private IEnumerator BeginScan(Texture2D t2d)
	{
		yield return null;
	}

	// -----------------------------------------------
	// Results Methods
	// -----------------------------------------------
	public void ReportTestResults()
	{
	}

	public void ReportScanResults()
	{
		
	}

	public void ShowContours()
	{
	}
	
	// -----------------------------------------------
	// Private Methods
	// -----------------------------------------------
	private LineRenderer DrawContour(	Vector2[] contour, Vector2 pos, float size)
	{
		Vector3[] newLine = new Vector3[contour.Length];
		
		// Loads the Scanner/GreenLine prefab from Resources; the instance's LineRenderer is set to
		// loop, with one position per contour point.
		GameObject obj = Resources.Load("Scanner/GreenLine") as GameObject;

		GameObject go = GameObject.Instantiate(obj);
		LineRenderer lr = go.GetComponent<LineRenderer>();
		lr.positionCount = newLine.Length;
		lr.loop = true;
		lr.SetPositions(newLine);

		return lr;
	}

	void RecognizeContour()
	{
		Debug.Log("Recognizing.");
	}
}
