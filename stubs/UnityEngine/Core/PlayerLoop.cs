// Stand-in for the Unity engine (UnityEngine): Time and the player loop that the start program and the tests step (stand-in only: PlayerLoopRunner)
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_FixedDeltaTime = 0.02f;
        internal static bool s_InFixedUpdate;
        internal static float s_FixedTime;

        /// <summary>Scaled time at the start of this frame, in seconds.</summary>
        public static float time { get; internal set; }

        /// <summary>Scaled length of the last frame (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime
        {
            get { return s_InFixedUpdate ? s_FixedDeltaTime : s_DeltaTime; }
            internal set { s_DeltaTime = value; }
        }
        private static float s_DeltaTime;

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0f ? value : 0.0001f; }
        }

        public static float fixedUnscaledDeltaTime { get { return s_FixedDeltaTime; } }

        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            time = 0f;
            s_DeltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_FixedTime = 0f;
            s_InFixedUpdate = false;
            frameCount = 0;
        }
    }

    /// <summary>
    /// Stand-in only: the engine's player loop, stepped by hand. One Step is one frame: time advances by
    /// FrameStep (scaled by Time.timeScale), then pending Start, FixedUpdate (as many fixed steps as fit),
    /// Update, coroutines, LateUpdate, end-of-frame coroutines, due destroys and finished scene loads.
    /// </summary>
    public static class PlayerLoopRunner
    {
        /// <summary>Unscaled length of one frame in seconds; 1/30 by default.</summary>
        public static float FrameStep { get; set; } = 1f / 30f;

        /// <summary>Set once Application.Quit was called (after OnApplicationQuit was sent).</summary>
        public static bool QuitRequested { get; internal set; }

        public static void Step()
        {
            float step = FrameStep;
            Time.frameCount++;
            Time.unscaledDeltaTime = step;
            Time.unscaledTime += step;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;

            Engine.RunStarts();

            Time.s_InFixedUpdate = true;
            try
            {
                while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Engine.Broadcast(m => m.FixedUpdate, true);
                }
            }
            finally
            {
                Time.s_InFixedUpdate = false;
            }

            ComponentFrame.Run();
            Engine.Broadcast(m => m.Update, true);
            CoroutineScheduler.ResumeAfterUpdate();
            Engine.Broadcast(m => m.LateUpdate, true);
            CoroutineScheduler.ResumeAtEndOfFrame();
            Engine.RunPendingDestroys();
            SceneManager.RunPendingOperations();
        }

        /// <summary>Destroys every object and clears scenes, time, coroutines, hooks and settings, so a test can boot again.</summary>
        public static void Reset()
        {
            Engine.Reset();
            CoroutineScheduler.Reset();
            SceneManager.Reset();
            Time.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            FrameStep = 1f / 30f;
            QuitRequested = false;
        }

        /// <summary>Sends OnApplicationPause(paused) to every enabled script on an active object.</summary>
        public static void SendApplicationPause(bool paused)
        {
            Engine.Broadcast(m => m.OnApplicationPause, false, paused);
        }

        internal static void SendApplicationQuit()
        {
            Engine.Broadcast(m => m.OnApplicationQuit, false);
        }
    }
}
