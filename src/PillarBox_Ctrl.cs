/*
 * Turns a held pointer that crosses this dialog's boundary into a fake release followed by a fake
 * press at the same spot, so downstream input sees the touch end and begin again. Initialization
 * switches canvas aspect-ratio force fitting on and records the dialog and its direct children;
 * termination switches fitting off. Pointer down and up maintain _pointerDown, while enter and
 * exit decide whether to send the fake pair through the custom input module and the input manager.
 */
using System;
using System.Collections.Generic;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.RemoteConfig;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PillarBox_Ctrl : DialogController, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
  private bool _pointerDown;

  private bool _doingFake;

  /// <summary>
  /// Holds the dialog's own object plus its direct children only, not deeper descendants.
  /// OnPointerEnter ignores presses that began on any of these.
  /// </summary>
  private List<GameObject> _selfItems = new List<GameObject>();

  protected override bool OnInitialize()
  {
    Managers.DialogManager.EnableCanvasAspectRatioForceFitting(value: true);
    _selfItems.Add(base.gameObject);
    for (int i = 0; i < base.transform.childCount; i++)
    {
      _selfItems.Add(base.transform.GetChild(i).gameObject);
    }
    return true;
  }

  protected override void OnTerminate()
  {
    Managers.DialogManager.EnableCanvasAspectRatioForceFitting(value: false);
  }

  protected override void OnEnter()
  {
    Entered();
  }

  protected override void OnExit()
  {
    Exited();
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    if (Input.touchCount > 0 || Input.GetMouseButton(0))
    {
      // A held pointer whose press started on this dialog is left alone. Only a pointer pressed
      // elsewhere and dragged in is restarted.
      if (_selfItems.Contains(eventData.pointerPressRaycast.gameObject))
      {
        return;
      }
      if (!_doingFake)
      {
        DoFakePointerReleasePress(eventData);
      }
    }
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    if (_pointerDown)
    {
      bool insideCanvas = true;
      Canvas canvasType = Managers.DialogManager.GetCanvasType(Canvas);
      RectTransform rectTransform = null;
      // If the canvas or its RectTransform can't be found, insideCanvas stays true and the fake
      // still runs.
      if (canvasType != null && (rectTransform = canvasType.GetComponent<RectTransform>()) != null)
      {
        insideCanvas = RectTransformUtility.RectangleContainsScreenPoint(rectTransform, eventData.position, canvasType.worldCamera);
      }
      if (insideCanvas && !_doingFake)
      {
        DoFakePointerReleasePress(eventData);
      }
    }
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    _pointerDown = true;
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    _pointerDown = false;
  }

  private void DoFakePointerReleasePress(PointerEventData originalEventData)
  {
    if (_doingFake)
    {
      return;
    }
    // The flag stays set for the whole release-press pair, so an enter or exit raised while faking
    // can't start a nested fake.
    _doingFake = true;
    if (EventSystem.current.currentInputModule is CustomInputModule customInputModule)
    {
      // Release is sent before press on both paths, with the same pointer id and position, so the
      // held pointer ends and restarts in place.
      customInputModule.FakePointerEvent(CustomInputModule.FakeTouchType.RELEASE, originalEventData.pointerId);
      customInputModule.FakePointerEvent(CustomInputModule.FakeTouchType.PRESS, originalEventData.pointerId);
    }
    if (Managers.InputManager != null)
    {
      Managers.InputManager.FakeSingleInputEnd(originalEventData.position, originalEventData.pointerId);
      Managers.InputManager.FakeSingleInputStart(originalEventData.position, originalEventData.pointerId);
    }
    _doingFake = false;
  }
}
