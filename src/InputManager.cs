using System.Collections.Generic;
using GameTools;
using InputInterfaces;
using UnityEngine;

/// <summary>
/// Turns the touch screen (or the mouse where there is no touch) into the game's pointer events:
/// down, up, held (update), tap, drag, swipe and two-finger pinch, each sent to the listeners
/// registered for it. Distances are in screen pixels; Game scales the thresholds for the screen's
/// DPI at setup.
/// </summary>
public class InputManager : ManagerBase
{
    /// <summary>A press that ends within this distance of where it began is a tap.</summary>
    public float TapDistanceTolerance = 20f;
    /// <summary>Distance a press must move from where it began before it becomes a drag.</summary>
    public float DragDeltaThreshold = 10f;
    /// <summary>Distance a quick press must cover to count as a swipe.</summary>
    public float SwipeDistDelta = 60f;
    /// <summary>Change of finger distance needed before two fingers become a pinch.</summary>
    public float PinchDeltaThreshold = 10f;
    /// <summary>A press held longer than this (seconds) is no swipe.</summary>
    public float SwipeMaxTime = 0.5f;

    private readonly List<InputPosition> _downListeners = new List<InputPosition>();
    private readonly List<InputPosition> _upListeners = new List<InputPosition>();
    private readonly List<InputPosition> _updateListeners = new List<InputPosition>();
    private readonly List<InputPosition> _tapListeners = new List<InputPosition>();
    private readonly List<IDragListener> _dragListeners = new List<IDragListener>();
    private readonly List<IPinchListener> _pinchListeners = new List<IPinchListener>();
    private readonly List<ISwipeListener> _swipeListeners = new List<ISwipeListener>();

    private bool _multiTouchActive = true;

    private bool _pointerDown;
    private Vector3 _downPos;
    private Vector3 _lastPos;
    private float _downTime;
    private bool _dragging;
    // A press that became a pinch gives no tap, drag or swipe when it ends.
    private bool _pressWasPinch;

    private bool _pinching;
    private bool _twoFingers;
    private float _pinchStartDistance;
    private Vector3 _p0;
    private Vector3 _p1;

    /// <summary>Screen position of the latest press.</summary>
    public Vector2 LastTouch { get; private set; }

    #region Listeners

    public void AddDownListener(InputPosition listener) { Add(_downListeners, listener); }
    public void RemoveDownListener(InputPosition listener) { _downListeners.Remove(listener); }

    public void AddUpListener(InputPosition listener) { Add(_upListeners, listener); }
    public void RemoveUpListener(InputPosition listener) { _upListeners.Remove(listener); }

    public void AddUpdateListener(InputPosition listener) { Add(_updateListeners, listener); }
    public void RemoveUpdateListener(InputPosition listener) { _updateListeners.Remove(listener); }

    public void AddTapListener(InputPosition listener) { Add(_tapListeners, listener); }
    public void RemoveTapListener(InputPosition listener) { _tapListeners.Remove(listener); }

    public void AddDragListener(IDragListener listener) { Add(_dragListeners, listener); }
    public void RemoveDragListener(IDragListener listener) { _dragListeners.Remove(listener); }

    public void AddPinchListener(IPinchListener listener) { Add(_pinchListeners, listener); }
    public void RemovePinchListener(IPinchListener listener) { _pinchListeners.Remove(listener); }

    public void AddSwipeListener(ISwipeListener listener) { Add(_swipeListeners, listener); }
    public void RemoveSwipeListener(ISwipeListener listener) { _swipeListeners.Remove(listener); }

    // Delegates compare by target and method, so `new InputPosition(OnDown)` finds an earlier one.
    private static void Add<T>(List<T> list, T listener) where T : class
    {
        if (listener != null && !list.Contains(listener))
        {
            list.Add(listener);
        }
    }

    #endregion

    /// <summary>
    /// With multi-touch off a second finger is ignored, so no new pinch starts.
    /// </summary>
    public void SetMultiTouchActive(bool active)
    {
        _multiTouchActive = active;
    }

    /// <summary>
    /// Ends the current press of the primary pointer (mouse or first finger) as a lift at this
    /// position, without a tap or swipe. With FakeSingleInputStart it restarts a press.
    /// </summary>
    public void FakeSingleInputEnd(Vector2 position, int pointerId)
    {
        if (pointerId <= 0 && _pointerDown)
        {
            PointerUp(position, false);
        }
    }

