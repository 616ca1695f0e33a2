/*
 * Camera capture panel. Activate shows it and calls ScanManager.Instance.Initialize, which calls
 * Enter and then opens the device camera. When the camera opens, ScanManager passes its texture to
 * UpdateCameraFeed. Capture requests reach ScanManager only while DeviceCam reports a valid
 * camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScanDialogController : MonoBehaviour
{
	// -----------------------------------------------
	// Scanning UI
	// -----------------------------------------------
	[Header("Scaner")]	
	public RectTransform scanningOverlay;
	
	public RawImage CameraFeed;

	public Text recognitionText;

	public RawImage CapturedImage;
	
	public Image scannedImage;

	public RawImage TestImage;
	public RawImage NewImage;

	[Header("Interactables")]	
	public Toggle DebugToggle;
	public GameObject SaveImageButton;
	public Button CaptureButton;

	private float mTime;

	// -----------------------------------------------
	// Visibility Methods
	// -----------------------------------------------
	public void Activate()
	{
		gameObject.SetActive(true);
		ScanManager.Instance.Initialize();
	}
	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	// -----------------------------------------------
	// Update Methods
	// -----------------------------------------------
	public void Enter()
	{
		// Called by ScanManager.Initialize before it opens the camera; without a valid camera, the
		// capture button is hidden.
		if(!ScanManager.Instance.DeviceCam.HasValidCamera)
			DisableCapture();
	}

	public void Exit(bool terminate)
	{
	}

	// -----------------------------------------------
	// Toggle Methods
	// -----------------------------------------------
	public void UpdateCameraFeed(Texture texture)
	{
		RectTransform feedXform = CameraFeed.gameObject.GetComponent<RectTransform>();
		// The feed is 600 units high and as wide as the screen's aspect allows: a 1920 by 1080
		// screen gives 600 * 1.778, rounded to 1067.
		float aspect = (float)Screen.width / (float)Screen.height;
		int sizeX = Mathf.RoundToInt(600f * aspect);
		// A Vector3 assigned to sizeDelta keeps only its x and y.
		feedXform.sizeDelta = new Vector3(sizeX, 600f);
		
		CameraFeed.texture = texture;

		// The rect is then fitted to the camera texture's own aspect through ImageUtil.
		float texAspect = (float)CameraFeed.texture.width / (float)CameraFeed.texture.height;
		ImageUtil.SetRectTransformToAspect(feedXform, texAspect, true);
	}

	public void DisableCapture()
	{
		// Hides the button entirely, whereas DeactivateCapture leaves it visible but not
		// clickable.
		CaptureButton.gameObject.SetActive(false);
	}

	public void ToggleDebug()
	{
	}
	
	// -----------------------------------------------
	// Event Handlers
	// -----------------------------------------------
	public void SaveEditor()
	{
		Debug.Log("Save Editor");
	}

	public void ImageCpture()
	{
		// The camera check is repeated here, so a capture request without a valid camera only logs
		// a warning.
		if (ScanManager.Instance.DeviceCam.HasValidCamera)
		{
			Debug.Log("Image Capture");
			ScanManager.Instance.CaptureImage();
		}
		else
			Debug.LogWarning("Image Capture is disabled.");
	}

	public void Cancel()
	{
		Debug.Log("Cancel");
	}

	private void DeactivateCapture()
	{
		CaptureButton.interactable = false;
	}

	public void SaveImage()
	{
	}
}
