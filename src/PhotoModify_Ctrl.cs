/*
 * Runs the photo-editing overlay. Two panels are offset at initialization and slide back on entry,
 * the eraser is chosen as the coloring tool once the bottom panel arrives, and Continue and Camera
 * hand control back to the current CreateAPageLocation.
 */
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.RemoteConfig;
using UnityEngine;

public class PhotoModify_Ctrl : DialogController
{
  public RectTransform BottomContainer;

  public RectTransform TopContainer;

  private string eraserId;

  protected override bool OnInitialize()
  {
    MoveBy(BottomContainer.gameObject, new Vector3(0, -250, 0));
    MoveBy(TopContainer.gameObject, new Vector3(0, 250, 0));
    eraserId = "13";
    return true;
  }

  protected override void OnTerminate()
  {
  }

  protected override void OnEnter()
  {
    // Entered runs before SelectEraser, and both run only after the 0.5 s bottom slide ends. The
    // eraser is therefore picked after entry completes, not when the dialog first appears.
    SlideUp(BottomContainer.gameObject, 250f, 0.5f, delegate
    {
      Entered();
      SelectEraser();
    }, 0f, Red.EaseType.EaseOutQuart);
    SlideDown(TopContainer.gameObject, 250f, 0.5f, null, 0f, Red.EaseType.EaseOutQuad);
  }

  protected override void OnExit()
  {
    SlideDown(BottomContainer.gameObject, 250f, 0.3f, Exited, 0f, Red.EaseType.EaseOutQuad);
    SlideUp(TopContainer.gameObject, 250f, 0.3f, null, 0f, Red.EaseType.EaseOutQuart);
  }

  private void Start()
  {
  }

  private void Update()
  {
  }

  public void SelectEraser()
  {
    // The tool signal is sent before the brush signal carrying eraserId, the value set in
    // OnInitialize.
    Signal.Send(SignalType.SelectColoringTool, ToolType.Eraser);
    Signal.Send(SignalType.SelectBrush, eraserId);
  }

  public void SelectContinue()
  {
    Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>().LeavePhotoModify();
  }

  public void SelectCamera()
  {
    Managers.LocationManager.GetCurrentLocation<CreateAPageLocation>().GoBackToPhotoFromModify();
  }
}