    /// <summary>
    /// Begins a press of the primary pointer at this position; while the pointer stays down it
    /// goes on as that press.
    /// </summary>
    public void FakeSingleInputStart(Vector2 position, int pointerId)
    {
        if (pointerId <= 0 && !_pointerDown)
        {
            PointerDown(position);
        }
    }

    void Update()
    {
        int touchCount = Input.touchCount;

        if (touchCount >= 2 && _multiTouchActive)
        {
            UpdateTwoFingers(Input.GetTouch(0).position, Input.GetTouch(1).position);
            return;
        }

        if (_twoFingers)
        {
            EndTwoFingers();
        }

        bool held;
        Vector3 pos;
        if (touchCount > 0)
        {
            held = true;
            pos = Input.GetTouch(0).position;
        }
        else
        {
            held = Input.GetMouseButton(0);
            pos = Input.mousePosition;
        }

        if (held && !_pointerDown)
        {
            PointerDown(pos);
        }
        else if (held)
        {
            PointerHeld(pos);
        }
        else if (_pointerDown)
        {
            PointerUp(_lastPos, true);
        }
    }

    private void PointerDown(Vector3 pos)
    {
        _pointerDown = true;
        _dragging = false;
        _pressWasPinch = false;
        _downPos = pos;
        _lastPos = pos;
        _downTime = Time.time;
        LastTouch = pos;

        Send(_downListeners, pos);
    }

    private void PointerHeld(Vector3 pos)
    {
        Vector3 delta = pos - _lastPos;
        _lastPos = pos;

        Send(_updateListeners, pos);

        if (_pressWasPinch)
        {
            return;
        }

        if (!_dragging && Vector3.Distance(pos, _downPos) > DragDeltaThreshold)
        {
            _dragging = true;
            foreach (IDragListener listener in _dragListeners.ToArray())
            {
                listener.OnDragStart(_downPos);
            }
            // The first update carries the whole move since the press.
            delta = pos - _downPos;
        }

        if (_dragging)
        {
            foreach (IDragListener listener in _dragListeners.ToArray())
            {
                listener.OnDragUpdate(pos, delta);
            }
        }
    }

    private void PointerUp(Vector3 pos, bool gestures)
    {
        _pointerDown = false;

        Send(_upListeners, pos);

        if (_pressWasPinch)
        {
            return;
        }

        float time = Time.time - _downTime;
        float distance = Vector3.Distance(pos, _downPos);

        if (_dragging)
        {
            _dragging = false;
            foreach (IDragListener listener in _dragListeners.ToArray())
            {
                listener.OnDragEnd(pos);
            }
        }

        if (!gestures)
        {
            return;
        }

        if (distance <= TapDistanceTolerance)
        {
            Send(_tapListeners, pos);
        }
        else if (distance >= SwipeDistDelta && time <= SwipeMaxTime)
        {
            foreach (ISwipeListener listener in _swipeListeners.ToArray())
            {
                listener.OnSwipe(_downPos, pos, time);
            }
        }
    }

    private void UpdateTwoFingers(Vector3 p0, Vector3 p1)
    {
        if (!_twoFingers)
        {
            _twoFingers = true;
            _pinchStartDistance = Vector3.Distance(p0, p1);
            if (!_pointerDown)
            {
                PointerDown(p0);
            }
        }
        _p0 = p0;
        _p1 = p1;

        if (!_pinching)
        {
            if (Mathf.Abs(Vector3.Distance(p0, p1) - _pinchStartDistance) <= PinchDeltaThreshold)
            {
                return;
            }

            // A pinch takes over the press: a running drag ends here.
            _pinching = true;
            _pressWasPinch = true;
            if (_dragging)
            {
                _dragging = false;
                foreach (IDragListener listener in _dragListeners.ToArray())
                {
                    listener.OnDragEnd(_lastPos);
                }
            }
            foreach (IPinchListener listener in _pinchListeners.ToArray())
            {
                listener.OnPinchStart(p0, p1);
            }
            return;
        }

        foreach (IPinchListener listener in _pinchListeners.ToArray())
        {
            listener.OnPinchUpdate(p0, p1);
        }
    }

    private void EndTwoFingers()
    {
        _twoFingers = false;
        if (_pinching)
        {
            _pinching = false;
            foreach (IPinchListener listener in _pinchListeners.ToArray())
            {
                listener.OnPinchEnd(_p0, _p1);
            }
        }
    }

    private static void Send(List<InputPosition> listeners, Vector3 pos)
    {
        // A copy, so a listener may register or unregister while being told.
        foreach (InputPosition listener in listeners.ToArray())
        {
            listener(pos);
        }
    }
}
