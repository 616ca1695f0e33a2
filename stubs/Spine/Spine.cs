// Stand-in for the Spine runtime (Spine): animation tracks without skeleton data. No animation data is loaded, so every animation is empty: a non-looping one completes on the first update after it starts; nothing is drawn.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        public Animation(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class EventData
    {

        public string Name { get; private set; }
    }

    public class Event
    {

        public EventData Data { get; private set; }
    }

    public class TrackEntry
    {
        internal TrackEntry(Animation animation, bool loop, float delay)
        {
            Animation = animation;
            Loop = loop;
            Delay = delay;
        }

        public Animation Animation { get; private set; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        private float m_trackTime;

        /// <summary>Seconds played; setting it plays the entry from that time again.</summary>
        public float TrackTime
        {
            get { return m_trackTime; }
            set
            {
                m_trackTime = value;
                Completed = false;
            }
        }

        internal bool Completed { get; set; }

        internal void Advance(float delta)
        {
            m_trackTime += delta;
        }
    }

    /// <summary>Tracks of animation entries, each with a queue of entries to play next.</summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly Dictionary<int, TrackEntry> m_current = new Dictionary<int, TrackEntry>();
        private readonly Dictionary<int, Queue<TrackEntry>> m_queued = new Dictionary<int, Queue<TrackEntry>>();

        public AnimationState()
        {
            TimeScale = 1f;
        }

        public event TrackEntryDelegate Complete;

        public float TimeScale { get; set; }

        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            return m_current.TryGetValue(trackIndex, out entry) ? entry : null;
        }

        /// <summary>Plays the animation on the track at once, dropping what was queued there.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Queue(trackIndex).Clear();
            TrackEntry entry = new TrackEntry(new Animation(animationName), loop, 0f);
            m_current[trackIndex] = entry;
            return entry;
        }

        /// <summary>
        /// Queues the animation after the track's current one; it starts delay seconds after that
        /// one completes (at once on an empty track).
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = new TrackEntry(new Animation(animationName), loop, delay);
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null || (current.Completed && Queue(trackIndex).Count == 0))
            {
                m_current[trackIndex] = entry;
            }
            else
            {
                Queue(trackIndex).Enqueue(entry);
            }
            return entry;
        }

        public void ClearTracks()
        {
            m_current.Clear();
            m_queued.Clear();
        }

        /// <summary>
        /// Advances every track. An entry waits out its delay, then, having no length, a
        /// non-looping one completes (Complete is raised) and the next queued entry takes over.
        /// </summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            if (delta <= 0f)
            {
                return;
            }

            foreach (int trackIndex in new List<int>(m_current.Keys))
            {
                TrackEntry entry = GetCurrent(trackIndex);
                if (entry == null)
                {
                    continue;
                }

                if (entry.Delay > 0f)
                {
                    entry.Delay -= delta;
                    continue;
                }

                entry.Advance(delta);
                if (entry.Loop || entry.Completed)
                {
                    continue;
                }

                entry.Completed = true;
                TrackEntryDelegate complete = Complete;
                if (complete != null)
                {
                    complete(entry);
                }

                // The handler may have changed the track; move on only if it did not.
                Queue<TrackEntry> queue = Queue(trackIndex);
                if (GetCurrent(trackIndex) == entry && queue.Count > 0)
                {
                    m_current[trackIndex] = queue.Dequeue();
                }
            }
        }

        private Queue<TrackEntry> Queue(int trackIndex)
        {
            Queue<TrackEntry> queue;
            if (!m_queued.TryGetValue(trackIndex, out queue))
            {
                queue = new Queue<TrackEntry>();
                m_queued[trackIndex] = queue;
            }
            return queue;
        }
    }

    /// <summary>A skeleton with no bones loaded: nothing is drawn, so a tint has nothing to colour.</summary>
    public class Skeleton
    {
        public void SetColor(UnityEngine.Color color)
        {
        }

        /// <summary>No bones or slots to put back in their setup pose.</summary>
        public void SetToSetupPose()
        {
        }
    }
}
