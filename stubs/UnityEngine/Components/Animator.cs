// Stand-in for the Unity engine (UnityEngine): Animator, its state and transition info, RuntimeAnimatorController, StateMachineBehaviour; parameters and the played state are kept, no clip is animated
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Tag;
        internal float m_NormalizedTime;

        public int fullPathHash { get { return m_FullPath; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public struct AnimatorTransitionInfo
    {
        internal int m_FullPath;
        internal bool m_AnyState;

        public int fullPathHash { get { return m_FullPath; } }
        public bool anyState { get { return m_AnyState; } }
    }

    // No controller graph runs here: parameters hold what is set, Play and CrossFade jump straight to
    // the named state (there are no transitions), and the state's time stays where it was put.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, AnimatorStateInfo> m_LayerStates = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A stable number for a state or parameter name (FNV-1a).
        private static int Hash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetFloat(string name, float value) { m_Floats[Hash(name)] = value; }
        public float GetFloat(string name) { float v; return m_Floats.TryGetValue(Hash(name), out v) ? v : 0f; }

        public void SetInteger(string name, int value) { m_Ints[Hash(name)] = value; }

        public void SetBool(string name, bool value) { m_Bools[Hash(name)] = value; }
        public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(Hash(name), out v) && v; }

        // A trigger stays set until reset, as nothing here consumes it.
        public void SetTrigger(string name) { m_Bools[Hash(name)] = true; }
        public void ResetTrigger(string name) { m_Bools[Hash(name)] = false; }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int index = layer < 0 ? 0 : layer;
            AnimatorStateInfo state;
            m_LayerStates.TryGetValue(index, out state);
            bool sameState = state.m_FullPath == stateNameHash;
            state.m_FullPath = stateNameHash;
            if (!float.IsNegativeInfinity(normalizedTime)) state.m_NormalizedTime = normalizedTime;
            else if (!sameState) state.m_NormalizedTime = 0f;
            m_LayerStates[index] = state;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(Hash(stateName), layer, normalizedTimeOffset);
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateHashName, layer, normalizedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo state;
            m_LayerStates.TryGetValue(layerIndex, out state);
            return state;
        }

        // There are no transitions, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            return new AnimatorTransitionInfo();
        }
    }

    // Behaviour attached to an animator state; the state machine that would call these does not run here.
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
