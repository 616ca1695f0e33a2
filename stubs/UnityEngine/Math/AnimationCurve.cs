// Stand-in for the Unity engine (UnityEngine): AnimationCurve, whose keys only the editor sets; without keys it is 0 everywhere.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        // A curve without keys is 0, as in the engine.
        public float Evaluate(float time)
        {
            return 0f;
        }
    }
}
