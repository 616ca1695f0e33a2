// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer with no decoder: Prepare completes at once and a played video ends on the next frame
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        AudioSource = 1,
        Direct = 2
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;

        private bool m_Prepared;
        private bool m_Playing;
        private long m_Frame = -1;
        private string m_Url = "";
        private readonly Dictionary<ushort, AudioSource> m_TargetAudioSources = new Dictionary<ushort, AudioSource>();
        private readonly Dictionary<ushort, bool> m_AudioTrackEnabled = new Dictionary<ushort, bool>();

        public string url
        {
            get { return m_Url; }
            set { m_Url = value ?? ""; m_Prepared = false; m_Playing = false; m_Frame = -1; }
        }

        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public ushort controlledAudioTrackCount { get; set; }

        public bool isPrepared { get { return m_Prepared; } }
        public bool isPlaying { get { return m_Playing; } }

        // No frames are decoded here, so every video has none.
        public ulong frameCount { get { return 0; } }

        public long frame
        {
            get { return m_Frame; }
            set
            {
                m_Frame = value;
                // Raises seekCompleted at once, inside the setter, and without checking the frame
                // against frameCount; in Unity, seekCompleted comes later, when the seek has
                // finished.
                EventHandler handler = seekCompleted;
                if (handler != null) handler(this);
            }
        }

        /// <summary>
        /// The setting is only stored and nothing here reads it, so no track is played or muted; in
        /// Unity, it decides which audio tracks are played.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            m_AudioTrackEnabled[trackIndex] = enabled;
        }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            m_TargetAudioSources[trackIndex] = source;
        }

        public void Prepare()
        {
            if (m_Prepared) return;
            m_Prepared = true;
            m_Frame = 0;
            EventHandler handler = prepareCompleted;
            if (handler != null) handler(this);
        }

        // With nothing to decode the video reaches its end on the next frame (at once, before the
        // player loop runs the engine's frame work).
        public void Play()
        {
            if (!m_Prepared) Prepare();
            m_Playing = true;
            if (ComponentFrame.s_Running) ComponentFrame.NextFrame(ReachEnd);
            else ReachEnd();
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Prepared = false;
            m_Frame = -1;
        }

        private void ReachEnd()
        {
            if (!m_Playing || this == null) return;
            m_Playing = false;
            EventHandler handler = loopPointReached;
            if (handler != null) handler(this);
        }
    }
}
