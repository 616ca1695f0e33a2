// Stand-in for the Spine Unity runtime (Spine.Unity): skeleton components that hold their settings and run the data-less animation state of the Spine stand-in each frame; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        private readonly Skeleton m_skeleton = new Skeleton();

        public Skeleton Skeleton
        {
            get { return m_skeleton; }
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        private readonly Spine.AnimationState m_state = new Spine.AnimationState();

        public bool loop;
        public float timeScale = 1f;

        public Spine.AnimationState AnimationState
        {
            get { return m_state; }
        }

        public Spine.AnimationState state
        {
            get { return m_state; }
        }

        /// <summary>
        /// The animation on track 0. Setting the name already playing changes nothing; an empty
        /// name clears the track; another name starts it with the current loop setting.
        /// </summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = m_state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                if (value == AnimationName)
                {
                    return;
                }
                if (string.IsNullOrEmpty(value))
                {
                    m_state.ClearTracks();
                }
                else
                {
                    m_state.SetAnimation(0, value, loop);
                }
            }
        }

        public void ClearState()
        {
            m_state.ClearTracks();
        }

        private void Update()
        {
            m_state.Update(Time.deltaTime * timeScale);
        }
    }

    public class SkeletonAnimator : SkeletonRenderer
    {
    }

    /// <summary>A skeleton drawn as UI: a Graphic, so it holds a colour.</summary>
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        private readonly Skeleton m_skeleton = new Skeleton();
        private readonly Spine.AnimationState m_state = new Spine.AnimationState();

        public Skeleton Skeleton
        {
            get { return m_skeleton; }
        }

        public Spine.AnimationState AnimationState
        {
            get { return m_state; }
        }

        private void Update()
        {
            m_state.Update(Time.deltaTime);
        }
    }

    /// <summary>Would keep its object on a bone of the skeleton; the skeleton has no bones here.</summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followBoneRotation;
        public bool followZPosition;

        /// <summary>No bone data to look the bone up in: the object stays where it is.</summary>
        public void Initialize()
        {
        }
    }
}
