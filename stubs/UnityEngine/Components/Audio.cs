// Stand-in for the Unity engine (UnityEngine): AudioSource, AudioClip, AudioListener, AudioSettings; they keep play state against the game clock and make no sound
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Linear = 1,
        Custom = 2
    }

    // A sound asset. No audio data is decoded here; its length comes from its sample count and rate.
    public class AudioClip : Object
    {
        internal int m_Samples;
        internal int m_Frequency = 44100;

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
    }

    public static class AudioSettings
    {
        // The audio clock: it runs with the game's unscaled time here.
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public class AudioListener : Behaviour
    {
    }

    // Playback is bookkeeping only: a source plays from when Play is called until its clip's length
    // has passed on the audio clock (never, when looping), measured with AudioSettings.dspTime.
    public class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private bool m_Playing;
        private bool m_Paused;
        private double m_StartDsp;      // audio-clock time at which position m_StartOffset plays
        private float m_StartOffset;    // position in the clip when playing started or resumed
        private float m_PausedAt;       // position in the clip while paused or stopped

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value)) { m_Playing = false; m_Paused = false; m_PausedAt = 0f; }
                m_Clip = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || m_Clip == null) return false;
                if (loop) return true;
                return m_StartOffset + Elapsed() < m_Clip.length;
            }
        }

        // Position in the clip, in seconds.
        public float time
        {
            get
            {
                if (m_Clip == null) return 0f;
                if (!m_Playing || m_Paused) return m_PausedAt;
                float pos = m_StartOffset + Elapsed();
                float len = m_Clip.length;
                if (len <= 0f) return 0f;
                if (loop) return pos % len;
                return Mathf.Min(pos, len);
            }
            set
            {
                float pos = Mathf.Max(0f, value);
                if (m_Playing && !m_Paused) { m_StartOffset = pos; m_StartDsp = AudioSettings.dspTime; }
                else m_PausedAt = pos;
            }
        }

        private float Elapsed()
        {
            return (float)Math.Max(0.0, AudioSettings.dspTime - m_StartDsp);
        }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        // Starts at the given audio-clock time; until then the position stays at the start.
        public void PlayScheduled(double dspTime)
        {
            if (m_Clip == null) return;
            m_StartOffset = (!m_Playing || m_Paused) ? m_PausedAt : 0f;
            m_StartDsp = dspTime;
            m_Playing = true;
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_PausedAt = 0f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedAt = time;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Playing || !m_Paused) return;
            m_StartOffset = m_PausedAt;
            m_StartDsp = AudioSettings.dspTime;
            m_Paused = false;
        }

        // No sound is mixed here, so the output is silence.
        public void GetOutputData(float[] samples, int channel)
        {
            if (samples != null) Array.Clear(samples, 0, samples.Length);
        }
    }
}
