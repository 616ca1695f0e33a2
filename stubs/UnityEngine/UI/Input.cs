// Stand-in for the Unity engine (UnityEngine): Input, Touch, TouchPhase, TouchType, KeyCode — no device; a test feeds it
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// There is no mouse, touch screen or keyboard here: by default no button or key is held and no
    /// touch is down. The Simulate* members (stand-in only) let a test or the start feed input.
    /// GetMouseButtonDown/Up and GetKeyDown/Up report a change in the frame it was fed in and the
    /// frame after it (a change fed between two steps is seen by the next step, and only by it).
    /// </summary>
    public static class Input
    {
        private struct PressState
        {
            public bool Held;
            public bool HeldBefore;
            public int ChangeFrame;
        }

        private static Vector3 s_MousePosition;
        private static readonly PressState[] s_MouseButtons = NewButtons();
        private static readonly Dictionary<KeyCode, PressState> s_Keys = new Dictionary<KeyCode, PressState>();
        private static Touch[] s_Touches = new Touch[0];

        private static PressState[] NewButtons()
        {
            PressState[] buttons = new PressState[3];
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].ChangeFrame = int.MinValue;
            return buttons;
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        /// <summary>The simulated mouse counts as present, so mouse paths can be fed by a test.</summary>
        public static bool mousePresent { get { return true; } }

        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length)
                throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        public static bool GetMouseButton(int button) { return Button(button).Held; }

        public static bool GetMouseButtonDown(int button) { return WentDown(Button(button)); }

        public static bool GetMouseButtonUp(int button) { return WentUp(Button(button)); }

        public static bool GetKey(KeyCode key) { return Key(key).Held; }

        public static bool GetKeyDown(KeyCode key) { return WentDown(Key(key)); }

        // ---- stand-in only: feeding input ----

        /// <summary>Stand-in only: moves the mouse and sets whether the given button is held.</summary>
        public static void SimulateMouse(Vector3 position, bool down, int button = 0)
        {
            s_MousePosition = position;
            CheckButton(button);
            s_MouseButtons[button] = Change(s_MouseButtons[button], down);
        }

        /// <summary>Stand-in only: the touches reported from now on (none to lift every finger).</summary>
        public static void SimulateTouches(params Touch[] touches)
        {
            s_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        /// <summary>Stand-in only: sets whether a key is held.</summary>
        public static void SimulateKey(KeyCode key, bool down)
        {
            s_Keys[key] = Change(Key(key), down);
        }

        // ---- helpers ----

        private static PressState Change(PressState state, bool held)
        {
            if (state.Held == held)
                return state;
            int frame = Time.frameCount;
            // The state before the first change of a frame is what this frame compares against.
            if (state.ChangeFrame != frame)
                state.HeldBefore = state.Held;
            state.Held = held;
            state.ChangeFrame = frame;
            return state;
        }

        private static bool Recent(PressState state)
        {
            int frame = Time.frameCount;
            return state.ChangeFrame != int.MinValue && (frame == state.ChangeFrame || frame == state.ChangeFrame + 1);
        }

        private static bool WentDown(PressState state) { return state.Held && !state.HeldBefore && Recent(state); }

        private static bool WentUp(PressState state) { return !state.Held && state.HeldBefore && Recent(state); }

        private static void CheckButton(int button)
        {
            if (button < 0 || button >= s_MouseButtons.Length)
                throw new ArgumentException("Invalid mouse button index.");
        }

        private static PressState Button(int button)
        {
            CheckButton(button);
            return s_MouseButtons[button];
        }

        private static PressState Key(KeyCode key)
        {
            PressState state;
            if (!s_Keys.TryGetValue(key, out state))
                state.ChangeFrame = int.MinValue;
            return state;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Indirect = 1
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        // The letters follow A one after another (A + 1 is B ...), as callers count on.
        A = 97
    }
}
