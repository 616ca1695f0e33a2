// Stand-in for the Unity engine (UnityEngine.EventSystems): BaseInput, BaseInputModule, PointerInputModule, StandaloneInputModule
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>What an input module reads: the Input stand-in.</summary>
    public class BaseInput
    {
        public virtual bool mousePresent { get { return Input.mousePresent; } }
        public virtual Vector2 mousePosition { get { return Input.mousePosition; } }
        public virtual bool GetMouseButtonDown(int button) { return Input.GetMouseButtonDown(button); }
        public virtual bool GetMouseButtonUp(int button) { return Input.GetMouseButtonUp(button); }
        public virtual int touchCount { get { return Input.touchCount; } }
        public virtual Touch GetTouch(int index) { return Input.GetTouch(index); }
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        private BaseInput m_Input;

        public BaseInput input
        {
            get
            {
                if (m_Input == null)
                    m_Input = new BaseInput();
                return m_Input;
            }
        }

        /// <summary>The event system on this object, else the current one.</summary>
        protected EventSystem eventSystem
        {
            get
            {
                EventSystem own = GetComponent<EventSystem>();
                return own != null ? own : EventSystem.current;
            }
        }

        public abstract void Process();

        public virtual bool IsPointerOverGameObject(int pointerId) { return false; }

        /// <summary>
        /// Moves the pointer onto newEnterTarget: objects of the old hover chain (the old target and
        /// its parents) that are not in the new one get the exit event, deepest first; then those of
        /// the new chain that were not in the old one get the enter event, deepest first.
        /// </summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            GameObject oldTarget = currentPointerData.pointerEnter;
            if (oldTarget == newEnterTarget)
                return;
            List<GameObject> oldChain = Chain(oldTarget);
            List<GameObject> newChain = Chain(newEnterTarget);
            foreach (GameObject go in oldChain)
            {
                if (!newChain.Contains(go))
                    PointerDispatch.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(currentPointerData));
            }
            currentPointerData.pointerEnter = newEnterTarget;
            foreach (GameObject go in newChain)
            {
                if (!oldChain.Contains(go))
                    PointerDispatch.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(currentPointerData));
            }
        }

        private static List<GameObject> Chain(GameObject target)
        {
            List<GameObject> chain = new List<GameObject>();
            if (target == null)
                return chain;
            for (Transform t = target.transform; t != null; t = t.parent)
                chain.Add(t.gameObject);
            return chain;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        private readonly MouseState m_MouseState = new MouseState();
        private readonly List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        /// <summary>The pointer data of one id, made when create is set; true when it was just made.</summary>
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (m_PointerData.TryGetValue(id, out data) || !create)
                return false;
            data = new PointerEventData(eventSystem);
            data.pointerId = id;
            m_PointerData.Add(id, data);
            return true;
        }

        protected void RemovePointerData(PointerEventData data)
        {
            m_PointerData.Remove(data.pointerId);
        }

        /// <summary>
        /// Updates the pointer data of a touch (position, delta, what is under it). pressed: the touch
        /// began (or is new to the module); released: it ended or was cancelled.
        /// </summary>
        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            PointerEventData data;
            bool created = GetPointerData(input.fingerId, out data, true);
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Ended || input.phase == TouchPhase.Canceled;
            data.delta = pressed ? Vector2.zero : input.position - data.position;
            data.position = input.position;
            data.button = PointerEventData.InputButton.Left;
            data.pointerCurrentRaycast = RaycastFirst(data);
            return data;
        }

        /// <summary>
        /// Updates the mouse pointer data and the frame's press state of its left button, the only
        /// button the stand-in tracks.
        /// </summary>
        protected virtual MouseState GetMousePointerEventData(int id)
        {
            PointerEventData data;
            bool created = GetPointerData(kMouseLeftId, out data, true);
            Vector2 position = input.mousePosition;
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            data.button = PointerEventData.InputButton.Left;
            data.pointerCurrentRaycast = RaycastFirst(data);
            m_MouseState.SetButtonState(PointerEventData.InputButton.Left, StateForMouseButton(0), data);
            return m_MouseState;
        }

        protected PointerEventData.FramePressState StateForMouseButton(int buttonId)
        {
            bool down = input.GetMouseButtonDown(buttonId);
            bool up = input.GetMouseButtonUp(buttonId);
            if (down && up)
                return PointerEventData.FramePressState.PressedAndReleased;
            if (down)
                return PointerEventData.FramePressState.Pressed;
            if (up)
                return PointerEventData.FramePressState.Released;
            return PointerEventData.FramePressState.NotChanged;
        }

        /// <summary>Moves the hover onto whatever is under the pointer now.</summary>
        protected virtual void ProcessMove(PointerEventData pointerEvent)
        {
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
        }

        /// <summary>
        /// Starts a drag once a pressed pointer has moved pixelDragThreshold pixels, then sends the
        /// drag event; a drag taken by another object than the pressed one ends that press.
        /// </summary>
        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
            if (pointerEvent.pointerDrag == null || !pointerEvent.IsPointerMoving())
                return;
            if (!pointerEvent.dragging)
            {
                EventSystem system = eventSystem;
                float threshold = system != null ? system.pixelDragThreshold : 10f;
                if ((pointerEvent.pressPosition - pointerEvent.position).sqrMagnitude >= threshold * threshold)
                {
                    PointerDispatch.Execute<IBeginDragHandler>(pointerEvent.pointerDrag, h => h.OnBeginDrag(pointerEvent));
                    pointerEvent.dragging = true;
                }
            }
            if (!pointerEvent.dragging)
                return;
            if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
            {
                PointerDispatch.Execute<IPointerUpHandler>(pointerEvent.pointerPress, h => h.OnPointerUp(pointerEvent));
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
            }
            PointerDispatch.Execute<IDragHandler>(pointerEvent.pointerDrag, h => h.OnDrag(pointerEvent));
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData data;
            return m_PointerData.TryGetValue(pointerId, out data) && data.pointerEnter != null;
        }

        private RaycastResult RaycastFirst(PointerEventData data)
        {
            EventSystem system = eventSystem;
            if (system == null)
                return new RaycastResult();
            system.RaycastAll(data, m_RaycastResultCache);
            RaycastResult first = m_RaycastResultCache.Count > 0 ? m_RaycastResultCache[0] : new RaycastResult();
            m_RaycastResultCache.Clear();
            return first;
        }

        public class MouseButtonEventData
        {
            public PointerEventData.FramePressState buttonState;
            public PointerEventData buttonData;

            public bool PressedThisFrame()
            {
                return buttonState == PointerEventData.FramePressState.Pressed
                    || buttonState == PointerEventData.FramePressState.PressedAndReleased;
            }

            public bool ReleasedThisFrame()
            {
                return buttonState == PointerEventData.FramePressState.Released
                    || buttonState == PointerEventData.FramePressState.PressedAndReleased;
            }
        }

        protected class ButtonState
        {
            public PointerEventData.InputButton button { get; set; }
            public MouseButtonEventData eventData { get; set; }
        }

        protected class MouseState
        {
            private readonly List<ButtonState> m_States = new List<ButtonState>();

            public ButtonState GetButtonState(PointerEventData.InputButton button)
            {
                foreach (ButtonState state in m_States)
                {
                    if (state.button == button)
                        return state;
                }
                ButtonState added = new ButtonState { button = button, eventData = new MouseButtonEventData() };
                m_States.Add(added);
                return added;
            }

            public void SetButtonState(PointerEventData.InputButton button, PointerEventData.FramePressState stateForMouseButton, PointerEventData data)
            {
                ButtonState state = GetButtonState(button);
                state.eventData.buttonState = stateForMouseButton;
                state.eventData.buttonData = data;
            }
        }
    }

    /// <summary>Turns the Input stand-in's touches, or else its mouse, into pointer events each frame.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public override void Process()
        {
            if (!ProcessTouchEvents() && input.mousePresent)
                ProcessMouseEvent();
        }

        private bool ProcessTouchEvents()
        {
            for (int i = 0; i < input.touchCount; i++)
            {
                Touch touch = input.GetTouch(i);
                if (touch.type == TouchType.Indirect)
                    continue;
                bool pressed;
                bool released;
                PointerEventData pointer = GetTouchPointerEventData(touch, out pressed, out released);
                ProcessTouchPress(pointer, pressed, released);
                if (!released)
                {
                    ProcessMove(pointer);
                    ProcessDrag(pointer);
                }
                else
                {
                    RemovePointerData(pointer);
                }
            }
            return input.touchCount > 0;
        }

        private void ProcessMouseEvent()
        {
            MouseButtonEventData left = GetMousePointerEventData(0).GetButtonState(PointerEventData.InputButton.Left).eventData;
            ProcessMousePress(left);
            ProcessMove(left.buttonData);
            ProcessDrag(left.buttonData);
        }

        /// <summary>A touch press enters the object under it; its release leaves it again.</summary>
        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            ProcessPress(pointerEvent, pressed, released, true);
        }

        /// <summary>The mouse keeps hovering after a release, so the hover moves onto what is under it.</summary>
        protected void ProcessMousePress(MouseButtonEventData data)
        {
            ProcessPress(data.buttonData, data.PressedThisFrame(), data.ReleasedThisFrame(), false);
        }

        // Press: down to the first object up the hierarchy that handles it (else the click handler
        // takes the press), and the drag handler is noted. Release: up to the pressed object, a click
        // when the release is over that same object, and the end of any drag.
        private void ProcessPress(PointerEventData pointer, bool pressed, bool released, bool isTouch)
        {
            GameObject target = pointer.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointer.eligibleForClick = true;
                pointer.delta = Vector2.zero;
                pointer.dragging = false;
                pointer.pressPosition = pointer.position;
                pointer.pointerPressRaycast = pointer.pointerCurrentRaycast;
                if (isTouch)
                    HandlePointerExitAndEnter(pointer, target);
                GameObject newPressed = PointerDispatch.ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(pointer));
                if (newPressed == null)
                    newPressed = PointerDispatch.GetHandler<IPointerClickHandler>(target);
                pointer.pointerPress = newPressed;
                pointer.pointerDrag = PointerDispatch.GetHandler<IDragHandler>(target);
            }
            if (released)
            {
                GameObject pressedObject = pointer.pointerPress;
                PointerDispatch.Execute<IPointerUpHandler>(pressedObject, h => h.OnPointerUp(pointer));
                GameObject clickHandler = PointerDispatch.GetHandler<IPointerClickHandler>(target);
                if (pressedObject != null && pressedObject == clickHandler && pointer.eligibleForClick)
                    PointerDispatch.Execute<IPointerClickHandler>(pressedObject, h => h.OnPointerClick(pointer));
                if (pointer.pointerDrag != null && pointer.dragging)
                    PointerDispatch.Execute<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.dragging = false;
                pointer.pointerDrag = null;
                HandlePointerExitAndEnter(pointer, isTouch ? null : target);
            }
        }
    }

    /// <summary>Sends one event to the handler components of an object.</summary>
    internal static class PointerDispatch
    {
        /// <summary>Calls every enabled component of target that implements T; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            bool handled = false;
            foreach (T handler in HandlersOn<T>(target))
            {
                call(handler);
                handled = true;
            }
            return handled;
        }

        /// <summary>The first object from root upward that has an enabled T handler.</summary>
        public static GameObject GetHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            if (root == null)
                return null;
            for (Transform t = root.transform; t != null; t = t.parent)
            {
                if (HandlersOn<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            }
            return null;
        }

        /// <summary>Sends the event to the first handler from root upward; returns its object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> call) where T : class, IEventSystemHandler
        {
            GameObject handlerObject = GetHandler<T>(root);
            Execute(handlerObject, call);
            return handlerObject;
        }

        // The enabled components of this one object (not its children) that implement T.
        private static List<T> HandlersOn<T>(GameObject target) where T : class, IEventSystemHandler
        {
            List<T> handlers = new List<T>();
            foreach (T handler in target.GetComponentsInChildren<T>(true))
            {
                Component component = handler as Component;
                if (component != null && component.gameObject == target && IsLive(component))
                    handlers.Add(handler);
            }
            return handlers;
        }

        private static bool IsLive(Component component)
        {
            if (component == null)
                return false;
            Behaviour behaviour = component as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }
    }
}
