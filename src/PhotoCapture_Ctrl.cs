/*
 * Drives the photo-capture overlay. Its bottom, top and right panels are pushed aside at
 * initialization and slid back on entry. Its buttons pass capture, cancel and camera-switch
 * requests to the current CreateAPageLocation. Entry hands Slider its rect parts before the panels
 * move, and entered and exited are reported only through the bottom panel's slide callback.
 */
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.RemoteConfig;
using UnityEngine;

public class PhotoCapture_Ctrl : DialogController
{
  public RectTransform BottomContainer;

  public RectTransform TopContainer;

  public RectTransform RightContainer;

  public FilterSliderController Slider;

  public RectTransform SliderRect;

  public RectTransform SliderHandle;

  public RectTransform SliderContainer;

  public RectTransform CaptureButton;

  protected override bool OnInitialize()
  {
    // Each offset matches the distance OnEnter slides back. For example, bottom moves -250 on y
    // and SlideUp then adds 250, so after entry each panel is back where the layout put it.
    MoveBy(BottomContainer.gameObject, new Vector3(0, -250, 0));
    MoveBy(TopContainer.gameObject, new Vector3(0, 250, 0));
    MoveBy(RightContainer.gameObject, new Vector3(-300, 0, 0));
    return true;
  }

  protected override void OnTerminate()
  {
  }

  protected override void OnEnter()
  {
    Slider.SetData(this, SliderRect, SliderHandle, SliderContainer);
    // Only the bottom slide carries Entered, so entry completes when that 0.5 s slide ends.
    SlideUp(BottomContainer.gameObject, 250f, 0.5f, Entered, 0f, Red.EaseType.EaseOutQuart);
    SlideDown(TopContainer.gameObject, 250f, 0.5f, null, 0f, Red.EaseType.EaseOutQuad);
    SlideRight(RightContainer.gameObject, 300f, 0.5f, null, 0f, Red.EaseType.EaseOutQuart);
  }

  protected override void OnExit()
  {
    // Exited fires when the 0.3 s bottom slide ends, so the 0.5 s top and right slides may still
    // be running at that moment.
    SlideDown(BottomContainer.gameObject, 250f, 0.3f, Exited, 0f, Red.EaseType.EaseOutQuad);
    SlideUp(TopContainer.gameObject, 250f, 0.5f, null, 0f, Red.EaseType.EaseOutQuart);
    SlideLeft(RightContainer.gameObject, 300f, 0.5f, null, 0f, Red.EaseType.EaseOutQuart);
  }

  private void Start()
  {
  }

  private void Update()
  {
  }

  public void CaptureImage()
  {
    Debug.Log("Capture!");
    Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>().SelectCaptureImage();
  }

  public void SelectCancel()
  {
    Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>().ExitCaptureMode();
  }

  public void SwitchCamera()
  {
    Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>().SwitchCamera();
  }
}
