/*
 * Opens a device webcam through WebCamTexture, with resolution and facing taken from per-platform
 * CameraRequest entries, and reports when its frames become usable. Open is a coroutine: it checks
 * for cameras and permission, picks settings and a device, reuses or recreates the WebCamTexture,
 * starts it, then waits. The wait ends only when UpdateCamera has seen the texture keep the same
 * size on two calls, which fires onOpen. The owner must therefore call UpdateCamera every frame
 * while Open waits. Close stops playback and raises onClose, and OnDestroy frees the texture.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CameraRequest
{
	public RuntimePlatform platform = RuntimePlatform.IPhonePlayer;
	/// <summary>
	/// When non-empty, matched case-insensitively as a substring of SystemInfo.deviceModel; when
	/// empty, the entry matches any device on its platform.
	/// </summary>
	public string platformID = string.Empty;
	/// <summary>
	/// Open skips entries whose value exceeds SystemInfo.systemMemorySize.
	/// </summary>
	public int minSystemMemory;

	[Header("Camera")]
	public bool preferFrontCamera = true;
	public string preferCameraVendor;

	[Header("Resolution")]
	public int width = 1280;
	public int height = 720;
	public int fps = 30;

	public CameraRequest ()
    {
        preferFrontCamera = true;
        width = 1280;
        height = 720;
        fps = 30;
    }
    public override string ToString()
    {
		return string.Format("[CameraRequest: Platform: {0}, PlatformID: {1}, minSystemMemory: {2}, preferFrontCamera: {3}, preferCameraVendor: {4}, width: {5}, height: {6}, fps: {7}]", platform, platformID, minSystemMemory, preferFrontCamera, preferCameraVendor, width, height, fps);
    }
}

public class DeviceCamera : MonoBehaviour
{	
    public System.Action onOpen;
	public System.Action onClose;

    /// <summary>
    /// Open replaces this with the matching platformSettings entry itself, so SwitchCamera then
    /// changes that shared entry in place.
    /// </summary>
    [Header("Advanced Options")]
    CameraRequest currentSettings = new CameraRequest();

	public CameraRequest[] platformSettings = new CameraRequest[0];
   
	/// <summary>
	/// Awake sets -1 until Open picks a device, so ActiveWebCam can only be read after Open.
	/// </summary>
	int _activeWebCamIndex = 0;
    public WebCamDevice ActiveWebCam
    {
        get { return webcamDevices[_activeWebCamIndex]; }
    }

	public Vector2 CameraDimensions
	{
		get 
		{ 
			return new Vector2(mCameraWidth, mCameraHeight);
		}
	}

    public bool FrontFacing
    {
        get { return currentSettings.preferFrontCamera; }
    }

	/// <summary>
	/// Width over height of the last size CheckTexture saw, e.g. 1280 by 720 gives about 1.78.
	/// Before any size is seen, or with no cameras, it logs a warning and returns 1.
	/// </summary>
	public float CameraAspect
	{
		get {
			if(HasValidCamera && mCameraWidth > 0 && mCameraHeight > 0)
			{
				float ratio = (float)mCameraWidth/(float)mCameraHeight;
				Debug.Log("Camera Aspect Ration is: "+ratio);
				return ratio;
			}
			Debug.LogWarning("Camera does not have a valid aspect ratio");
			return 1;
		}
	}

    public bool HasValidCamera
    {
        get { return webcamDevices.Length > 0; }
    }

	public WebCamTexture CameraTexture
	{
		get { return webCamTexture; }
	}

    public Texture rawCameraTexture
    {
        get { return webCamTexture; }
    }

    public Quaternion webCamImageRotation
    {
        get
        {
            if (webCamTexture != null)
            {
                return Quaternion.Euler(0, 0, -webCamTexture.videoRotationAngle);
            }

            return Quaternion.identity;
        }
    }

    public bool webCamVerticallyMirrored
    {
        get
        {
            if (webCamTexture != null)
            {
                return webCamTexture.videoVerticallyMirrored;
            }

            return false;
        }
    }

    public bool webCamFrontFacing
    {
        get
        {
            if (HasValidCamera)
            {
                return ActiveWebCam.isFrontFacing;
            }

            return false;
        }
    }

    bool _isOpen;
    /// <summary>
    /// Needs both the flag set by Open and a texture that is playing, so a stopped texture also
    /// reads as closed.
    /// </summary>
    public bool isOpen
    {
        get { return _isOpen && (webCamTexture != null && webCamTexture.isPlaying); }
    }

    bool _isPaused;
    public bool isPaused
    {
        get { return _isPaused; }
    }

    bool _didUpdate;
    public bool didUpdate
    {
        get { return _didUpdate; }
    }
	
	/// <summary>
	/// Becomes true once CheckTexture sees the same size on two calls in a row; Open's final loop
	/// waits on it.
	/// </summary>
	private bool mTextureIsValid;
	private int mCameraWidth;
	private int mCameraHeight;

    WebCamDevice[] webcamDevices; 
    WebCamTexture webCamTexture;

    void Awake()
    {
        webcamDevices = WebCamTexture.devices;

        _activeWebCamIndex = -1;
        
		string webCamInfo = "<b>Available Cameras</b>" + System.Environment.NewLine;

		if(webcamDevices.Length == 0)
		{
        	webCamInfo += "No Cameras Available!";
		} else
		{
			for(int i=0;i<webcamDevices.Length;i++)
			{
        		webCamInfo += "webcamDevices["+i+"] = "+webcamDevices[i].name + System.Environment.NewLine;
			}
		}

        currentSettings = new CameraRequest();
        Debug.Log(webCamInfo);
    }
	
    void OnDestroy()
    {
        if (webCamTexture != null)
        {
            DestroyImmediate(webCamTexture);
            webCamTexture = null;
        }
    }

    /// <summary>
    /// The first call at a new size only records that size. The next call at the same size logs the
    /// camera and invokes onOpen once, so onOpen must be assigned by then. A later size change
    /// resets validity, and the cycle fires onOpen again.
    /// </summary>
    private void CheckTexture(Texture source)
    {
		if(source.width == mCameraWidth && source.height == mCameraHeight)
		{
			if(mTextureIsValid)
				return;

			Debug.Log ("Check Texture: Opening Camera" + System.Environment.NewLine + 
				"[" + _activeWebCamIndex + "] " + 
				ActiveWebCam.name + ", " + 
				webCamTexture.width + "x" + webCamTexture.height + ", " + 
				"frontfacing: " + ActiveWebCam.isFrontFacing + ", " + 
				"rotation angle: " + webCamTexture.videoRotationAngle + ", " + 
				"vertically mirrored: " + webCamTexture.videoVerticallyMirrored);

			onOpen();
			mTextureIsValid = true;
		} else
		{
            Debug.Log("Adjusting TextureSize");
			mCameraWidth = source.width;
			mCameraHeight = source.height;
			mTextureIsValid = false;
		}
    }

    /// <summary>
    /// Only flips the preference and invalidates the texture; a different device is chosen only
    /// when Open runs again.
    /// </summary>
    public void SwitchCamera()
    {
        if(currentSettings.preferFrontCamera)
        {
            Debug.Log("Changing Camera to Rear Facing");
            currentSettings.preferFrontCamera = false;
        } else
        {
            Debug.Log("Changing Camera to Front Facing");
            currentSettings.preferFrontCamera = true;
        }

        mTextureIsValid = false;
    }

    /// <summary>
    /// Returns early while closed or paused, so Open's final wait also stalls while paused.
    /// </summary>
    public void UpdateCamera()
    {
        if (!isOpen || _isPaused)
        {
            return;
        }

        _didUpdate = webCamTexture.didUpdateThisFrame;

        CheckTexture(webCamTexture);
    }
		
    public IEnumerator Open(System.Action endAction = null)
    {
        Debug.LogWarning("----- OPEN DEVICE CAMERA -----");

        if (webcamDevices.Length == 0)
        {
            if (endAction != null)
                endAction();

            yield break;
        }

        // Waits for the permission prompt; without permission the end action runs and the
        // coroutine stops.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            if (endAction != null)
                endAction();

            yield break;
        }

        if (isOpen)
        {
            Close();
        }

        yield return null;

        // Each entry for the current platform that has enough memory and an empty or matching
        // platformID replaces currentSettings, so the last such entry wins.
        for (int i = 0; i < platformSettings.Length; i ++)
        {
            if (platformSettings[i].platform == Application.platform)
            {
                if(SystemInfo.systemMemorySize < platformSettings[i].minSystemMemory)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(platformSettings[i].platformID))
                {
                    if (SystemInfo.deviceModel.ToLower().Contains(platformSettings[i].platformID.ToLower()))
                    {
                        currentSettings = platformSettings[i];    
                    }
                }
                else
                {
                    currentSettings = platformSettings[i];
                }
            }
        }
         
        yield return null;

        // Starts at device 0 and, when front is preferred, ends on the last front-facing device;
        // the modulo relies on the earlier exit that guarantees at least one device.
        _activeWebCamIndex = 0;
        if (webcamDevices.Length > 0)
        {
            for (int i = 0; i < webcamDevices.Length; i++)
            {
                if (currentSettings.preferFrontCamera && webcamDevices[i].isFrontFacing)
                {
                    Debug.Log("FOUND FRONT FACING CAMERA");
                    _activeWebCamIndex = i;
                }
            }

            if (_activeWebCamIndex < 0)
            {
                _activeWebCamIndex = 0;
            }
        }

        _activeWebCamIndex = _activeWebCamIndex % webcamDevices.Length;

        WebCamDevice device = webcamDevices[_activeWebCamIndex];

        yield return null;

        // if we already have one, but need a new one
        if (webCamTexture != null)
        {
            // An existing texture is reused only if its device, size and frame rate all match the
            // request; otherwise it is destroyed and rebuilt.
            if ((webCamTexture.deviceName != device.name) ||
                (webCamTexture.requestedWidth != currentSettings.width) ||
                (webCamTexture.requestedHeight != currentSettings.height) ||
                (webCamTexture.requestedFPS != currentSettings.fps)) 
            {
                DestroyImmediate(webCamTexture);
                webCamTexture = null;
            }
        }

        if (webCamTexture == null)
        {
            Debug.Log("<b>Setting Web Cam Texture: Requested Settings</b>" + System.Environment.NewLine + currentSettings.ToString());
            Debug.Log("<b>Platform</b>" + System.Environment.NewLine + Application.platform.ToString() + ", model: " + SystemInfo.deviceModel + ", sys mem: " + SystemInfo.systemMemorySize);
            webCamTexture = new WebCamTexture(device.name, currentSettings.width, currentSettings.height, currentSettings.fps);
        }

        webCamTexture.Play();

        yield return null;
        
        Debug.Log("<b>Camera Started</b>" + System.Environment.NewLine + 
            "[" + _activeWebCamIndex + "] " + 
            device.name + ", " + 
            webCamTexture.width + "x" + webCamTexture.height + ", " + 
            "frontfacing: " + device.isFrontFacing + ", " + 
            "rotation angle: " + webCamTexture.videoRotationAngle + ", " + 
            "vertically mirrored: " + webCamTexture.videoVerticallyMirrored);

		// Zero sizes make the next CheckTexture treat the texture as resized, so the two-call size
		// check starts fresh.
		mCameraWidth  = 0;
		mCameraHeight = 0;
		mTextureIsValid = false;

        _isPaused = false;
        _isOpen = true;

        // Resumes only after UpdateCamera has seen a stable size, and endAction runs after that.
        while(!mTextureIsValid)
        {
            yield return null;
        }

        if (endAction != null)
            endAction();
    }

	public void Pause( bool pause )
	{
		_isPaused = pause;
	}
		
    /// <summary>
    /// Stops the texture but keeps it, so a later Open with the same settings can reuse it.
    /// </summary>
    public void Close()
    {
        if (webCamTexture != null)
        {
            webCamTexture.Stop();
        }

        _isOpen = false;
        _didUpdate = false;

		if(onClose != null)
			onClose();
    }
}
