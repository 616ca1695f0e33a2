/*
 * Switches the photo scene between its three dialogs: image select, camera and filter canvas.
 * Start shows only the select dialog and registers this object with DemoGame.Inst. The transition
 * methods each show one dialog and hide others, and CapturePhoto also hands the captured texture
 * to the filter canvas.
 */
using UnityEngine;

public class PhotoSceneControl : MonoBehaviour
{
	public ImageSelectController ImageSelectDialog;
	public ScanDialogController CameraDialog;
	public ArtCanvas FilterDialog;

	void Start()
	{
		ImageSelectDialog.Activate();
		CameraDialog.Deactivate();
		FilterDialog.Deactivate();
		DemoGame.Inst.ActivatePhotoScene(this);
	}
	void Update()
	{
		
	}
	
	public void TakeAPhoto()
	{
		ImageSelectDialog.Deactivate();
		FilterDialog.Deactivate();
		// Activating the camera dialog also runs ScanManager.Instance.Initialize, which opens the
		// device camera.
		CameraDialog.Activate();
	}

	public void SelectAPhoto(int i)
	{
		ImageSelectDialog.Deactivate();
		FilterDialog.Activate();
	}
	public void ReturnToMain()
	{
		
	}
	public void CapturePhoto(Texture2D image)
	{
		ImageSelectDialog.Deactivate();
		CameraDialog.Deactivate();
		FilterDialog.Activate();
		FilterDialog.ProcessImage(image, true, false, true);
	}
	public void ViewLast()
	{
		FilterDialog.ViewLast();
	}
	public void ChangeImage()
	{
		ImageSelectDialog.Activate();
		FilterDialog.Deactivate();
		CameraDialog.Deactivate();
	}
}
