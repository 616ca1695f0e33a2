/*
 * Ends and restarts a pointer gesture when it crosses this UI object. OnPointerEnter (only while a
 * touch or the left mouse button is held) and OnPointerExit both lead to
 * DoFakePointerReleasePress. That method sends a release and then a press for the same pointer id
 * to the custom input module and to the input manager. The _pointerDown flag, set by this object's
 * own down and up events, gates the exit path. The _doingFake flag blocks re-entry while the fakes
 * are sent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class DrawBlocker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public string CanvasType = "Standard";
    /// <summary>
    /// Filled once in Start with this object and its direct children only, so a press that began on
    /// a grandchild counts as outside.
    /// </summary>
    private List<GameObject> _selfItems = new List<GameObject>();

    private bool _pointerDown;
    private bool _doingFake;

    private void Start()
    {
        _selfItems.Add(gameObject);
        for (int i = 0; i < transform.childCount; i++)
        {
            _selfItems.Add(transform.GetChild(i).gameObject);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // only do on touch
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            // pointerPressRaycast is where the press began, so a press that started on this object
            // or a direct child never fakes on enter.
            if (!_selfItems.Contains(eventData.pointerPressRaycast.gameObject) && !_doingFake)
            {
                DoFakePointerReleasePress(eventData);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // only do on touch
        if (_pointerDown)
        {
            bool pointerReallyExited = true;
            var canvas = Managers.DialogManager.GetCanvasType(CanvasType);
            RectTransform ct = null;

            if (canvas != null)
            {
                if ((ct = canvas.GetComponent<RectTransform>()) != null)
                {
                    // Stays true when no canvas or RectTransform is found; otherwise the fake
                    // fires only while the exit position is still inside the canvas rectangle.
                    pointerReallyExited = RectTransformUtility.RectangleContainsScreenPoint(ct, eventData.position, canvas.worldCamera);
                }
            }

            if (pointerReallyExited && !_doingFake)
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

        _doingFake = true;

        var inputMgr = EventSystem.current.currentInputModule as CustomInputModule;
        if (inputMgr != null)
        {
            // Release goes before press, so the same pointer id ends its gesture and starts a new
            // one at the same position.
            inputMgr.FakePointerEvent(CustomInputModule.FakeTouchType.RELEASE, originalEventData.pointerId);
            inputMgr.FakePointerEvent(CustomInputModule.FakeTouchType.PRESS, originalEventData.pointerId);
        }

        if (Managers.InputManager != null)
        {
            Managers.InputManager.FakeSingleInputEnd(originalEventData.position, originalEventData.pointerId);
            Managers.InputManager.FakeSingleInputStart(originalEventData.position, originalEventData.pointerId);
        }

        // Cleared only after both managers are called, so any pointer callback reaching this
        // object in between skips the fake.
        _doingFake = false;
    }
}
