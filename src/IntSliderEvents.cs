/*
 * EventTrigger that forwards pointer down, drag and up to the IntSlider given to Setup; events
 * arriving before IntSlider.Start calls Setup are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IntSliderEvents : EventTrigger {
    private IntSlider _controller;

    public override void OnPointerDown(PointerEventData data)
    {
        if (_controller == null)
            return;
            
        Debug.Log("OnPointerDown called.");
        _controller.Select();
    }

    public override void OnDrag(PointerEventData data)
    {
        if (_controller == null)
            return;
        // delta is the pointer's movement since the previous drag event.
        _controller.MoveSlider(data.delta);
    }

    public override void OnPointerUp(PointerEventData data)
    {
        if (_controller == null)
            return;
        Debug.Log("OnPointerUp called.");
        _controller.EndDrag();
    }

    public void Setup(IntSlider controller)
    {
        _controller = controller;
    }
}
