/*
 * Extends Unity's standalone input module so callers can inject a synthetic press or release for a
 * pointer id. FakePointerEvent first tries the active touches, forcing the frame's pressed and
 * released flags before running the base module's press, move and drag handling. Only when no
 * touch is active and a mouse is present does it push the same state through the left mouse
 * button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomInputModule : StandaloneInputModule
{
    public enum FakeTouchType
    {
        PRESS,
        RELEASE
    }

    public void FakePointerEvent(FakeTouchType touchType, int touchId)
    {
        // ProcessFakeTouch returns true whenever any touch exists, even if none matched touchId,
        // so the mouse path runs only with zero touches.
        if (!ProcessFakeTouch(touchType, touchId) && input.mousePresent)
        {
            ProcessFakeMouse(touchType, touchId);
        }
    }

    bool ProcessFakeTouch(FakeTouchType touchType, int touchId)
    {
        // go through all tracked touches
        for (int i = 0; i < this.input.touchCount; i++)
        {
            Touch touch = input.GetTouch(i);

            // Indirect touches never receive the fake state.
            if (touch.type == TouchType.Indirect)
                continue;

            if (touch.fingerId == touchId)
            {
                bool pressed;
                bool released;
                // The flags computed here from the touch phase are discarded and replaced by the
                // requested fake state.
                var pointer = GetTouchPointerEventData(touch, out pressed, out released);
                if (touchType == FakeTouchType.PRESS)
                {
                    pressed = true;
                    released = false;
                }
                else if (touchType == FakeTouchType.RELEASE)
                {
                    pressed = false;
                    released = true;
                }

                ProcessTouchPress(pointer, pressed, released);

                // Move and drag run only for PRESS, while the pointer counts as held.
                if (!released)
                {
                    ProcessMove(pointer);
                    ProcessDrag(pointer);
                }
            }
        }
        return input.touchCount > 0;
    }
    void ProcessFakeMouse(FakeTouchType touchType, int touchId)
    {
        var mouseData = GetMousePointerEventData(touchId);
        var leftButtonData = mouseData.GetButtonState(PointerEventData.InputButton.Left).eventData;

        if (touchType == FakeTouchType.PRESS)
        {
            leftButtonData.buttonState = PointerEventData.FramePressState.Pressed;
        }
        else if (touchType == FakeTouchType.RELEASE)
        {
            leftButtonData.buttonState = PointerEventData.FramePressState.Released;
        }

        // Setting buttonState first makes the base press logic act on the fake state whatever the
        // real button did; move and drag then run for both states.
        ProcessMousePress(leftButtonData);
        ProcessMove(leftButtonData.buttonData);
        ProcessDrag(leftButtonData.buttonData);
    }
}
